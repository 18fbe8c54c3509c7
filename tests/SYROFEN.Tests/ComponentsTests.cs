/*
 * These tests exercise the camera and tracker components. The fake camera must serve the bitmap
 * written by WriteFakeImage until it is stopped. The capture camera must flip each frame's rows.
 * ARCom_ARTKP must report the board and then the configured action markers to a coordinator, and
 * its Init must fail when the config file is missing. Test parallelization is disabled for the
 * whole assembly, because the tests share the static ArManWrap markers, the Core singleton and the
 * bitmap file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ARTKPManagedWrapper;
using SYROFEN.Components;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYROFEN.Tests
{
    public class ComponentsTests
    {
        /// <summary>
        /// Writes a blank bitmap at the very path CamCom_Fake reads; under Mono the backslashes
        /// make it one file name.
        /// </summary>
        internal static void WriteFakeImage(int width, int height)
        {
            // A 24-bit bitmap with a width of 8 gives a row stride of 8 × 3 = 24 bytes, as the
            // fake camera test expects.
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                bmp.Save(Directory.GetCurrentDirectory() + "\\data\\fakeImg.bmp", ImageFormat.Bmp);
        }

        [Fact]
        public void FakeCameraDeliversTheBitmapUntilStopped()
        {
            WriteFakeImage(8, 2);
            CamCom_Fake cam = new CamCom_Fake();
            // The size passed to Init does not override the bitmap's size: the camera reports 8x2.
            cam.Init(640, 480, 30);
            CamVideoInfo info = cam.GetCamVideoInfo();
            Assert.Equal(new[] { 8, 2, 24, 24 }, new[] { info.Width, info.Height, info.Bits, info.Stride });

            int frames = 0;
            int length = 0;
            ManualResetEvent got = new ManualResetEvent(false);
            cam.CameraUpdateEvent += buffer => { if (buffer != null) length = buffer.Length; frames++; got.Set(); };
            cam.StartCapture();
            Assert.True(got.WaitOne(2000));
            // The expected 48 bytes is the 24-byte stride times 2 rows.
            Assert.Equal(48, length);

            cam.StopCapture();
            // The first sleep lets any frame already in flight finish before the counter is reset.
            // The second then proves that no new frame arrives.
            Thread.Sleep(100);
            frames = 0;
            Thread.Sleep(200);
            Assert.Equal(0, frames);
        }

        [Fact]
        public void CaptureCameraReversesTheRowsOfEachFrame()
        {
            CamCom_NyAR cam = new CamCom_NyAR();
            // This test needs at least one capture device to be present.
            Assert.NotEmpty(cam.GetCamNames());
            cam.SetSelectedIndex(0);
            cam.Init(2, 3, 30);
            CamVideoInfo info = cam.GetCamVideoInfo();
            // A width of 2 at 32 bits gives a stride of 2 × 4 = 8 bytes, so one 2x3 frame is 24
            // bytes.
            Assert.Equal(new[] { 2, 3, 32, 8 }, new[] { info.Width, info.Height, info.Bits, info.Stride });

            byte[] received = null;
            ManualResetEvent got = new ManualResetEvent(false);
            // The handler copies the buffer, because the camera may reuse it after the event.
            cam.CameraUpdateEvent += buffer => { received = (byte[])buffer.Clone(); got.Set(); };

            byte[] frame = new byte[24];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (byte)(i / 8 + 1);
            IntPtr ptr = Marshal.AllocHGlobal(frame.Length);
            Marshal.Copy(frame, 0, ptr, frame.Length);
            // OnBuffer is called directly, as the capture callback would call it. The rows come
            // out reversed as 3, 2, 1 while the bytes within each row stay in place.
            cam.OnBuffer(null, 0, ptr, frame.Length);
            Marshal.FreeHGlobal(ptr);
            Assert.Equal(new byte[] { 3, 3, 3, 3, 3, 3, 3, 3, 2, 2, 2, 2, 2, 2, 2, 2, 1, 1, 1, 1, 1, 1, 1, 1 }, received);

            got.Reset();
            cam.StartCapture();
            Assert.True(got.WaitOne(2000));
            cam.StopCapture();
            // The frame delivered by real capture is expected to be 24 zero bytes.
            Assert.Equal(new byte[24], received);
        }

        /// <summary>
        /// Keeps the camera handlers in a delegate so the test can push frames by calling it, as a
        /// camera would. AR subscriptions are ignored, and the matrix passed to AlignCamera is
        /// recorded.
        /// </summary>
        internal class RecordingCoordinator : Coordinator
        {
            public double[] Projection;
            public CameraUpdateHandler CameraHandlers;

            public override void SubscribeCameraUpdateHandler(CameraUpdateHandler handler) { CameraHandlers += handler; }
            public override void UnSubscribeCameraUpdateHandler(CameraUpdateHandler handler) { CameraHandlers -= handler; }
            public override void SubscribeARUpdateHandler(ARUpdateHandler handler) { }
            public override void UnSubscribeARUpdateHandler(ARUpdateHandler handler) { }
            public override void AlignCamera(double[] matrix) { Projection = matrix; }
        }

        /// <summary>
        /// Only the pixel format is set. The frames fed below are 640 × 480 × 3 bytes to match 24
        /// bits per pixel.
        /// </summary>
        private static CamVideoInfo Video24()
        {
            CamVideoInfo info = new CamVideoInfo();
            info.VideoPixelFormat = PixelFormat.Format24bppRgb;
            return info;
        }

        [Fact]
        public void TrackerReportsTheBoardThenTheConfiguredActionMarkers()
        {
            // The config gives a count of 2 and then, for each marker, a pattern path, a line of
            // three numbers and three rows of a 3x4 matrix. IDs follow file order from 0, so
            // patt.locker gets ID 1.
            File.WriteAllText("two_actions.dat", "2\ndata/patt.other\n40 0 0\n1 0 0 0\n0 1 0 0\n0 0 1 0\n" +
                "data/patt.locker\n40 0 0\n1 0 0 0\n0 1 0 0\n0 0 1 0\n");
            ARCom_ARTKP ar = new ARCom_ARTKP();
            RecordingCoordinator co = new RecordingCoordinator();
            // Init aligns the camera at once. Projection entry 0 is expected to be 2 × 500 / 640 =
            // 1.5625, and entry 11 is expected to be 1.
            ar.Init(640, 480, "data/marker_board.dat", "two_actions.dat", co, Video24());
            Assert.Equal(16, co.Projection.Length);
            Assert.Equal(2 * 500.0 / 640, co.Projection[0], 5);
            Assert.Equal(1.0, co.Projection[11]);

            ArrayList reported = null;
            ar.ARUpdateEvent += markers => reported = new ArrayList(markers);
            ArManWrap.ClearMarkersInView();
            // A pattern missing from the config is dropped, which leaves two reported markers.
            ArManWrap.PutMarkerInView("data/patt.unknown", new float[12]);
            ArManWrap.PutMarkerInView("data/patt.board", new float[] { 1, 0, 0, 5, 0, 1, 0, 6, 0, 0, 1, 7 });
            ArManWrap.PutMarkerInView("data/patt.locker", new float[] { 0, -1, 0, 10, 1, 0, 0, 20, 0, 0, 1, 30 });
            // Calling the handlers runs tracking synchronously, so reported is set by the time the
            // call returns.
            co.CameraHandlers(new byte[640 * 480 * 3]);

            Assert.Equal(2, reported.Count);
            ARMarker board = (ARMarker)reported[0];
            ARMarker locker = (ARMarker)reported[1];
            Assert.Equal(-1, board.ID);
            // The row-major 3x4 pose becomes a column-major 4x4 matrix. The translation 5, 6, 7
            // moves to indices 12 to 14, and index 15 is 1. For the locker, row (0, -1, 0, 10)
            // becomes the first entries of each column.
            Assert.Equal(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 5, 6, 7, 1 }, board.TransMatrix);
            Assert.Equal(1, locker.ID);
            Assert.Equal(new double[] { 0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 10, 20, 30, 1 }, locker.TransMatrix);

            reported = null;
            ArManWrap.ClearMarkersInView();
            ArManWrap.PutMarkerInView("data/patt.locker", new float[12]);
            // With an action marker in view but no board, CalcResults stays empty and no event is
            // raised.
            co.CameraHandlers(new byte[640 * 480 * 3]);
            Assert.Empty(ar.CalcResults);
            Assert.Null(reported);
            ArManWrap.ClearMarkersInView();
        }

        [Fact]
        public void TrackerInitFailsOnAMissingConfig()
        {
            // Any exception type is accepted, since only the failure itself is checked.
            Assert.ThrowsAny<Exception>(() => new ARCom_ARTKP().Init(640, 480, "data/marker_board.dat", "data/missing.dat", new RecordingCoordinator(), Video24()));
        }
    }
}
