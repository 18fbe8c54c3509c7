/*
 * Holds one scene node for the client: its name, model path, child list, parent link, the model
 * visual, a transform matrix relative to the parent, the name of the locking client and the scale.
 * LoadNode builds TransformMatrix from the Rotate, Scale and Translate vectors stored in the
 * element. It then loads each Child element as a new node that has this node as its parent, so one
 * call on the root element builds the whole tree.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace SYROFEN.Visual
{
    /// <summary>
    /// One node of the scene tree: a model posed relative to its parent node.
    /// </summary>
    public class SceneNode
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string modelPath;
        public string ModelPath
        {
            get { return modelPath; }
            set { modelPath = value; }
        }
        private ArrayList children;
        public ArrayList Children
        {
            get { return children; }
            set { children = value; }
        }
        private SceneNode parentNode;
        public SceneNode ParentNode
        {
            get { return parentNode; }
            set { parentNode = value; }
        }
        private ModelVisual3D model3D;
        public ModelVisual3D Model3D
        {
            get { return model3D; }
            set { model3D = value; }
        }
        private Matrix3D transformMatrix;
        public Matrix3D TransformMatrix
        {
            get { return transformMatrix; }
            set { transformMatrix = value; }
        }
        private string locker;
        /// <summary>
        /// The name of the client holding this node; empty when nobody does.
        /// </summary>
        public string Locker
        {
            get { return locker; }
            set { locker = value; }
        }
        /// <summary>
        /// Scale is kept apart from the matrix even though LoadNode also builds it into
        /// TransformMatrix.
        /// </summary>
        private Vector3D scale;
        public Vector3D Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public SceneNode()
        {
            Name = "";
            ModelPath = "";
            Children = new ArrayList();
            ParentNode = null;
            Model3D = null;
            // An unloaded node has the identity transform, which puts it at its parent's pose.
            TransformMatrix = Matrix3D.Identity;
            Locker = "";
            Scale = new Vector3D(1, 1, 1);
        }

        /// <summary>
        /// Reads a node as the editor saves it. The transform is made in the editor's preview
        /// order: rotate about X, then Y, then Z (degrees), then scale, then translate.
        /// </summary>
        public virtual void LoadNode(XElement ele)
        {
            // The same elements as the editor's format must be present; a missing one gives null
            // and throws NullReferenceException.
            ModelPath = ele.Attribute("model").Value;
            Name = ele.Attribute("name").Value;
            Scale = LoadVector(ele.Element("Scale"));
            Vector3D rotation = LoadVector(ele.Element("Rotate"));
            Matrix3D matrix = Matrix3D.Identity;
            // Matrix3D.Rotate appends its rotation, and WPF multiplies row vectors by the matrix,
            // so each step applies after the one before it. For example, take rotate (90,0,0),
            // scale (2,2,2) and translate (0,0,5). The point (0,1,0) turns to (0,0,1), is scaled
            // to (0,0,2) and then moved to (0,0,7).
            matrix.Rotate(new Quaternion(new Vector3D(1, 0, 0), rotation.X));
            matrix.Rotate(new Quaternion(new Vector3D(0, 1, 0), rotation.Y));
            matrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), rotation.Z));
            matrix.Scale(Scale);
            // The translation comes after the scale, so the scale does not change it.
            matrix.Translate(LoadVector(ele.Element("Translate")));
            TransformMatrix = matrix;

            foreach (XElement childElem in ele.Element("Children").Elements("Child"))
            {
                // Each child is created as the base SceneNode, so the virtual LoadNode call runs
                // this method for it, children included.
                SceneNode child = new SceneNode();
                child.ParentNode = this;
                child.LoadNode(childElem);
                // Children is an untyped ArrayList, so code that reads it must cast each item back
                // to SceneNode.
                Children.Add(child);
            }
        }

        private static Vector3D LoadVector(XElement ele)
        {
            // InvariantCulture makes "1.5" parse as 1.5 on any system culture.
            return new Vector3D(double.Parse(ele.Attribute("x").Value, CultureInfo.InvariantCulture), double.Parse(ele.Attribute("y").Value, CultureInfo.InvariantCulture), double.Parse(ele.Attribute("z").Value, CultureInfo.InvariantCulture));
        }
    }
}
