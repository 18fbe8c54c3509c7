/*
 * A WPF window for editing keyframe animations of the scene's nodes, with preview positions held
 * apart from each node's Translation. The current time, kept in step between the slider and the
 * time text box, drives a linear interpolation between keyframes; its result moves the node models
 * and fills the position boxes. Play runs a dispatcher timer that steps the time text, and that
 * text change drives the interpolation. Capture writes edited preview positions into a keyframe at
 * the current time, which is kept in time order. Closing the window puts the models back at their
 * nodes' translations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

using SYROFEN.Common;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor
{
    public partial class AnimationWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer animationTimer;
        /// <summary>
        /// Shared by the timer, the play and pause buttons and the end-time handler. The timer
        /// stops itself only on the tick after this turns false, so clearing it from outside lets
        /// time advance one more step.
        /// </summary>
        private bool isAnimating;
        /// <summary>
        /// Preview position per node, seeded from Translation and then overwritten by interpolation
        /// and typed positions. Capture reads it, and SceneNode.Translation is never written here.
        /// </summary>
        private Dictionary<SceneNode, Vector3D> sceneNodes;

        public AnimationWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.AnimationWindow_Loaded);
            this.animationTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(0.01), System.Windows.Threading.DispatcherPriority.Normal, OnAnimationTicks, this.Dispatcher);
            // This constructor starts the timer at once; it runs only from Play on.
            this.animationTimer.Stop();
            this.isAnimating = false;
        }

        private void OnAnimationTicks(object sender, EventArgs e)
        {
            // Play advances the current time text by 0.01 s per tick. The TextChanged handler then
            // moves the slider and recomputes positions.
            // Text that does not parse counts as 0, and the end time is the slider's maximum, as
            // the TextChanged handlers take them.
            double.TryParse(this.CurrentTimeTextBox.Text, out double time);
            time += 0.01;
            double max = this.TimelineSlider.Maximum;
            if (time >= max)
            {
                time = max;
                this.isAnimating = false;
            }

            this.CurrentTimeTextBox.Text = time.ToString("0.00");

            if (!this.isAnimating)
                this.animationTimer.Stop();
        }

        protected void AnimationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Attach data to view
            this.LayoutRoot.DataContext = Core.Instance.SceneData;
            // Called by hand because that handler ignores changes made before loading, so the
            // slider maximum would otherwise not follow the bound end time.
            this.EndTimeTextBox_TextChanged(null, null);

            // Initialize scene node tree view
            System.Collections.ObjectModel.ObservableCollection<SceneNode> nodeList = new System.Collections.ObjectModel.ObservableCollection<SceneNode>();
            nodeList.Add(Core.Instance.SceneData.Root);
            this.SceneNodeTreeView.ItemsSource = nodeList;

            // Initialize temporary scene node position container
            this.sceneNodes = new Dictionary<SceneNode, Vector3D>();
            this.ResetTemporarySceneNode(Core.Instance.SceneData.Root);
        }

        /// <summary>
        /// Recursively adds the node and every descendant under Children with a copy of its
        /// translation. Dictionary.Add throws on a key already present, so callers start from an
        /// empty map.
        /// </summary>
        private void ResetTemporarySceneNode(SceneNode node)
        {
            this.sceneNodes.Add(node, new Vector3D(node.Translation.X, node.Translation.Y, node.Translation.Z));
            foreach (SceneNode child in node.Children)
                ResetTemporarySceneNode(child);
        }

        private void EndTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            double val = 0.0;
            // Text that fails to parse leaves val at 0, and negatives become 0, so the timeline
            // then spans zero seconds.
            if (double.TryParse(this.EndTimeTextBox.Text, out val))
            {
                if (val < 0.0)
                    val = 0.0;
            }

            this.TimelineSlider.Maximum = val;
            this.isAnimating = false;
        }

        private void TimelineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Round trip: a slider value of 1.234 gives the text "1.23", whose handler sets the
            // slider to 1.23. The next ValueChanged writes the same text, so no further
            // TextChanged is raised and the loop ends.
            this.CurrentTimeTextBox.Text = this.TimelineSlider.Value.ToString("0.00");
        }

        private void CurrentTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            double val = 0.0;
            if (double.TryParse(this.CurrentTimeTextBox.Text, out val))
            {
                // Out-of-range times reset to 0 rather than clamping. For example, "7" with a
                // maximum of 5 moves the slider to 0.
                if (val < 0.0 || val > this.TimelineSlider.Maximum)
                    val = 0.0;
            }

            this.TimelineSlider.Value = val;
            this.CalculateSceneNodesPositions(val);
            this.UpdateSceneNodePositionsDisplay();
        }

        private bool IsKeyFrameContainsNode(KeyFrame kf, string nodeName)
        {
            // Keyframe entries are matched to scene nodes by name with a culture-aware CompareTo,
            // so nodes that share a name also share entries.
            foreach (AnimationNode an in kf.Nodes)
            {
                if (an.Target.CompareTo(nodeName) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private AnimationNode GetAnimationNodeFromKeyFrame(KeyFrame kf, string nodeName)
        {
            foreach (AnimationNode an in kf.Nodes)
            {
                if (an.Target.CompareTo(nodeName) == 0)
                {
                    return an;
                }
            }

            return null;
        }

        /// <summary>
        /// For each node, this finds the keyframe segment around currentTime that holds entries for
        /// the node and places the node linearly between the two entries.
        /// </summary>
        private void CalculateSceneNodesPositions(double currentTime)
        {
            if (this.KeyFrameListBox.ItemsSource == null)
                return;
            System.Collections.ObjectModel.ObservableCollection<KeyFrame> keyFrames = (System.Collections.ObjectModel.ObservableCollection<KeyFrame>)this.KeyFrameListBox.ItemsSource;
            // A lone keyframe gives no segment to interpolate, so previews stay as they are.
            if (keyFrames.Count == 1)
                return;

            // The loop writes into the dictionary, so it walks a copied key array instead of the
            // live Keys collection, whose enumerator the writes can invalidate.
            SceneNode[] nodeNames = new SceneNode[this.sceneNodes.Count];
            this.sceneNodes.Keys.CopyTo(nodeNames, 0);

            foreach (SceneNode node in nodeNames)
            {
                KeyFrame firstKF = null;
                KeyFrame secondKF = null;
                int i = 0;
                // Walks back to the latest frame holding the node with TSec strictly below
                // currentTime, falling back to frame 0 whatever it holds. A frame exactly at
                // currentTime therefore ends the segment.
                for (i = keyFrames.Count - 1; i > 0 && (!this.IsKeyFrameContainsNode(keyFrames[i], node.Name) || keyFrames[i].TSec >= currentTime); i--)
                { }
                firstKF = keyFrames[i];

                for (i++; i < keyFrames.Count && (!this.IsKeyFrameContainsNode(keyFrames[i], node.Name)); i++) ;
                // No later frame holds the node, so its preview keeps its last value.
                if (i == keyFrames.Count)
                    continue;
                secondKF = keyFrames[i];

                // Example: frame 0 has x=0 and a frame at 2 s has x=4. At t=0.5 the ratio is 0.25
                // and x is 1; at t=2 the ratio is 1 and x is 4.
                double ratio = (currentTime - firstKF.TSec) / (secondKF.TSec - firstKF.TSec);
                AnimationNode firstAn = GetAnimationNodeFromKeyFrame(firstKF, node.Name);
                AnimationNode secondAn = GetAnimationNodeFromKeyFrame(secondKF, node.Name);
                Vector3D moveVector = Vector3D.Subtract(new Vector3D(secondAn.X, secondAn.Y, secondAn.Z), new Vector3D(firstAn.X, firstAn.Y, firstAn.Z));
                
                this.sceneNodes[node] = Vector3D.Add(new Vector3D(firstAn.X, firstAn.Y, firstAn.Z), Vector3D.Multiply(ratio, moveVector));
                // Nodes without a model keep only the computed position, as in the reset below.
                if (node.Model3D != null)
                    (node.Model3D.Transform as Transform3DGroup).Children[4] = new TranslateTransform3D(this.sceneNodes[node]);
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Repeated clicks do not restart the timer.
            if (this.isAnimating)
                return;
            this.isAnimating = true;
            this.animationTimer.Start();
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.isAnimating)
                return;
            this.isAnimating = false;
            this.animationTimer.Stop();
        }

        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            // Pausing first keeps the timer from changing the time or the previews during capture.
            this.PauseButton_Click(null, null);
            KeyFrame kfToAddNodes = null;
            double.TryParse(this.CurrentTimeTextBox.Text, out double time);
            System.Collections.ObjectModel.ObservableCollection<KeyFrame> keyFrames = (System.Collections.ObjectModel.ObservableCollection<KeyFrame>)this.KeyFrameListBox.ItemsSource;
            foreach (KeyFrame kf in keyFrames)
            {
                // Exact double match. Times are parsed from the same two-decimal text, so
                // capturing again at the same text reuses the frame.
                if (kf.TSec == time)
                {
                    kfToAddNodes = kf;
                    break;
                }
            }

            if (kfToAddNodes == null)
            {
                kfToAddNodes = new KeyFrame();
                kfToAddNodes.TSec = time;
                // Inserted in time order, which the searches and the end time rely on.
                int index = 0;
                // The new frame goes before the first frame that is not earlier, so a frame at 1.5
                // lands between frames at 1 and 2.
                while (index < keyFrames.Count && keyFrames[index].TSec < time)
                    index++;
                keyFrames.Insert(index, kfToAddNodes);
            }
            
            foreach (KeyValuePair<SceneNode, Vector3D> node in this.sceneNodes)
            {
                KeyFrame currentKF = null;
                int i = 0;
                // Same backward search as the interpolation. It excludes frames at or after time,
                // including the target frame, so the reference is the value the node has on
                // arrival.
                for (i = keyFrames.Count - 1; i > 0 && (!this.IsKeyFrameContainsNode(keyFrames[i], node.Key.Name) || keyFrames[i].TSec >= time); i--)
                { }
                currentKF = keyFrames[i];

                AnimationNode an = this.GetAnimationNodeFromKeyFrame(currentKF, node.Key.Name);
                bool canRollback = false;
                // Reached only when the search fell back to frame 0 without an entry for the node.
                // The base translation then serves as the reference and, if a change is captured,
                // is also stored in frame 0 so interpolation has a start value.
                if (an == null)
                {
                    an = new AnimationNode();
                    an.Target = node.Key.Name;
                    an.X = node.Key.Translation.X;
                    an.Y = node.Key.Translation.Y;
                    an.Z = node.Key.Translation.Z;

                    canRollback = true;
                }

                // A change on any axis is captured.
                if (an.X != node.Value.X || an.Y != node.Value.Y || an.Z != node.Value.Z)
                {
                    AnimationNode anmToAdd = new AnimationNode();
                    anmToAdd.Target = node.Key.Name;
                    anmToAdd.X = node.Value.X;
                    anmToAdd.Y = node.Value.Y;
                    anmToAdd.Z = node.Value.Z;

                    kfToAddNodes.Nodes.Add(anmToAdd);
                    if (canRollback)
                        currentKF.Nodes.Add(an);
                }
            }
        }

        private void CurrentTimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.PauseButton_Click(null, null);
        }

        private void EndTimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.PauseButton_Click(null, null);
        }

        private void TimelineSlider_GotFocus(object sender, RoutedEventArgs e)
        {
            this.PauseButton_Click(null, null);
        }

        private void DeleteKeyFrameButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.KeyFrameListBox.SelectedItem == null)
                return;

            // The frame at time 0 is the one the searches fall back to, so it cannot be deleted.
            if ((this.KeyFrameListBox.SelectedItem as KeyFrame).TSec == 0.0)
            {
                MessageBox.Show("Could not delete first animation key frame.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            System.Collections.ObjectModel.ObservableCollection<KeyFrame> keyFrames = this.KeyFrameListBox.ItemsSource as System.Collections.ObjectModel.ObservableCollection<KeyFrame>;
            keyFrames.RemoveAt(this.KeyFrameListBox.SelectedIndex);
        }

        private void AnimationSetListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The animation data and the delete button are usable only while an animation set is
            // selected.
            this.DeleteButton.IsEnabled = this.AnimationDataGroupBox.IsEnabled = this.AnimationSetListBox.SelectedItem != null;
        }

        private void KeyFrameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DeleteKeyFrameButton.IsEnabled = this.KeyFrameListBox.SelectedItem != null;
        }

        private void AnimationDataGroupBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.AnimationDataGroupBox.DataContext == null)
                return;

            KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<KeyFrame>> kvp = (KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<KeyFrame>>)this.AnimationDataGroupBox.DataContext;
            if (kvp.Value.Count <= 0)
                return;

            KeyFrame lastKeyFrame = kvp.Value[kvp.Value.Count - 1];
            // Frames are kept in time order, so the last frame is the latest. Setting this text
            // updates the slider maximum through its handler.
            this.EndTimeTextBox.Text = lastKeyFrame.TSec.ToString();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.AnimationSetListBox.SelectedIndex < 0)
                return;
            KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<KeyFrame>> kvp = (KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<KeyFrame>>)this.AnimationSetListBox.SelectedItem;
            Core.Instance.SceneData.Animations.Remove(kvp.Key);

            // Resetting the context to null and back makes the bindings read SceneData again, so
            // the lists show the change.
            this.LayoutRoot.DataContext = null;
            this.LayoutRoot.DataContext = Core.Instance.SceneData;
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            NewAnimationSetWindow nasw = new NewAnimationSetWindow();
            // ShowDialog returns true only when the dialog was accepted; false and null both leave
            // everything unchanged.
            bool? res = nasw.ShowDialog();
            if (res != null)
            {
                if (res ==  true)
                {
                    // Clear must come first, because the rebuild below uses Dictionary.Add.
                    this.sceneNodes.Clear();
                    this.ResetSceneNodePositions();
                    this.ResetTemporarySceneNode(Core.Instance.SceneData.Root);
                    System.Collections.ObjectModel.ObservableCollection<KeyFrame> novaAnimacoes = new System.Collections.ObjectModel.ObservableCollection<KeyFrame>();
                    KeyFrame kf = new KeyFrame();
                    kf.TSec = 0.0;
                    // Every new set starts with one frame at 0, the fallback start for
                    // interpolation and capture.
                    novaAnimacoes.Add(kf);
                    Core.Instance.SceneData.Animations.Add(nasw.NameTextBox.Text, novaAnimacoes);

                    this.LayoutRoot.DataContext = null;
                    this.LayoutRoot.DataContext = Core.Instance.SceneData;
                }
            }
        }

        private void SceneNodeTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.UpdateSceneNodePositionsDisplay();
        }

        private void UpdateSceneNodePositionsDisplay()
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;
            if (this.SceneNodeTreeView.SelectedItem != null)
            {
                // Every node reachable from Root is a key, filled in Loaded and NewButton_Click.
                Vector3D original = this.sceneNodes[this.SceneNodeTreeView.SelectedItem as SceneNode];
                x = original.X;
                y = original.Y;
                z = original.Z;
            }

            this.XPosTextBox.Text = x.ToString();
            this.YPosTextBox.Text = y.ToString();
            this.ZPosTextBox.Text = z.ToString();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Previews only move the models, so restoring the transforms from Translation drops
            // them when the window closes.
            this.ResetSceneNodePositions();
        }

        private void ResetSceneNodePositions()
        {
            foreach (SceneNode node in this.sceneNodes.Keys)
            {
                if (node.Model3D == null)
                    continue;
                (node.Model3D.Transform as Transform3DGroup).Children[4] = new TranslateTransform3D(node.Translation);
            }
        }

        private void PositionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing is written while playing or while no node is selected.
            if (this.isAnimating || this.SceneNodeTreeView.SelectedItem == null)
                return;

            double x = 0.0;
            double y = 0.0;
            double z = 0.0;
            // All three boxes must parse; otherwise nothing changes and an error is shown.
            if (!double.TryParse(this.XPosTextBox.Text, out x) ||
                !double.TryParse(this.YPosTextBox.Text, out y) ||
                !double.TryParse(this.ZPosTextBox.Text, out z))
            {
                MessageBox.Show("Invalid position", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Vector3D v = new Vector3D(x, y, z);
            SceneNode n = this.SceneNodeTreeView.SelectedItem as SceneNode;
            // This changes only the preview; it reaches a keyframe only through Capture.
            this.sceneNodes[n] = v;
            if (n.Model3D != null)
                (n.Model3D.Transform as Transform3DGroup).Children[4] = new TranslateTransform3D(v);
        }
    }
}
