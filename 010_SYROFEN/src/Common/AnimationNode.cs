using System;
using System.Globalization;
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
        /// The target, x, y and z attributes are all required. The numbers are written with a
        /// decimal point, which is read the same in every culture.
        /// </summary>
        public void LoadNode(XElement ele)
        {
            Target = ele.Attribute("target").Value;
            X = double.Parse(ele.Attribute("x").Value, CultureInfo.InvariantCulture);
            Y = double.Parse(ele.Attribute("y").Value, CultureInfo.InvariantCulture);
            Z = double.Parse(ele.Attribute("z").Value, CultureInfo.InvariantCulture);
        }
    }
}
