/*
 * Shows the scene tree from Core.Instance.SceneData.Root and lets the user edit, add or delete
 * nodes. The node selected in the tree becomes the DataContext of PropertiesCanvas, and every
 * button handler reads the node from there. Apply writes the edited fields back into that node.
 * Add asks for the new child's values in a NewChildNodeWindow dialog. Add and Delete also rebuild
 * the tree's items source. After each change the preview reloads the scene through
 * Core.Instance.PreviewWindowObject.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using SYROFEN.Editor.Common;
using System.Windows.Media.Media3D;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;

namespace SYROFEN.Editor
{
    public partial class SceneNodeWindow : Window
    {
        public SceneNodeWindow()
        {
            InitializeComponent();

            // The tree is filled only once the window has loaded, not in the constructor.
            Loaded += new RoutedEventHandler(SceneNodeWindow_Loaded);
        }

        void SceneNodeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource takes a collection, so the single root is wrapped in a one-item
            // collection.
            ObservableCollection<SceneNode> sceneNodes = new ObservableCollection<SceneNode>();
            sceneNodes.Add(Core.Instance.SceneData.Root);
            SceneNodeTreeView.ItemsSource = sceneNodes;
        }

        private void SceneNodeTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clearing first makes the bound fields re-read even if the new value is the same
            // object as before.
            PropertiesCanvas.DataContext = null;
            PropertiesCanvas.DataContext = e.NewValue;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, or the selection is not a SceneNode, the click does nothing.
            SceneNode sceneNode = PropertiesCanvas.DataContext as SceneNode;
            if (sceneNode == null)
                return;

            // Nothing is changed unless every vector box holds a number.
            double number;
            foreach (TextBox box in new TextBox[] { TranslationXTextBox, TranslationYTextBox, TranslationZTextBox, ScaleXTextBox, ScaleYTextBox, ScaleZTextBox, RotationXTextBox, RotationYTextBox, RotationZTextBox })
            {
                if (!double.TryParse(box.Text, out number))
                {
                    MessageBox.Show("Invalid number", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // Name and model path are stored as typed, even when empty; only the nine vector boxes
            // are checked.
            sceneNode.Name = NameTextBox.Text;
            sceneNode.ModelPath = ModelFileTextBox.Text;

            // These Parse calls cannot throw, because each text already passed TryParse above with
            // the same culture.
            Vector3D vector = new Vector3D(double.Parse(TranslationXTextBox.Text), double.Parse(TranslationYTextBox.Text), double.Parse(TranslationZTextBox.Text));
            sceneNode.Translation = vector;

            vector = new Vector3D(double.Parse(ScaleXTextBox.Text), double.Parse(ScaleYTextBox.Text), double.Parse(ScaleZTextBox.Text));
            sceneNode.Scale = vector;

            vector = new Vector3D(double.Parse(RotationXTextBox.Text), double.Parse(RotationYTextBox.Text), double.Parse(RotationZTextBox.Text));
            sceneNode.Rotation = vector;

            // The preview reloads only after all five properties are set, so it never shows a
            // half-updated node.
            Core.Instance.PreviewWindowObject.ReloadScene();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            SceneNode sceneNode = PropertiesCanvas.DataContext as SceneNode;
            if (sceneNode == null)
                return;

            // The root is refused because the whole tree hangs from it and it has no parent list
            // to leave.
            if (sceneNode == Core.Instance.SceneData.Root)
            {
                MessageBox.Show("Could not delete root scene node.");
                return;
            }

            // The node's own children stay attached to it, so its whole subtree leaves the scene
            // with it.
            sceneNode.ParentNode.Children.Remove(sceneNode);
           
            // The properties panel would otherwise keep showing the removed node.
            PropertiesCanvas.DataContext = null;

            // Setting null and then a fresh collection makes the tree view rebuild and show the
            // changed tree.
            SceneNodeTreeView.ItemsSource = null;
            ObservableCollection<SceneNode> sceneNodes = new ObservableCollection<SceneNode>();
            sceneNodes.Add(Core.Instance.SceneData.Root);
            SceneNodeTreeView.ItemsSource = sceneNodes;

            Core.Instance.PreviewWindowObject.ReloadScene();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // A child needs a selected parent; without one, no dialog opens.
            if (PropertiesCanvas.DataContext == null)
                return;

            NewChildNodeWindow newChildNodeWindow = new NewChildNodeWindow();
            SceneNode sceneNode = PropertiesCanvas.DataContext as SceneNode;
            
            // ShowDialog returns true only through the dialog's Apply, which has already checked
            // that all nine vector boxes parse, so the Parse calls below cannot throw.
            bool? result = newChildNodeWindow.ShowDialog();          
            if (result != null && result == true)
            {
                SceneNode newSceneNode = new SceneNode();

                // The parent link is what Delete later uses to remove this node from its parent's
                // Children.
                newSceneNode.ParentNode = sceneNode;

                newSceneNode.Name = newChildNodeWindow.NameTextBox.Text;
                newSceneNode.ModelPath = newChildNodeWindow.ModelFileTextBox.Text;

                Vector3D vector = new Vector3D(
                    double.Parse(newChildNodeWindow.TranslationXTextBox.Text), 
                    double.Parse(newChildNodeWindow.TranslationYTextBox.Text), 
                    double.Parse(newChildNodeWindow.TranslationZTextBox.Text));

                newSceneNode.Translation = vector;

                vector = new Vector3D(
                    double.Parse(newChildNodeWindow.ScaleXTextBox.Text), 
                    double.Parse(newChildNodeWindow.ScaleYTextBox.Text), 
                    double.Parse(newChildNodeWindow.ScaleZTextBox.Text));

                newSceneNode.Scale = vector;

                vector = new Vector3D(
                    double.Parse(newChildNodeWindow.RotationXTextBox.Text), 
                    double.Parse(newChildNodeWindow.RotationYTextBox.Text), 
                    double.Parse(newChildNodeWindow.RotationZTextBox.Text));

                newSceneNode.Rotation = vector;

                // The node joins the tree only after every field is filled in.
                sceneNode.Children.Add(newSceneNode);

                PropertiesCanvas.DataContext = null;

                SceneNodeTreeView.ItemsSource = null;
                ObservableCollection<SceneNode> sceneNodes = new ObservableCollection<SceneNode>();
                sceneNodes.Add(Core.Instance.SceneData.Root);
                SceneNodeTreeView.ItemsSource = sceneNodes;

                Core.Instance.PreviewWindowObject.ReloadScene();
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter =             "Xaml documents |*.xaml";

            bool? result = openFileDialog.ShowDialog();
            if (result != null && result == true)
            {
                // Models are loaded from the program folder only, so a file outside it is refused.
                if (!openFileDialog.FileName.StartsWith(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("The model file must be inside the program folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Length+1 skips the folder and its separator. For example, with folder D:\Ed (5
                // characters), D:\Ed\m.xaml becomes m.xaml.
                string modelFilePath = openFileDialog.FileName.Substring(
                    System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName).Length+1); 

                // The stored model path uses forward slashes, so Models\a.xaml is saved as
                // Models/a.xaml.
                ModelFileTextBox.Text = modelFilePath.Replace('\\', '/');
            }
        }
    }
}
