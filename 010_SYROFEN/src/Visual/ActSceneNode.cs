using System;
using System.Xml.Linq;

namespace SYROFEN.Visual
{
    /// <summary>
    /// The model of an action marker: the marker's pattern id and what it does.
    /// </summary>
    public class ActSceneNode : SceneNode
    {
        private int markerID;
        /// <summary>
        /// The action marker's pattern id, matched with ARMarker.ID.
        /// </summary>
        public int MarkerID
        {
            get { return markerID; }
            set { markerID = value; }
        }
        private int actionCode;
        /// <summary>
        /// 1 grabs nodes.
        /// </summary>
        public int ActionCode
        {
            get { return actionCode; }
            set { actionCode = value; }
        }

        public override void LoadNode(XElement ele)
        {
            ModelPath = ele.Attribute("model").Value;
            Name = ele.Attribute("name").Value;
            MarkerID = int.Parse(ele.Attribute("arCode").Value);
            ActionCode = int.Parse(ele.Attribute("actionCode").Value);
        }
    }
}
