/*
 * Wraps a capture-device list so a caller can list cameras, pick one by index, prepare it at a
 * requested size and frame rate, and receive each frame as a byte array through CameraUpdateEvent.
 * SetSelectedIndex must come before Init, and Init before StartCapture, because the device and the
 * frame buffer are set only there. Each incoming frame is copied with its row order reversed into
 * one shared buffer, which is then passed to subscribers.
 */
namespace SYROFEN.Components
{
    using NyARToolkitCSUtils.Capture;
    using System;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class CamCom_NyAR : CamCom, CaptureListener
    {
        private NyARToolkitCSUtils.Capture.CaptureDeviceList deviceList;
        private CaptureDevice currentDevice;
        private byte[] vidBuffer;
        private Coordinator.CameraUpdateHandler CameraUpdateEventHandler;

        public CamCom_NyAR()
        {
            this.deviceList = new NyARToolkitCSUtils.Capture.CaptureDeviceList();
            // -1 marks that no camera is chosen yet; currentDevice stays null until
            // SetSelectedIndex runs.
            this.selectedIndex = -1;
        }

        public void OnBuffer(CaptureDevice sender, double sampleTime, nint buffer, int bufferLen)
        {
            // Row size is the stride from the reported bit depth; a 640-wide 32-bit frame gives
            // 2560 bytes per row.
            int num = this.camVideoInfo.Stride;
            // Copies go from the top of the source into the bottom of vidBuffer, which reverses
            // the row order; with 480 rows of 2560 bytes, the first row lands at offset 2560 * 479
            // = 1226240.
            int num2 = num * (this.camVideoInfo.Height - 1);
            int num3 = 0;
            for (int i = this.camVideoInfo.Height - 1; i >= 0; i--)
            {
                Marshal.Copy((IntPtr) (buffer + num3), this.vidBuffer, num2, num);
                num2 -= num;
                num3 += num;
            }
            // Read once, so an unsubscribe on another thread can't leave a null to invoke.
            Coordinator.CameraUpdateHandler handler = this.CameraUpdateEventHandler;
            if (handler != null)
            {
                // Subscribers get the same array on every frame, so the next callback overwrites
                // its contents.
                handler(this.vidBuffer);
            }
        }

        public override event Coordinator.CameraUpdateHandler CameraUpdateEvent
        {
            // Synchronized accessors lock on the instance, so concurrent add and remove calls
            // don't lose a subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.CameraUpdateEventHandler = (Coordinator.CameraUpdateHandler) Delegate.Combine(this.CameraUpdateEventHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.CameraUpdateEventHandler = (Coordinator.CameraUpdateHandler) Delegate.Remove(this.CameraUpdateEventHandler, value);
            }
        }

        public override string[] GetCamNames()
        {
            string[] strArray = new string[this.deviceList.count];
            for (int i = 0; i < this.deviceList.count; i++)
            {
                // Positions match deviceList indices, so a name's index can be passed to
                // SetSelectedIndex.
                strArray[i] = this.deviceList[i].name;
            }
            return strArray;
        }

        public override void Init(int screenWidth, int screenHeight, int frameRate)
        {
            this.currentDevice.SetCaptureListener(this);
            this.currentDevice.PrepareCapture(screenWidth, screenHeight, (float) frameRate);
            this.camVideoInfo = new CamVideoInfo();
            this.camVideoInfo.Bits = this.currentDevice.video_bit_count;
            this.camVideoInfo.Width = this.currentDevice.video_width;
            this.camVideoInfo.Height = this.currentDevice.video_height;
            // Bytes per row from the reported bit depth, e.g. 640 * 32 / 8 = 2560, as the copy loop
            // reads them; a 24-bit device gives 24-bit RGB frames.
            this.camVideoInfo.Stride = (this.camVideoInfo.Width * this.camVideoInfo.Bits) / 8;
            this.camVideoInfo.VideoPixelFormat = (this.camVideoInfo.Bits == 24) ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb;
            // Sized from the dimensions the device reports, which may differ from the requested
            // ones; OnBuffer copies Height rows of Stride bytes into it.
            this.vidBuffer = new byte[this.camVideoInfo.Height * this.camVideoInfo.Stride];
        }

        public override void SetSelectedIndex(int selection)
        {
            this.selectedIndex = selection;
            this.currentDevice = this.deviceList[selection];
        }

        public override void StartCapture()
        {
            this.currentDevice.StartCapture();
        }

        public override void StopCapture()
        {
            // Clearing subscribers first means frames that arrive while the device stops are not
            // delivered, and callers must subscribe again before the next capture.
            this.CameraUpdateEventHandler = null;
            this.currentDevice.StopCapture();
        }
    }
}
