/*
 * Hosts the editor's 3D view and its File and Editor menus, and moves scene data between XML files
 * and the viewport. Open passes the chosen path to Core.Instance and calls its LoadScene.
 * ReloadScene uses PrepareSceneNode to turn each SceneNode into a ModelVisual3D read from a XAML
 * file, nesting each child under its parent's visual. Save walks Core.Instance.SceneData the other
 * way, writing the attributes, Root and Animations that SceneDef.LoadScene reads, plus an Actions
 * element. ModelContainer keeps its first three children through New and ReloadScene; only models
 * added after them are removed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using _3DTools;
using System.Windows.Markup;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor.Visual
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : Window
    {
        public PreviewWindow()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(PreviewWindow_Loaded);
        }

        /// <summary>
        /// Editing and saving stay disabled until Open or New gives Core a scene. The origin lines
        /// are stretched to 10000 units along each axis.
        /// </summary>
        protected void PreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.EditorMenu.IsEnabled = false;
            this.FileMenu_Save.IsEnabled = false;
            SetOriginLineLength(10000);
        }

        private void FileMenu_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EditorMenu_SceneNodes_Click(object sender, RoutedEventArgs e)
        {
            Core.Instance.ShowSceneNodesWindow();
        }

        private void EditorMenu_Animation_Click(object sender, RoutedEventArgs e)
        {
            Core.Instance.ShowAnimationWindow();
        }

        /// <summary>
        /// Cancelling the dialog returns false and changes nothing. The menus are enabled only
        /// after LoadScene returns, so if it throws they keep their state.
        /// </summary>
        private void FileMenu_Open_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = "XML documents |*.xml";

            if (dlg.ShowDialog() == true)
            {
                Core.Instance.ScenePath = dlg.FileName;
                Core.Instance.LoadScene();
                
                this.EditorMenu.IsEnabled = true;
                this.FileMenu_Save.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds the visual for node and, recursively, for every descendant. The model file must
        /// have a ModelVisual3D root or the cast throws InvalidCastException; the stream is closed
        /// once XamlReader has read it.
        /// </summary>
        public void PrepareSceneNode(SceneNode node, ModelVisual3D parent)
        {
            using (FileStream fs = new FileStream(GetModelFullPath(node.ModelPath), System.IO.FileMode.Open, FileAccess.Read))
                node.Model3D = (ModelVisual3D)XamlReader.Load(fs);

            // Transform setup
            Transform3DGroup transGrp = new Transform3DGroup();

            // Transform3DGroup applies its children in order: rotation about X, then Y, then Z
            // (angles in degrees), then scale, then translation. Because translation is last it is
            // neither scaled nor rotated: a Translation of (5,0,0) with Scale (2,2,2) moves the
            // model 5 units, not 10.
            transGrp.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), node.Rotation.X)));
            transGrp.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), node.Rotation.Y)));
            transGrp.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), node.Rotation.Z)));

            transGrp.Children.Add(new ScaleTransform3D(node.Scale));

            transGrp.Children.Add(new TranslateTransform3D(node.Translation));

            node.Model3D.Transform = transGrp;
            // Children are attached to this node's Model3D rather than to parent, so each child's
            // own transform is applied first and this node's transform after it.
            parent.Children.Add(node.Model3D);


            foreach (SceneNode vkid in node.Children)
            {
                PrepareSceneNode(vkid, node.Model3D);
            }
        }

        /// <summary>
        /// Resolves modelPath against the running executable's folder and rejects results outside
        /// it. GetFullPath collapses '..' before the check. So 'data/Model/Locker.xaml' becomes the
        /// exe folder plus data\Model\Locker.xaml, while '..\x.xaml' resolves above the folder and
        /// throws UnauthorizedAccessException.
        /// </summary>
        private static string GetModelFullPath(string modelPath)
        {
            string baseDir = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName));
            string fullPath = System.IO.Path.GetFullPath(baseDir + @"\" + modelPath);
            // The prefix ends in a separator so that a sibling folder such as C:\AppOld is not
            // counted as inside C:\App. The comparison ignores case.
            string basePrefix = baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + System.IO.Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(basePrefix, System.StringComparison.OrdinalIgnoreCase))
                throw new System.UnauthorizedAccessException("Model path must be inside the application folder: " + modelPath);

            return fullPath;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.MainViewPort.Width = e.NewSize.Width;
            this.MainViewPort.Height = e.NewSize.Height;
        }

        public void ReloadScene()
        {
            // Removes models from index 3 onward, keeping the first three children, before
            // rebuilding from SceneData.Root.
            while (this.ModelContainer.Children.Count > 3)
                this.ModelContainer.Children.RemoveAt(3);

            PrepareSceneNode(Core.Instance.SceneData.Root, this.ModelContainer);
        }

        public void SetOriginLineLength(double length)
        {
            // Moves the second point of each origin line to the given length along that line's
            // axis, so each line must already hold at least two points.
            this.OriginX.Points[1] = new Point3D(length, 0, 0);
            this.OriginY.Points[1] = new Point3D(0, length, 0);
            this.OriginZ.Points[1] = new Point3D(0, 0, length);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Core.Instance.Close();
        }

        private void FileMenu_Save_Click(object sender, RoutedEventArgs e)
        {
            // The whole document is built before the dialog opens; cancelling discards it and
            // writes nothing.
            System.Xml.Linq.XDocument sceneFile = new System.Xml.Linq.XDocument();

            SYROFEN.Common.SceneDef def = Core.Instance.SceneData;

            // These attribute names match what SceneDef.LoadScene reads, so a saved file can be
            // opened again.
            System.Xml.Linq.XElement newEle = new System.Xml.Linq.XElement("Scene");
            newEle.Add(new System.Xml.Linq.XAttribute("title", def.Title));
            newEle.Add(new System.Xml.Linq.XAttribute("boardPath", def.BoardPath));
            newEle.Add(new System.Xml.Linq.XAttribute("actionsPath", def.ActionsPath));

            System.Xml.Linq.XElement root = new System.Xml.Linq.XElement("Root");
            SaveSceneNode(def.Root, root);
            newEle.Add(root);

            System.Xml.Linq.XElement animations = new System.Xml.Linq.XElement("Animations");
            SaveAnimations(animations);
            newEle.Add(animations);

            System.Xml.Linq.XElement actions = new System.Xml.Linq.XElement("Actions");
            SaveActions(actions);
            newEle.Add(actions);


            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "XML documents |*.xml";

            if (dlg.ShowDialog() == true)
            {
                sceneFile.Add(newEle);
                sceneFile.Save(dlg.FileName);

                MessageBox.Show("File saved.");
            }
        }

        private void SaveActions(System.Xml.Linq.XElement actionsElement)
        {
            // Exactly one Act element with these fixed values is written. SceneData.Actions is not
            // read.
            System.Xml.Linq.XElement placeholderElem = new System.Xml.Linq.XElement("Act");
            placeholderElem.Add(new System.Xml.Linq.XAttribute("model", "data/Model/Locker.xaml"));
            placeholderElem.Add(new System.Xml.Linq.XAttribute("arCode", "0"));
            placeholderElem.Add(new System.Xml.Linq.XAttribute("actionCode", "1"));
            placeholderElem.Add(new System.Xml.Linq.XAttribute("name", "Locker_1"));
            actionsElement.Add(placeholderElem);
        }

        /// <summary>
        /// Writes one Set per dictionary entry, in the dictionary's enumeration order. Each Set
        /// holds one KeyFrame element per key frame, and each KeyFrame holds one AnimationNode
        /// element per node.
        /// </summary>
        private void SaveAnimations(System.Xml.Linq.XElement animationsElement)
        {
            foreach (KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<SYROFEN.Common.KeyFrame>> kv in Core.Instance.SceneData.Animations)
            {
                System.Xml.Linq.XElement setElem = new System.Xml.Linq.XElement("Set");
                setElem.Add(new System.Xml.Linq.XAttribute("name", kv.Key));
                foreach (SYROFEN.Common.KeyFrame key in kv.Value)
                {
                    System.Xml.Linq.XElement keyElem = new System.Xml.Linq.XElement("KeyFrame");
                    // Key times are rounded to two decimals with a decimal point, so 1.234 is
                    // saved as 1.23 and 2 as 2.00. Finer times do not survive a save.
                    keyElem.Add(new System.Xml.Linq.XAttribute("tsec", key.TSec.ToString("0.00", CultureInfo.InvariantCulture)));

                    foreach (SYROFEN.Common.AnimationNode animNode in key.Nodes)
                    {
                        System.Xml.Linq.XElement animNodeElem = new System.Xml.Linq.XElement("AnimationNode");
                        animNodeElem.Add(new System.Xml.Linq.XAttribute("target", animNode.Target));
                        // XAttribute writes doubles through XmlConvert, which does not depend on
                        // culture and matches the invariant parse in AnimationNode.LoadNode.
                        animNodeElem.Add(new System.Xml.Linq.XAttribute("x", animNode.X));
                        animNodeElem.Add(new System.Xml.Linq.XAttribute("y", animNode.Y));
                        animNodeElem.Add(new System.Xml.Linq.XAttribute("z", animNode.Z));

                        keyElem.Add(animNodeElem);
                    }

                    setElem.Add(keyElem);
                }

                animationsElement.Add(setElem);
            }
        }

        /// <summary>
        /// Writes sceneNode into nodeElement itself, so the caller picks the element name: Root for
        /// the top node, and Child under a Children element for each descendant.
        /// </summary>
        private void SaveSceneNode(SceneNode sceneNode, System.Xml.Linq.XElement nodeElement)
        {
            nodeElement.Add(new System.Xml.Linq.XAttribute("model", sceneNode.ModelPath));
            nodeElement.Add(new System.Xml.Linq.XAttribute("name", sceneNode.Name));

            System.Xml.Linq.XElement scaleElement = new System.Xml.Linq.XElement("Scale");
            // Numbers are written with a decimal point in every culture, as the loaders read them.
            scaleElement.Add(new System.Xml.Linq.XAttribute("x", sceneNode.Scale.X.ToString(CultureInfo.InvariantCulture)));
            scaleElement.Add(new System.Xml.Linq.XAttribute("y", sceneNode.Scale.Y.ToString(CultureInfo.InvariantCulture)));
            scaleElement.Add(new System.Xml.Linq.XAttribute("z", sceneNode.Scale.Z.ToString(CultureInfo.InvariantCulture)));
            nodeElement.Add(scaleElement);

            System.Xml.Linq.XElement transElement = new System.Xml.Linq.XElement("Translate");
            transElement.Add(new System.Xml.Linq.XAttribute("x", sceneNode.Translation.X.ToString(CultureInfo.InvariantCulture)));
            transElement.Add(new System.Xml.Linq.XAttribute("y", sceneNode.Translation.Y.ToString(CultureInfo.InvariantCulture)));
            transElement.Add(new System.Xml.Linq.XAttribute("z", sceneNode.Translation.Z.ToString(CultureInfo.InvariantCulture)));
            nodeElement.Add(transElement);

            System.Xml.Linq.XElement rotElement = new System.Xml.Linq.XElement("Rotate");
            rotElement.Add(new System.Xml.Linq.XAttribute("x", sceneNode.Rotation.X.ToString(CultureInfo.InvariantCulture)));
            rotElement.Add(new System.Xml.Linq.XAttribute("y", sceneNode.Rotation.Y.ToString(CultureInfo.InvariantCulture)));
            rotElement.Add(new System.Xml.Linq.XAttribute("z", sceneNode.Rotation.Z.ToString(CultureInfo.InvariantCulture)));
            nodeElement.Add(rotElement);

            // Children is written even when empty, so every node element has the same shape.
            System.Xml.Linq.XElement childrenElement = new System.Xml.Linq.XElement("Children");
            foreach (SceneNode child in sceneNode.Children)
            {
                System.Xml.Linq.XElement childElement = new System.Xml.Linq.XElement("Child");
                SaveSceneNode(child, childElement);
                childrenElement.Add(childElement);
            }
            nodeElement.Add(childrenElement);
        }

        private void FileMenu_New_Click(object sender, RoutedEventArgs e)
        {
            this.EditorMenu.IsEnabled = true;
            this.FileMenu_Save.IsEnabled = true;

            // Clears the models after the first three, as ReloadScene does, because the new scene
            // has nothing to show.
            while (this.ModelContainer.Children.Count > 3)
                this.ModelContainer.Children.RemoveAt(3);

            // The new SceneDef starts with empty strings and empty collections. A Root node named
            // Root is supplied because ReloadScene and saving both start from SceneData.Root.
            Core.Instance.SceneData = new SYROFEN.Common.SceneDef();
            Core.Instance.SceneData.Root = new SceneNode();
            Core.Instance.SceneData.Root.Name = "Root";
        }

        private void EditorMenu_SceneSettings_Click(object sender, RoutedEventArgs e)
        {
            Core.Instance.ShowSceneSettingsWindow();
        }
    }
}
