/*
 * Shows a 3D scene of XAML models over live camera video and keeps it in step with marker tracking
 * and with commands from a server. When the window loads, it builds a ModelVisual3D for every
 * scene node and every action node, records action markers by marker ID, and then starts the
 * presentation. Camera frames, marker results and network packets are all handed to the UI thread,
 * where they change node matrices and WPF transforms. A node's world matrix is its local
 * TransformMatrix times its parent's world matrix, and this is pushed down the tree recursively.
 * Animations move the root's children between keyframe offsets on a 50 ms DispatcherTimer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows;
using SYROFEN.Client;
using SYROFEN.Common;
using SYROFEN.Components;
using SYROFEN.Util;
using SYROFEN.Visual;


namespace SYROFEN.Visual
{
    /// <summary>
    /// The visual GUI for the client
    /// </summary>
    public partial class PresentWindow : Window, IPresenter
    {
        /// <summary>
        /// Action markers keyed by ARCode, which is the node's MarkerID. The load handler replaces
        /// this dictionary, and packet handling and marker updates both read it.
        /// </summary>
        private Dictionary<int, ActionMarker> actions = new Dictionary<int, ActionMarker>();
        /// <summary>
        /// Taken from Core's scene data on load. Released nodes are reattached here, and animations
        /// and collision tests only look at its direct children.
        /// </summary>
        private SceneNode rootSceneNode;
        /// <summary>
        /// Time of the previous animation tick. The gap to the current time is added to
        /// animationTimeElapsed.
        /// </summary>
        private DateTime previousTime;
        /// <summary>
        /// Index of the keyframe the current interpolation segment starts from; the segment ends at
        /// index + 1.
        /// </summary>
        private int currentAnimationFrame;
        #region Constructors
        /// <summary>
        /// DataReceived is subscribed here, before the window has loaded. The disconnect handler is
        /// added only at the end of loading, and both handlers are removed in
        /// PresentWindow_Closing.
        /// </summary>
        public PresentWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PresentWindow_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(PresentWindow_Closing);
            Core.Instance.MyData.DataReceived += new ClientData.DataReceivedHandler(OnDataReceived);
        }
        #endregion

        #region Callback Methods

        /// <summary>
        /// Packet layout: a 4-byte command ID, then each name as a 4-byte length followed by that
        /// many UTF-8 bytes, with integers in BitConverter's machine byte order. Command IDs that
        /// no case matches are ignored.
        /// </summary>
        protected void ProcessNetworkPacket(ClientData sender, byte[] data)
        {
            MemoryStream bastream = new MemoryStream(data);
            byte[] buffer = new byte[4];
            bastream.Read(buffer, 0, 4);
            switch (BitConverter.ToInt32(buffer, 0))
            {
                case (int)CommandType.STARTANIM:
                    {
                        bastream.Read(buffer, 0, 4);
                        int length = BitConverter.ToInt32(buffer, 0);
                        // A negative length, or one longer than the bytes left, makes the method
                        // return with no effect. For example, a length of 5 with 3 bytes remaining
                        // drops the packet.
                        if (length < 0 || length > bastream.Length - bastream.Position) return;
                        byte[] animationNameBuffer = new byte[length];
                        bastream.Read(animationNameBuffer, 0, length);
                        StartAnimation(Encoding.UTF8.GetString(animationNameBuffer));
                        break;
                    }
                // LOCK carries two names: the target node, then the locker. Both are read before
                // the whole tree is searched from Core's root, and an unknown target is ignored.
                case (int)CommandType.LOCK:
                    {
                        bastream.Read(buffer, 0, 4);
                        int length = BitConverter.ToInt32(buffer, 0);
                        if (length < 0 || length > bastream.Length - bastream.Position) return;
                        byte[] targetNameBuffer = new byte[length];
                        bastream.Read(targetNameBuffer, 0, length);
                        bastream.Read(buffer, 0, 4);
                        length = BitConverter.ToInt32(buffer, 0);
                        if (length < 0 || length > bastream.Length - bastream.Position) return;
                        byte[] lockerNameBuffer = new byte[length];
                        bastream.Read(lockerNameBuffer, 0, length);

                        SceneNode nodeToLock = FindSceneNode(Encoding.UTF8.GetString(targetNameBuffer), Core.Instance.SceneData.Root);
                        if (nodeToLock == null) break;
                        nodeToLock.Locker = Encoding.UTF8.GetString(lockerNameBuffer);
                        break;
                    }
                // UNLOCK first looks for an action marker holding a node with this name. If one is
                // found, it clears the locker, reattaches the node to the root through
                // ActionMarkerReleased and returns without searching the tree. Otherwise the
                // locker of the matching tree node is cleared.
                case (int)CommandType.UNLOCK:
                    {
                        bastream.Read(buffer, 0, 4);
                        int length = BitConverter.ToInt32(buffer, 0);
                        if (length < 0 || length > bastream.Length - bastream.Position) return;
                        byte[] targetNameBuffer = new byte[length];
                        bastream.Read(targetNameBuffer, 0, length);
                        string nodeName = Encoding.UTF8.GetString(targetNameBuffer);
                        foreach (ActionMarker a in actions.Values)
                        {
                            if (a.LockedNode!=null)
                            {
                                if (a.LockedNode.Name.CompareTo(nodeName) == 0)
                                {
                                    a.LockedNode.Locker = "";
                                    ActionMarkerReleased(a);
                                    return;
                                }
                            }
                        }
                        SceneNode nodeToUnlock = FindSceneNode(Encoding.UTF8.GetString(targetNameBuffer), Core.Instance.SceneData.Root);
                        if (nodeToUnlock == null) break;
                        nodeToUnlock.Locker = "";

                        break;
                    }
                // TRANSFORM follows the name with 16 doubles of 8 bytes each, the same layout
                // SyncrhonizeNodeMatrix writes. The matrix becomes the node's local
                // TransformMatrix and shows on screen once a marker update composes it again.
                case (int)CommandType.TRANSFORM:
                    {
                        bastream.Read(buffer, 0, 4);
                        int length = BitConverter.ToInt32(buffer, 0);
                        if (length < 0 || length > bastream.Length - bastream.Position) return;
                        byte[] targetNameBuffer = new byte[length];
                        bastream.Read(targetNameBuffer, 0, length);
                        double[] matrix = new double[16];
                        byte[] matrixBuffer = new byte[8];
                        for (int i = 0; i < 16; i++)
                        {
                            bastream.Read(matrixBuffer, 0, 8);
                            matrix[i] = BitConverter.ToDouble(matrixBuffer, 0);
                        }
                        SceneNode nodeToMove = FindSceneNode(Encoding.UTF8.GetString(targetNameBuffer), Core.Instance.SceneData.Root);
                        if (nodeToMove == null) break;
                        nodeToMove.TransformMatrix = MatrixUtil.GetWPFMatrix(matrix);
                        break;
                    }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the decoding on the window's UI thread and blocks the calling
        /// thread until it finishes. This way packet handling never runs at the same time as marker
        /// or animation updates.
        /// </summary>
        protected void OnDataReceived(ClientData sender, byte[] data)
        {
            this.Dispatcher.Invoke(new Action(() => 
            {
                ProcessNetworkPacket(sender, data);
            }), null);
        }

        /// <summary>
        /// Depth-first search in child order that returns the first node whose Name compares equal,
        /// or null. A matching node ends the search, so its children are not visited.
        /// </summary>
        protected SceneNode FindSceneNode(string name, SceneNode sourceNode)
        {
            SceneNode result = null;
            if (sourceNode.Name.CompareTo(name) != 0)
            {
                foreach (SceneNode node in sourceNode.Children)
                {
                    result = FindSceneNode(name, node);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                result = sourceNode;
            }
            return result;
        }

        /// <summary>
        /// Extract data from scene node. And sotre it into the accoriding WPF objects
        /// </summary>
        /// <param name="node"></param>
        protected void PrepareSceneNode(SceneNode node)
        {
            // The file at ModelPath must have a ModelVisual3D as its root element, or the cast
            // throws. FileStream also throws if the file is missing, and both errors reach the
            // caller.
            FileStream strm = new FileStream(node.ModelPath, FileMode.Open, FileAccess.Read);
            node.Model3D = (ModelVisual3D)XamlReader.Load(strm);
            strm.Close();
            // Every model is added to ModelContainer as a flat sibling. Parent and child relations
            // are applied only through the matrices in UpdateChildMatrix.
            ModelContainer.Children.Add(node.Model3D);

            foreach (SceneNode child in node.Children)
            {
                PrepareSceneNode(child);
            }

        }

        /// <summary>
        /// Set the scaling of the entire model to zero to simulate "hidden"
        /// </summary>
        /// <param name="model"></param>
        protected void HideModel(ModelVisual3D model)
        {
            // A zero scale collapses all geometry to one point. The model shows again once
            // OnARUpdate or UpdateChildMatrix assigns a new MatrixTransform3D.
            model.Transform = new ScaleTransform3D(0, 0, 0);
        }

        #endregion

        /// <summary>
        /// The scene tree models are created first, then the action models. StartPresentation is
        /// called only after every model is in ModelContainer.
        /// </summary>
        protected void PresentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            rootSceneNode = Core.Instance.SceneData.Root;

            PrepareSceneNode(rootSceneNode);

            // Replaces the dictionary made by the field initializer, so only action nodes from the
            // current scene data are kept.
            actions = new Dictionary<int, ActionMarker>();

            ActionMarker am;

            FileStream strm;

            // Each action node gets its own marker keyed by MarkerID. Dictionary.Add throws if two
            // action nodes share an ID.
            foreach (ActSceneNode node in Core.Instance.SceneData.Actions)
            {
                am = new ActionMarker();
                strm = new FileStream(node.ModelPath, FileMode.Open, FileAccess.Read);
                node.Model3D = (ModelVisual3D)XamlReader.Load(strm);
                strm.Close();
                // Action models start hidden and appear only after their marker has been tracked.
                HideModel(node.Model3D);
                am.ARCode = node.MarkerID;
                am.SNode = node;
                ModelContainer.Children.Add(node.Model3D);
                actions.Add(am.ARCode, am);
            }
            Core.Instance.StartPresentation();

            Core.Instance.MyData.ClientDisconnected += new ClientData.ClientDisconnectedHandler(OnDisconnectedFromServer);
        }
        /// <summary>
        /// MessageBox.Show blocks until the user dismisses it. Closing the window is then sent to
        /// the UI thread.
        /// </summary>
        protected void OnDisconnectedFromServer(ClientData sender)
        {
            MessageBox.Show("Disconnected from server.", "Disconnected", MessageBoxButton.OK, MessageBoxImage.Hand);
            this.Dispatcher.Invoke(new Action(()=>{
                this.Close();
            }));
        }

        /// <summary>
        /// A new delegate with the same target and method is equal to the subscribed one, so the -=
        /// lines remove the earlier subscriptions. The socket is disconnected only if it is still
        /// connected, and Core goes back to emINIT.
        /// </summary>
        protected void PresentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Core.Instance.MyData.ClientDisconnected -= new ClientData.ClientDisconnectedHandler(OnDisconnectedFromServer);
            Core.Instance.MyData.DataReceived -= new ClientData.DataReceivedHandler(OnDataReceived);
            this.ModelContainer = null;
                if (Core.Instance.MyData.TCPSocket.Connected) Core.Instance.MyData.Disconnect();
            Core.Instance.CurrentState = Core.emSTATE.emINIT;
        }

        /// <summary>
        /// For each child, world = child TransformMatrix × parent world. WPF uses row vectors, so
        /// the child's local transform is applied first. Example: a parent world translation of
        /// (10,0,0) and a child local translation of (0,5,0) give a child world translation of
        /// (10,5,0). Grandchildren then use that result.
        /// </summary>
        protected void UpdateChildMatrix(SceneNode parentNode, Matrix3D matrix)
        {
            Matrix3D childMatrix;

                foreach (SceneNode node in parentNode.Children)
                {
                    childMatrix = Matrix3D.Multiply(node.TransformMatrix, matrix);
                    MatrixTransform3D tx = new MatrixTransform3D();
                    tx.Matrix = childMatrix;
                    node.Model3D.Transform = tx;
                    UpdateChildMatrix(node, childMatrix);
                }
        }

        #region Action Marker Control
        /// <summary>
        /// Moves the locked node from the action node back under the root and keeps its on-screen
        /// pose: local = current world × inverse(root world). Example: world translation (12,0,0)
        /// with root (10,0,0) gives local (2,0,0), which composes back to (12,0,0).
        /// </summary>
        public void ActionMarkerReleased(ActionMarker am)
        {
            am.IsUsing = false;
            SceneNode node = am.LockedNode;
            am.SNode.Children.Remove(node);
            // ParentNode is set before the read below, so the next line reads the root's
            // transform.
            node.ParentNode = rootSceneNode;
            rootSceneNode.Children.Add(node);
            Matrix3D parentMatrix = node.ParentNode.Model3D.Transform.Value;
            // Matrix3D.Invert throws InvalidOperationException when the matrix is not invertible.
            parentMatrix.Invert();
            Matrix3D matrix = Matrix3D.Multiply(node.Model3D.Transform.Value, parentMatrix);
            node.TransformMatrix = matrix;
            // The action model is hidden again after the node is detached, and the marker's own
            // release runs next.
            HideModel(am.SNode.Model3D);
            am.release();
            Logger.Instance.Log(am.SNode.Name + " released.");
        }

        /// <summary>
        /// Sends the node's pose relative to the root, world × inverse(root world), as a TRANSFORM
        /// packet. The receiving side stores it as a local TransformMatrix.
        /// </summary>
        protected void SyncrhonizeNodeMatrix(SceneNode sceneNode)
        {
            Matrix3D rootMatrix = Core.Instance.SceneData.Root.Model3D.Transform.Value;
            rootMatrix.Invert();
            Matrix3D currentNodeTransform = Matrix3D.Multiply(sceneNode.Model3D.Transform.Value, rootMatrix);
            double[] worldMatrix = MatrixUtil.GetMatrixFromWPF(currentNodeTransform);

            MemoryStream stream = new MemoryStream();
            stream.Write(BitConverter.GetBytes((int)CommandType.TRANSFORM), 0, 4);
            // The name is written as a length prefix followed by UTF-8 bytes, the form
            // ProcessNetworkPacket reads back.
            byte[] tempArray = Encoding.UTF8.GetBytes(sceneNode.Name);
            stream.Write(BitConverter.GetBytes(tempArray.Length), 0, 4);
            stream.Write(tempArray, 0, tempArray.Length);
            for (int i = 0; i < 16; i++)
            {
                stream.Write(BitConverter.GetBytes(worldMatrix[i]), 0, 8);
            }
            Core.Instance.MyData.SendData(stream.ToArray(),(int)stream.Length);
        }
        #endregion

        #region Animation
        #region API
        /// <summary>
        /// Animations is looked up by name to get an ArrayList of KeyFrame objects. Keyframe 0 is
        /// applied right away, and only the translation offsets are replaced, so rotation and scale
        /// are kept. Any exception in this setup is logged and no new timer is started.
        /// </summary>
        public void StartAnimation(string animationName)
        {
            Logger.Instance.Log("Start animation - "+animationName);
            try
            {
                // State is reset before each start. A new animation reuses these fields, and the
                // timer of an earlier start is stopped.
                if (animationTimer != null) animationTimer.Stop();
                animationTimeElapsed = 0;
                previousTime = DateTime.Now;
                currentAnimationFrame = 0;
                currentAnimationSet = (ArrayList)Core.Instance.SceneData.Animations[animationName];

                foreach (AnimationNode target in ((KeyFrame)currentAnimationSet[0]).Nodes)
                {
                    SceneNode currentNode = null;
                    // Only direct children of the root are searched, not deeper nodes.
                    foreach (SceneNode node in rootSceneNode.Children)
                    {
                        if (target.Target.CompareTo(node.Name) == 0)
                        {
                            currentNode = node;
                            break;
                        }
                    }

                    Matrix3D tempMatrix = currentNode.TransformMatrix;
                    tempMatrix.OffsetX = target.X;
                    tempMatrix.OffsetY = target.Y;
                    tempMatrix.OffsetZ = target.Z;
                    currentNode.TransformMatrix = tempMatrix;
                }

                // A DispatcherTimer ticks on the UI thread, which also reads and writes the nodes'
                // TransformMatrix for marker updates and network packets.
                animationTimer = new System.Windows.Threading.DispatcherTimer();
                // 50 ms is only the target interval. Ticks measure real elapsed time with
                // DateTime.Now, so the interpolation follows wall-clock time.
                animationTimer.Interval = TimeSpan.FromMilliseconds(50);
                animationTimer.Tick += new EventHandler(animationTimer_Elapsed);
                animationTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Instance.Log("Failed to start animation. Reason: " + e.Message);
            }
        }
        #endregion

        private double animationTimeElapsed = 0;
        private ArrayList currentAnimationSet = null;
        private System.Windows.Threading.DispatcherTimer animationTimer = null;
        /// <summary>
        /// Adds up elapsed time and moves nodes linearly between keyframe currentAnimationFrame and
        /// the next one. Example: previous TSec 1.0 with X=0, next TSec 3.0 with X=10, elapsed 2.0
        /// gives normalizedTime 0.5 and X=5. With only one keyframe, index 1 throws and the catch
        /// stops the timer.
        /// </summary>
        protected void animationTimer_Elapsed(object sender, EventArgs e)
        {
            try
            {
                double delta = (DateTime.Now - previousTime).TotalSeconds;
                KeyFrame backupCurrentFrame = (KeyFrame)currentAnimationSet[currentAnimationFrame + 1];
                KeyFrame backupPreviousFrame = (KeyFrame)currentAnimationSet[currentAnimationFrame];
                bool isFinalLoop = false;
                animationTimeElapsed += delta;
                previousTime = DateTime.Now;
                // When the next keyframe's time is reached, the index moves forward. This tick
                // still uses the two frames captured above.
                if (animationTimeElapsed >= backupCurrentFrame.TSec)
                {
                    currentAnimationFrame++;
                    // With N keyframes, the last segment starts at N-2. When the index reaches
                    // N-1, the timer stops and isFinalLoop places nodes exactly on the last
                    // keyframe.
                    if (currentAnimationFrame >= currentAnimationSet.Count - 1)
                    {
                        isFinalLoop = true;
                        (sender as System.Windows.Threading.DispatcherTimer).Stop();
                        Logger.Instance.Log("Animation stopped.");
                    }
                }

                double x = 0;
                double y = 0;
                double z = 0;

                SceneNode currentNode = null;
                // Equals 0 at the previous keyframe's time and 1 at the next keyframe's time.
                double normalizedTime = (animationTimeElapsed - backupPreviousFrame.TSec) / (backupCurrentFrame.TSec - backupPreviousFrame.TSec);

                // Entries in the two keyframes are paired by index, and the target name comes from
                // the previous frame's entry.
                for (int i = 0; i < backupPreviousFrame.Nodes.Count; i++)
                {
                    AnimationNode targetCurrentNode = (AnimationNode)backupCurrentFrame.Nodes[i];
                    AnimationNode targetPreviousNode = (AnimationNode)backupPreviousFrame.Nodes[i];
                    foreach (SceneNode node in rootSceneNode.Children)
                    {
                        if (targetPreviousNode.Target.CompareTo(node.Name) == 0)
                        {
                            currentNode = node;
                            break;
                        }
                    }
                    Matrix3D tempMatrix = currentNode.TransformMatrix;
                    if (!isFinalLoop)
                    {
                        x = (targetCurrentNode.X - targetPreviousNode.X) * normalizedTime + targetPreviousNode.X;
                        y = (targetCurrentNode.Y - targetPreviousNode.Y) * normalizedTime + targetPreviousNode.Y;
                        z = (targetCurrentNode.Z - targetPreviousNode.Z) * normalizedTime + targetPreviousNode.Z;

                        tempMatrix.OffsetX = x;
                        tempMatrix.OffsetY = y;
                        tempMatrix.OffsetZ = z;
                    }
                    else
                    {
                        tempMatrix.OffsetX = targetCurrentNode.X;
                        tempMatrix.OffsetY = targetCurrentNode.Y;
                        tempMatrix.OffsetZ = targetCurrentNode.Z;
                    }
                    currentNode.TransformMatrix = tempMatrix;
                }
            }
            catch (Exception)
            {
                (sender as System.Windows.Threading.DispatcherTimer).Stop();
                Logger.Instance.Log("Animation stopped.");
            }
        }

        #endregion

        #region IPresenter

        /// <summary>
        /// Data received from VideoStreamer
        /// </summary>
        /// <param name="buffer"></param>
        public void OnCameraUpdate(Byte[] buffer)
        {
            // The buffer holds raw pixels with the width, height and stride from CamVideoInfo.
            // 24bpp RGB maps to Bgr24 and every other format to Bgr32. BitmapSource.Create throws
            // if the buffer is shorter than Stride × Height.
            this.LayoutRoot.Dispatcher.Invoke(new Action(() =>
                {
                    CamVideoInfo info = Core.Instance.GetCamVideoInfo();
                    System.Windows.Media.PixelFormat format;
                    if (info.VideoPixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                        format = System.Windows.Media.PixelFormats.Bgr24;
                    else format = System.Windows.Media.PixelFormats.Bgr32;
                    // A Graphics for the desktop window supplies the screen DPI and is disposed
                    // once the bitmap exists.
                    System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                    BitmapSource source = BitmapSource.Create(
                        info.Width, info.Height, g.DpiX, g.DpiY, format,
                        null, buffer, info.Stride);
                    g.Dispose();

                    VideoBrush.ImageSource = source;

                }));
        }

        /// <summary>
        /// Results of marker detection
        /// </summary>
        /// <param name="results"></param>
        public void OnARUpdate(ArrayList results)
        {
            //Pass the tranformation matrix to the scene node objects, and let the
            //scene graph propagate to its children

            this.MainViewPort.Dispatcher.Invoke(new Action(() =>
                {
                    // Every marker in use is first marked undetected. A sighting in this batch
                    // sets it back to true, and the last loop releases in-use markers that were
                    // not seen.
                    foreach (ActionMarker am in actions.Values)
                    {
                        ActionMarker marker = am;
                        if (marker.IsUsing) marker.IsDetected = false;
                    }

                    ARMarker data;
                    SceneNode node = null;
                    MatrixTransform3D tx;
                    Matrix3D matrix;

                    for (int i = 0; i < results.Count; ++i)
                    {
                        data = (ARMarker)results[i];
                        tx = new MatrixTransform3D();
                        matrix = MatrixUtil.GetWPFMatrix(data.TransMatrix);
                        // ID -1 moves the root, but only when it is the only result. Otherwise
                        // node stays null and this result is skipped.
                        if (data.ID == -1)
                        {
                            if (results.Count == 1) node = rootSceneNode;
                        }
                        else
                        {
                            if (actions.ContainsKey(data.ID))
                            {
                                ActionMarker am = actions[data.ID];

                                // Only action nodes with ActionCode 1 respond to markers.
                                if ((am.SNode as ActSceneNode).ActionCode != 1) continue;
                                if (am.Ignore) continue; //Not released yet after lock timeout.
                                node = am.SNode;



                                // A newly seen idle marker starts its countdown. A marker in use
                                // sends its locked node's pose, which is read before this batch's
                                // matrix is applied below.
                                if (!am.IsUsing && !am.IsDetected)
                                {
                                    am.startCountDown();
                                }
                                else if (am.IsUsing)
                                {
                                    SyncrhonizeNodeMatrix(am.LockedNode);
                                }
                                am.IsDetected = true;

                            }
                        }

                        if (node != null)
                        {
                            // World = node's local TransformMatrix × marker matrix. The same world
                            // matrix is then passed down to the node's children.
                            matrix = Matrix3D.Multiply(node.TransformMatrix, matrix);
                            tx.Matrix = matrix;
                            node.Model3D.Transform = tx;
                            UpdateChildMatrix(node,matrix);
                            // Reset so the next result does not reuse this node.
                            node = null;
                        }
                    }

                    //Check and see if any of the targets in AcitonMarker group got lost
                    foreach (ActionMarker am in actions.Values)
                    {
                        ActionMarker marker = am;
                        // A marker not seen in this batch is no longer ignored, and it is released
                        // if it was holding a node.
                        if (!marker.IsDetected)
                        {
                            marker.Ignore = false;
                            if (marker.IsUsing) ActionMarkerReleased(marker);
                        }
                    }
                }));
        }

        /// <summary>
        /// The projection comes from the 16 given values. With an identity view matrix the camera
        /// stays at the origin, and only model transforms place the models.
        /// </summary>
        public void AlignCamera(double[] matrix)
        {
            MainCamera.ProjectionMatrix = MatrixUtil.GetWPFMatrix(matrix);
            MainCamera.ViewMatrix = Matrix3D.Identity;
        }

        /// <summary>
        /// Picks the root child nearest a ray along the pose's local z axis. For each node, d is
        /// the distance from the pose position to the model. The point (0,0,d) transformed by m is
        /// compared with the model, so the result measures how far the model lies off that axis.
        /// </summary>
        public SceneNode GetCollision(double[] matrix)
        {
            SceneNode result = null;
            try
            {
                Matrix3D m = MatrixUtil.GetWPFMatrix(matrix);
                Point3D postion = new Point3D(m.OffsetX, m.OffsetY, m.OffsetZ);
                // Starting value that any real distance is expected to beat.
                double leastDistance = 10000000;

                foreach (SceneNode node in rootSceneNode.Children)
                {
                    Matrix3D modelMatrix = node.Model3D.Transform.Value;
                    Point3D currentModelPosition = new Point3D(modelMatrix.OffsetX, modelMatrix.OffsetY, modelMatrix.OffsetZ);
                    double distance = (Point3D.Subtract(currentModelPosition, postion)).Length;
                    Point3D extendFromvirtualCam = new Point3D(0, 0, distance);

                    extendFromvirtualCam = Point3D.Multiply(extendFromvirtualCam, m);
                    double distance2 = (Point3D.Subtract(extendFromvirtualCam, currentModelPosition)).Length;
                    if (distance2 < leastDistance)
                    {
                        leastDistance = distance2;
                        result = node;
                    }
                }
                // The limit is 10 plus the X scale of the chosen node and of each ancestor.
                // Example: node scale 2 and root scale 1 give 13. If the root has no children, n
                // is null, the exception is swallowed and null is returned.
                double p = 10;
                SceneNode n = result;
                do
                {
                    p += n.Scale.X;
                    n = n.ParentNode;
                } while (n != null);

                if (leastDistance > p) result = null;
            }
            catch (Exception)
            { }
            return result;
        }
        #region Miscs

        /// <summary>
        /// Writes the control directly without the dispatcher, so this must be called on the UI
        /// thread.
        /// </summary>
        public void DisplayMsg(string message)
        {
            ScreenMessageTextBlock.Text = message;
        }
        #endregion

        #endregion

    }
}
