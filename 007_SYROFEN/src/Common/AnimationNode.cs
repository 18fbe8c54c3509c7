using System;
using System.Globalization;
using System.Xml.Linq;

namespace SYROFEN.Common
{
    /// <summary>
    /// One target's x, y and z values within a keyframe.
    /// </summary>
    class AnimationNode
    {
        private string m_target;
        public string Target
        {
            get { return this.m_target; }
            set { this.m_target = value; }
        }

        private double m_x;
        public double X
        {
            get { return this.m_x; }
            set { this.m_x = value; }
        }

        private double m_y;
        public double Y
        {
            get { return this.m_y; }
            set { this.m_y = value; }
        }

        private double m_z;
        public double Z
        {
            get { return this.m_z; }
            set { this.m_z = value; }
        }

        /// <summary>
        /// All four attributes are required. A missing one throws NullReferenceException.
        /// double.Parse reads a decimal point in any culture and throws FormatException on text it
        /// cannot read.
        /// </summary>
        public void LoadNode(XElement ele)
        {
            this.Target = ele.Attribute("target").Value;
            this.X = double.Parse(ele.Attribute("x").Value, CultureInfo.InvariantCulture);
            this.Y = double.Parse(ele.Attribute("y").Value, CultureInfo.InvariantCulture);
            this.Z = double.Parse(ele.Attribute("z").Value, CultureInfo.InvariantCulture);
        }
    }
}
