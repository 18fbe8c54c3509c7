using System;
using System.Xml.Linq;

namespace SYROFEN.Common
{
    /// <summary>
    /// One keyframe target position loaded from XML.
    /// </summary>
    class AnimationNode
    {
        private string target;
        public string Target
        {
            get { return target; }
            set { target = value; }
        }
        private double x; // Position
        public double X
        {
            get { return x; }
            set { x = value; }
        }
        private double y;
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        private double z;
        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// The target, x, y and z attributes are all required. The numbers are parsed with the
        /// current culture, so a decimal comma or point in the file must match that culture or the
        /// parse fails.
        /// </summary>
        public void LoadNode(XElement ele)
        {
            Target = ele.Attribute("target").Value;
            X = double.Parse(ele.Attribute("x").Value);
            Y = double.Parse(ele.Attribute("y").Value);
            Z = double.Parse(ele.Attribute("z").Value);
        }
    }
}
