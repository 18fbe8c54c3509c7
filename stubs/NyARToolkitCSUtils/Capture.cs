// Stand-in for NyARToolkitCSUtils.Capture, the DirectShow camera capture: its list holds one
// stand-in camera, which hands blank 32-bit frames to its listener at the asked frame rate.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace NyARToolkitCSUtils.Capture
{
    public interface CaptureListener
    {
        void OnBuffer(CaptureDevice sender, double sampleTime, IntPtr buffer, int bufferLen);
    }

    public class CaptureDeviceList
    {
        /// <summary>
        /// This list always holds this one device, whatever cameras are attached, unlike the
        /// library, which lists the system's video input devices.
        /// </summary>
        private readonly CaptureDevice[] devices = { new CaptureDevice("Stand-in Camera") };

        public int count
        {
            get { return devices.Length; }
        }

        public CaptureDevice this[int index]
        {
            get { return devices[index]; }
        }
    }

    public class CaptureDevice
    {
        private CaptureListener listener;
        private Timer timer;
        private IntPtr frame;
        private int frameLength;
        private int period;
        private DateTime started;

        public CaptureDevice(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }
        public int video_width { get; private set; }
        public int video_height { get; private set; }
        public int video_bit_count { get; private set; }

        public void SetCaptureListener(CaptureListener listener)
        {
            this.listener = listener;
        }

        public void PrepareCapture(int width, int height, float frameRate)
        {
            video_width = width;
            video_height = height;
            video_bit_count = 32;
            period = (int)(1000 / frameRate);
        }

        public void StartCapture()
        {
            frameLength = video_width * video_height * 4;
            frame = Marshal.AllocHGlobal(frameLength);
            Marshal.Copy(new byte[frameLength], 0, frame, frameLength);
            started = DateTime.Now;
            timer = new Timer(delegate
            {
                listener.OnBuffer(this, (DateTime.Now - started).TotalSeconds, frame, frameLength);
            }, null, 0, period);
        }

        public void StopCapture()
        {
            ManualResetEvent stopped = new ManualResetEvent(false);
            timer.Dispose(stopped);
            stopped.WaitOne();
            Marshal.FreeHGlobal(frame);
        }
    }
}
