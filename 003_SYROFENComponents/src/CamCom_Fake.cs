/*
 * Stands in for a camera by loading one bitmap from the data folder under the working directory
 * into a byte buffer in Init. Once StartCapture starts the timer, the same buffer is handed to
 * every camera-update subscriber on each tick. StopCapture stops the timer and drops the buffer,
 * so Init has to run again before a later capture delivers pixels instead of null.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace SYROFEN.Components
{
    public class CamCom_Fake : CamCom
    {
        private Coordinator.CameraUpdateHandler _cameraUpdateHandler;
        public override event Coordinator.CameraUpdateHandler CameraUpdateEvent
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _cameraUpdateHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _cameraUpdateHandler -= value; }
        }

        byte[] vidBuffer;
        System.Timers.Timer fakeTimer;

        public CamCom_Fake()
            : base()
        {
            // An interval of 33.33 ms gives about 30 ticks per second, each raised on a
            // thread-pool thread.
            fakeTimer = new System.Timers.Timer(33.33);
            fakeTimer.Elapsed += new System.Timers.ElapsedEventHandler(fakeTimer_Elapsed);
        }
        
        void fakeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Read once, so an unsubscribe on another thread can't leave a null to invoke.
            Coordinator.CameraUpdateHandler handler = _cameraUpdateHandler;
            if (handler != null)
                handler(vidBuffer);
        }

        public override string[] GetCamNames()
        {
            return new string[] { "Fake_Image" };
        }

        public override void Init(int screenWidth, int screenHeight, int frameRate)
        {
            Bitmap bmp = new Bitmap(Directory.GetCurrentDirectory() + "\\data\\fakeImg.bmp");
            camVideoInfo.Height = bmp.Height;
            camVideoInfo.VideoPixelFormat = bmp.PixelFormat;
            camVideoInfo.Width = bmp.Width;
            camVideoInfo.Bits = 24;
            // The stride assumes 3 bytes per pixel, so a 640-pixel width gives 1920 bytes per row.
            camVideoInfo.Stride = bmp.Width * camVideoInfo.Bits / 8;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            // With that stride, 480 rows give a buffer of 921,600 bytes.
            vidBuffer = new byte[camVideoInfo.Stride * camVideoInfo.Height];
            Marshal.Copy(data.Scan0, vidBuffer, 0, vidBuffer.Length);
            bmp.UnlockBits(data);
            bmp.Dispose();
        }

        public override void SetSelectedIndex(int _sel)
        {
            selectedIndex = _sel;
        }

        public override void StartCapture()
        {
            fakeTimer.Start();
        }

        public override void StopCapture()
        {
            fakeTimer.Stop();
            vidBuffer = null;
        }
    }
}
