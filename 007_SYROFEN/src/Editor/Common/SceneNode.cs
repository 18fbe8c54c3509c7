/*
 * Holds one scene node read from a saved scene: its name, model path, translation, scale and
 * rotation vectors, its child list and a link back to its parent. LoadNode fills a node from one
 * XElement and then calls itself once for each child element, so one call on the root element
 * rebuilds the whole tree. The rotation stays as three angles; this class makes no matrix from
 * them. Model3D is only stored here and is never set by this class.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace SYROFEN.Editor.Common
{
    /// <summary>
    /// One node of the edited scene tree: a model with its translation, scale and rotation
    /// relative to its parent.
    /// </summary>
    public class SceneNode
    {
        private string m_name;
        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        private string m_modelPath;
        public string ModelPath
        {
            get { return this.m_modelPath; }
            set { this.m_modelPath = value; }
        }

        private Vector3D m_translation;
        public Vector3D Translation
        {
            get { return this.m_translation; }
            set { this.m_translation = value; }
        }

        private Vector3D m_scale;
        public Vector3D Scale
        {
            get { return this.m_scale; }
            set { this.m_scale = value; }
        }

        private Vector3D m_rotation;
        /// <summary>
        /// Angles in degrees about X, Y and Z.
        /// </summary>
        public Vector3D Rotation
        {
            get { return this.m_rotation; }
            set { this.m_rotation = value; }
        }

        private ObservableCollection<SceneNode> m_children;
        public ObservableCollection<SceneNode> Children
        {
            get { return this.m_children; }
            set { this.m_children = value; }
        }

        private SceneNode m_parentNode;
        public SceneNode ParentNode
        {
            get { return this.m_parentNode; }
            set { this.m_parentNode = value; }
        }

        private ModelVisual3D m_model3D;
        public ModelVisual3D Model3D
        {
            get { return this.m_model3D; }
            set { this.m_model3D = value; }
        }

        /// <summary>
        /// The strings start empty because saving hands them to XAttribute, which refuses null.
        /// </summary>
        public SceneNode()
        {
            this.Name = "";
            this.ModelPath = "";
            // Scale starts at 1,1,1 so that a node that is made but not loaded keeps its model's
            // size. Translation and Rotation keep the zero vector that a Vector3D field starts
            // with.
            this.Scale = new Vector3D(1, 1, 1);
            this.Children = new ObservableCollection<SceneNode>();
        }

        /// <summary>
        /// Reads what PreviewWindow.SaveSceneNode writes, the children included.
        /// </summary>
        public void LoadNode(XElement ele)
        {
            // The attributes model and name and the elements Scale, Translate, Rotate and Children
            // must all be present. When one is absent, Attribute or Element gives null and reading
            // Value or Elements from it throws NullReferenceException.
            this.ModelPath = ele.Attribute("model").Value;
            this.Name = ele.Attribute("name").Value;
            this.Scale = LoadVector(ele.Element("Scale"));
            this.Translation = LoadVector(ele.Element("Translate"));
            this.Rotation = LoadVector(ele.Element("Rotate"));

            // Children are read depth first: each child's whole subtree is loaded before the child
            // is added to this list.
            foreach (XElement childElem in ele.Element("Children").Elements("Child"))
            {
                SceneNode child = new SceneNode();
                // The parent link is set before the child loads, so the child already points to
                // this node while its own children are being read.
                child.ParentNode = this;
                child.LoadNode(childElem);
                this.Children.Add(child);
            }
        }

        private static Vector3D LoadVector(XElement ele)
        {
            // InvariantCulture makes the text "0.25" parse as 0.25 even when the system culture
            // uses a comma as its decimal separator.
            return new Vector3D(double.Parse(ele.Attribute("x").Value, CultureInfo.InvariantCulture), double.Parse(ele.Attribute("y").Value, CultureInfo.InvariantCulture), double.Parse(ele.Attribute("z").Value, CultureInfo.InvariantCulture));
        }
    }
}
