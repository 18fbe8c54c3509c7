/*
 * Lets a tracked marker grab a scene node. After startCountDown, a one-second timer checks which
 * node collides with the marker node's current transform. Once the same node, not held by anyone
 * else, has stayed under the marker long enough, it is moved under SNode with its transform made
 * relative to the marker. A lock message is then sent through Client.Core. release sends the
 * matching release message, clears LockedNode and stops the timer. SNode must be set before
 * startCountDown, because every tick reads its transform.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Threading;
using SYROFEN.Visual;
using System.Windows.Media.Media3D;
using System.IO;
using SYROFEN.Util;

namespace SYROFEN.Common
{
    public class ActionMarker
    {
        private bool isDetected;
        public bool IsDetected
        {
            get { return isDetected; }
            set { isDetected = value; }
        }
        private bool isUsing;
        public bool IsUsing
        {
            get { return isUsing; }
            set { isUsing = value; }
        }
        private int arCode;
        public int ARCode
        {
            get { return arCode; }
            set { arCode = value; }
        }
        private SceneNode sNode;
        public SceneNode SNode
        {
            get { return sNode; }
            set { sNode = value; }
        }
        /// <summary>
        /// Counts one-second ticks for the current LockedNode and is reset to 0 whenever a
        /// different node is found.
        /// </summary>
        private int count;
        public int Counter
        {
            get { return count; }
            set { count = value; }
        }
        /// <summary>
        /// Holds the node being counted down; after the lock, it is the node attached under SNode
        /// until release clears it.
        /// </summary>
        private SceneNode lockedNode;
        public SceneNode LockedNode
        {
            get { return lockedNode; }
            set { lockedNode = value; }
        }
        private bool ignore;
        public bool Ignore
        {
            get { return ignore; }
            set { ignore = value; }
        }
        
        private DispatcherTimer countdownTimer;

        /// <summary>
        /// The timer is created stopped. DispatcherTimer raises Tick on the dispatcher of the
        /// thread that builds the marker, so the tick's scene changes run on that thread.
        /// </summary>
        public ActionMarker()
        {
            Counter = 0;
            IsDetected = false;
            IsUsing = false;
            ARCode = -1;
            SNode = null;
            lockedNode = null;
            countdownTimer = new DispatcherTimer();
            countdownTimer.Interval = TimeSpan.FromSeconds(1);
            countdownTimer.Tick += new EventHandler(countdownTimer_Tick);
            Ignore = false;
        }
        
        /// <summary>
        /// Each call first bumps Counter, then looks for a collision using SNode's world matrix.
        /// </summary>
        protected void countdownTimer_Tick(object sender, EventArgs e)
        {
            Counter++;
            // Lock an object
            SceneNode locked = Client.Core.Instance.GetCollision(MatrixUtil.GetMatrixFromWPF(SNode.Model3D.Transform.Value));
            // With no node under the marker the count is dropped, so the next node it finds,
            // even the same one, is counted from zero.
            if (locked == null) { LockedNode = null; return; }
            if (locked.Locker.Length > 0) { LockedNode = null; return; } // Somebody else is holding it
            // With node A newly found, tick 1 makes Counter 1 and this branch resets it to 0.
            // Ticks 2, 3 and 4 make it 1, 2 and 3, so the lock happens on the fourth straight tick
            // with A.
            if (locked != lockedNode)
            {
                Counter = 0;
                LockedNode = locked;
                if (lockedNode != null)
                    Client.Core.Instance.DisplayMsg("Locking " + lockedNode.Name);
                else
                    Client.Core.Instance.DisplayMsg("");
            }
           
            if (Counter >= 3 && locked != null)
            {
                Client.Core.Instance.DisplayMsg("Locked " + lockedNode.Name);
                // Stopping here keeps later ticks from reparenting or sending the lock message
                // again.
                countdownTimer.Stop();

                IsUsing = true;
                // Lock
                // Update parent
                lockedNode.ParentNode.Children.Remove(lockedNode);
                // The old parent is read and detached before ParentNode is overwritten on the next
                // line, so the node ends up in exactly one Children list.
                SNode.Children.Add(lockedNode);
                lockedNode.ParentNode = SNode;

                // Update the relative coord
                Matrix3D slaveMat = LockedNode.Model3D.Transform.Value;
                Matrix3D masterMatInv = SNode.Model3D.Transform.Value;
                masterMatInv.Invert();
                // Multiplying by the inverse of the marker's matrix expresses the node's transform
                // in the marker's frame. Zeroing the offsets then keeps only its relative rotation
                // and scale, placing it at the marker's origin.
                slaveMat = Matrix3D.Multiply(slaveMat, masterMatInv);
                slaveMat.OffsetX = 0;
                slaveMat.OffsetY = 0;
                slaveMat.OffsetZ = 0;
                lockedNode.TransformMatrix = slaveMat;
               
                /* Sending lock message */
                // Id
                MemoryStream sendbuffer = new MemoryStream();
                // The layout is a 4-byte id, then for each string a 4-byte byte count followed by
                // its UTF-8 bytes. All integers use BitConverter's machine byte order.
                sendbuffer.Write(BitConverter.GetBytes(5), 0, 4);
                // Node name
                byte[] nodeName = System.Text.Encoding.UTF8.GetBytes(lockedNode.Name);
                sendbuffer.Write(BitConverter.GetBytes(nodeName.Length), 0, 4);
                sendbuffer.Write(nodeName, 0, nodeName.Length);
                // User name
                byte[] userName = System.Text.Encoding.UTF8.GetBytes(Client.Core.Instance.MyData.Name);
                sendbuffer.Write(BitConverter.GetBytes(userName.Length), 0, 4);
                sendbuffer.Write(userName, 0, userName.Length);
                // Send
                Client.Core.Instance.MyData.SendData(sendbuffer.GetBuffer(), (int)sendbuffer.Length);
                Logger.Instance.Log(lockedNode.Name + " locked by " + SNode.Name);
            }
        }
        public void startCountDown()
        {
            countdownTimer.Start();
        }

        void countdown_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }
        /// <summary>
        /// Clears the node's Locker before announcing it, so this client also sees the node as free
        /// again.
        /// </summary>
        public void release()
        {
            /* Sending release message */
            LockedNode.Locker = "";
            // Id
            MemoryStream sendbuffer = new MemoryStream();
            // Id 6 carries only the node name, with no user name.
            sendbuffer.Write(BitConverter.GetBytes(6), 0, 4);
            // Node name
            byte[] nodeName = System.Text.Encoding.UTF8.GetBytes(lockedNode.Name);
            sendbuffer.Write(BitConverter.GetBytes(nodeName.Length), 0, 4);
            sendbuffer.Write(nodeName, 0, nodeName.Length);
            // Send
            Client.Core.Instance.MyData.SendData(sendbuffer.GetBuffer(), (int)sendbuffer.Length);

            LockedNode = null;
            Client.Core.Instance.DisplayMsg("");

            countdownTimer.Stop();
        }
    }
}
