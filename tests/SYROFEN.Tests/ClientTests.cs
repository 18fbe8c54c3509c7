/*
 * Three tests drive the client code. The first gives Core, a process-wide singleton, a scene, the
 * fake camera and a recording presenter, then checks that camera frames arrive and that AR results
 * arrive only once the board marker is in view. The second checks that Logger.Instance writes only
 * the lines logged while it is activated. The third checks that two ClientData joined by a
 * loopback socket hand over back-to-back packets one by one. ArManWrap's markers in view are
 * static, so the Core test clears them both before and after it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ARTKPManagedWrapper;
using SYROFEN.Client;
using SYROFEN.Common;
using SYROFEN.Components;
using SYROFEN.Visual;
using Xunit;

namespace SYROFEN.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Records what Core pushes to the presenter. The two events let the test wait on frames
        /// and AR results from other threads. OnARUpdate keeps only the first result, which the
        /// tracker reports as the board.
        /// </summary>
        private class RecordingPresenter : IPresenter
        {
            public double[] Projection;
            public readonly ManualResetEvent CameraFrame = new ManualResetEvent(false);
            public readonly ManualResetEvent ARResults = new ManualResetEvent(false);
            public ARMarker Board;

            public void OnCameraUpdate(byte[] buffer) { CameraFrame.Set(); }
            public void OnARUpdate(ArrayList results) { Board = (ARMarker)results[0]; ARResults.Set(); }
            public void AlignCamera(double[] matrix) { Projection = matrix; }
            public SceneNode GetCollision(double[] matrix) { return null; }
            public void DisplayMsg(string message) { }
        }

        [Fact]
        public void CorePresentsTheFakeCameraAndTheTrackedBoard()
        {
            // The fake camera reads this bitmap, so frames can flow once presentation starts.
            ComponentsTests.WriteFakeImage(8, 2);
            // Markers left in view by another test would produce AR results before the board is
            // placed.
            ArManWrap.ClearMarkersInView();
            Core core = Core.Instance;
            SceneDef scene = new SceneDef();
            scene.BoardPath = "data/marker_board.dat";
            scene.ActionsPath = "data/marker_actions.dat";
            core.SceneData = scene;
            Assert.False(core.SelectCamera("No such camera"));
            Assert.True(core.SelectCamera("Fake_Image"));
            RecordingPresenter presenter = new RecordingPresenter();
            core.Presenter = presenter;

            // AlignCamera runs before StartPresentation returns, because Projection is checked
            // right after it with no wait.
            core.StartPresentation();
            try
            {
                Assert.Equal(16, presenter.Projection.Length);
                Assert.True(presenter.CameraFrame.WaitOne(2000));
                // With no marker in view, no AR update may arrive within 200 ms.
                Assert.False(presenter.ARResults.WaitOne(200));

                // The twelve floats are a row-major 3x4 pose, and the board reports ID -1.
                ArManWrap.PutMarkerInView("data/patt.board", new float[] { 1, 0, 0, 5, 0, 1, 0, 6, 0, 0, 1, 7 });
                Assert.True(presenter.ARResults.WaitOne(2000));
                Assert.Equal(-1, presenter.Board.ID);
            }
            finally
            {
                // Core is shared across tests, so the presenter's handlers are removed even when
                // an assertion fails; otherwise later tests would keep feeding it.
                core.UnSubscribeARUpdateHandler(presenter.OnARUpdate);
                core.UnSubscribeCameraUpdateHandler(presenter.OnCameraUpdate);
                ArManWrap.ClearMarkersInView();
            }
        }

        [Fact]
        public void LoggerWritesOnlyOnceActivated()
        {
            string dir = "LogTest";
            Logger.Instance.DirectoryName = dir;
            // This line is written while the logger is off, so only two lines are expected.
            Logger.Instance.Log("before");
            Logger.Instance.IsActivated = true;
            Logger.Instance.Log("first");
            Logger.Instance.Log("second");
            Logger.Instance.IsActivated = false;

            // The file name is built with backslashes, which name one file under Mono.
            string prefix = string.Format("{0}\\{1}\\log_{1}_", Directory.GetCurrentDirectory(), dir);
            // Single throws unless exactly one file matches. The file is deleted after reading so
            // that a later run again finds one.
            string file = Directory.GetFiles(Path.GetDirectoryName(prefix)).Single(f => f.StartsWith(prefix));
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" : first", lines[0]);
            Assert.EndsWith(" : second", lines[1]);
        }

        [Fact]
        public void LinkDeliversBackToBackPacketsWholeAndInOrder()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ClientData sender = new ClientData();
            sender.TCPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sender.TCPSocket.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            ClientData receiver = new ClientData();
            receiver.TCPSocket = listener.AcceptSocket();
            listener.Stop();

            // The packets are 122, 300, 1 and 7 bytes long, and byte i of a packet of length n
            // holds (byte)(n + i). For example, the 300-byte packet starts at 44. Differing sizes
            // and contents make any merged, split or reordered packet show up.
            byte[][] packets = new[] { 122, 300, 1, 7 }.Select(n => Enumerable.Range(0, n).Select(i => (byte)(n + i)).ToArray()).ToArray();
            foreach (byte[] packet in packets)
                sender.SendData(packet, packet.Length);
            // The sleep lets all four packets sit in the receiver's buffer back to back before
            // reading starts, so the receiver itself must split them.
            Thread.Sleep(200);

            List<byte[]> received = new List<byte[]>();
            ManualResetEvent all = new ManualResetEvent(false);
            ManualResetEvent disconnected = new ManualResetEvent(false);
            // Handlers are attached before ReceiveData so that no packet is raised unseen.
            receiver.DataReceived += (client, data) => { received.Add(data); if (received.Count == packets.Length) all.Set(); };
            receiver.ClientDisconnected += client => disconnected.Set();
            receiver.ReceiveData();
            Assert.True(all.WaitOne(2000));
            Assert.Equal(packets, received);

            // Closing the sender's socket must raise ClientDisconnected on the receiver.
            sender.TCPSocket.Close();
            Assert.True(disconnected.WaitOne(2000));
        }
    }
}
