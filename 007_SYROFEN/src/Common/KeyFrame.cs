using System;
using System.Collections;
using System.Globalization;
using System.Xml.Linq;

namespace SYROFEN.Common
{
    /// <summary>
    /// One point on an animation timeline: a time in seconds and the node positions captured at
    /// that time.
    /// </summary>
    class KeyFrame
    {
        private double _tSec;
        private ArrayList _nodes;

        public double TSec 
        {
            get { return _tSec; }
            set { _tSec = value; }
        }
        public ArrayList Nodes { get { return _nodes; } set { _nodes = value; } }

        public KeyFrame()
        {
            this.Nodes = new ArrayList();
        }

        /// <summary>
        /// Reads the tsec attribute and every AnimationNode child element. Nodes are appended, so
        /// loading twice duplicates them.
        /// </summary>
        public void LoadNode(XElement ele)
        {
            // The file always holds a decimal point, whatever the culture; parsing throws when the
            // attribute is missing or not a number.
            this.TSec = double.Parse(ele.Attribute("tsec").Value, CultureInfo.InvariantCulture);
            foreach (XElement an in ele.Elements("AnimationNode"))
            {
                AnimationNode aNode = new AnimationNode();
                aNode.LoadNode(an);
                this.Nodes.Add(aNode);
            }
        }
    }
}
