using System;
using System.Drawing.Imaging;
using System.Collections;
using System.Runtime.InteropServices;
using ARTKPManagedWrapper;
using SYROFEN.Util;

namespace SYROFEN.Components
{
    /// <summary>
    /// Represents the A.R. computational process of ARTKP.
    /// </summary>
    public class ARCom_ARTKP : ARCom
    {
        /// <summary>
        /// Camera calibration parameters. 
        /// Please recalibrate the camera and change this file for better precision.
        /// </summary>
        private const string CAMERA_CALIBRATION_PATH = "data/no_distortion.cal";

        /// <summary>
        /// Tracker for board / camera.
        /// </summary>
        private IntPtr boardTracker;

        /// <summary>
        /// Tracker for actions / camera.
        /// </summary>
        private IntPtr actionTracker;


        /// <summary>
        /// This is used to detect which IDs to be detected.
        /// </summary>
        private ArrayList actionMarkerIDs;

        void InitTracker(ref IntPtr ptr, string configPath, int vidWidth, int vidHeight, int pixelFmt)
        {
            ptr = ArManWrap.ARTKPConstructTrackerMulti(
                                /* SourceID */		-1, 
                                /* Capture Width */	vidWidth, 
                                /* Capture Height */	vidHeight);
            if (ptr == IntPtr.Zero)
                throw new Exception("ARTKPConstructTrackerMulti failed.");

            /* ->tracker initialization */
            ArManWrap.ARTKPSetPixelFormat(ptr, pixelFmt);
            // Uses 1.0 and 2000.0 as the near and far clip distances, which shape the projection
            // matrix read in Init.
            if (ArManWrap.ARTKPInitMulti(ptr, CAMERA_CALIBRATION_PATH, configPath, 1.0f, 2000.0f) != 0)
                throw new Exception("Tracker initialization failed.");    

            ArManWrap.ARTKPSetMarkerMode(ptr, (int)TrackingMode.PATTERN);
            ArManWrap.ARTKPSetBorderWidth(ptr, 0.125f);
            ArManWrap.ARTKPActivateAutoThreshold(ptr, true);
            ArManWrap.ARTKPSetUndistortionMode(ptr, (int)UndistortionMeothod.EVOLUTE);
            ArManWrap.ARTKPSetUseDetectLite(ptr, false);
        }

        /// <summary>
        /// Backing delegate for ARUpdateEvent; the synchronized accessors lock the instance while
        /// changing it.
        /// </summary>
        private Coordinator.ARUpdateHandler ARUpdateAction;

        /// <summary>
        /// Occurs when A.R. compution complete.
        /// </summary>
        public override event Coordinator.ARUpdateHandler ARUpdateEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { ARUpdateAction += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { ARUpdateAction -= value; }
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="vidWidth">Video width.</param>
        /// <param name="vidHeight">Video height.</param>
        /// <param name="boardCfg">Board config file path.</param>
        /// <param name="actionCfg">Action config file path.</param>
        /// <param name="co">Coordinator instance.</param>
        /// <param name="cam">Camera video infomation.</param>
        public override void Init(int vidWidth, int vidHeight, string boardCfg, string actionCfg, Coordinator co, CamVideoInfo cam)
        {
            CalcResults = new ArrayList();
            actionMarkerIDs = new ArrayList();

            /* -> Initialize trackers */
            int argPixelFmt;

            // Only 24bpp RGB maps to BGR; every other camera format is treated as YUV422.
            if (cam.VideoPixelFormat == PixelFormat.Format24bppRgb)
                argPixelFmt = (int)PixelFmt.BGR;
            else
                argPixelFmt = (int)PixelFmt.YUV422;

            // Both trackers take the same size and pixel format because they are given the same
            // frame buffer.
            InitTracker(ref boardTracker,  boardCfg,  vidWidth, vidHeight, argPixelFmt);
            InitTracker(ref actionTracker, actionCfg, vidWidth, vidHeight, argPixelFmt);

            /* Get the marker IDs from actionTracker */
            IntPtr ptr = ArManWrap.ARTKPGetMultiMarkerConfig(actionTracker);
            ArManWrap.ARMultiMarkerInfoT markerInfo = (ArManWrap.ARMultiMarkerInfoT)Marshal.PtrToStructure(ptr, typeof(ArManWrap.ARMultiMarkerInfoT));
            IntPtr ptrNum = markerInfo.marker;

            for (int i = 0; i < markerInfo.marker_num; i++)
            {
                ArManWrap.ARMultiEachMarkerInfoT markerEachInfo = (ArManWrap.ARMultiEachMarkerInfoT)Marshal.PtrToStructure(ptrNum, typeof(ArManWrap.ARMultiEachMarkerInfoT));
                // Only these pattern IDs are reported later; any other marker the action tracker
                // finds is skipped.
                actionMarkerIDs.Add(markerEachInfo.patt_id);
                // Advances by the managed size of one entry, assuming the native array uses the
                // same layout.
                ptrNum = ptrNum + Marshal.SizeOf(markerEachInfo);
            }

            /* Subscribe camera update handler for camera transformation update. */
            float[] trans = new float[16];
            // Read from the board tracker only; both trackers share the calibration file, so one
            // projection serves both.
            ArManWrap.ARTKPGetProjectionMatrix(boardTracker, trans); // Get camera matrix
            double[] transD = new double[16];
            // Widens each float to double for the coordinator; the 16 values keep their order.
            for (int i = 0; i < 16; i++)
                transD[i] = trans[i];
            co.AlignCamera(transD); // Update projection matrix from camera constructing.
            co.SubscribeCameraUpdateHandler(new Coordinator.CameraUpdateHandler(OnCameraUpdate));
        }

        /// <summary>
        /// Camera update handler.
        /// </summary>
        /// <param name="buffer">The image buffer which ARTKP use.</param>
        public override void OnCameraUpdate(byte[] buffer)
        {
            // Cleared first so that an early return leaves an empty result list instead of last
            // frame's markers.
            CalcResults.Clear();
            /* ->Detect marker #1 and get transformation matrix */
            if (ArManWrap.ARTKPCalcMulti(boardTracker, buffer) <= 0)
                return;

            float[] trans = new float[16];
            double[] transD = new double[16];
            ArManWrap.ARTKPGetModelViewMatrix(boardTracker, trans);
            for (int i = 0; i < 16; i++) transD[i] = trans[i];

            ARMarker arMarker = new ARMarker();
            // -1 marks the board entry, which is always first in CalcResults; action entries carry
            // their pattern IDs.
            arMarker.ID = -1;
            arMarker.TransMatrix = transD;

            CalcResults.Add(arMarker);

            // The action tracker runs only once the board is found; with no board, action markers
            // are never reported.
            int detectedMarkerNum = ArManWrap.ARTKPCalcMulti(actionTracker, buffer);

            for (int m = 0; m < detectedMarkerNum; m++)
            {
                ArManWrap.ARMarkerInfo markerInfo = ArManWrap.ARTKPGetDetectedMarkerStruct(actionTracker, m);

                if (!actionMarkerIDs.Contains(markerInfo.id))
                    continue;

                IntPtr markerPtr = ArManWrap.ARTKPGetDetectedMarker(actionTracker, m);

                float[] centerTmp = new float[2];
                float widthTmp = 40f;

                /* Get the transformation */
                float[] trans34 = new float[12];
                // centerTmp stays at the origin and widthTmp is 40, so the 3x4 matrix is relative
                // to a 40-unit marker centred at zero.
                ArManWrap.ARTKPGetTransMat(actionTracker, markerPtr, centerTmp, widthTmp, trans34);

                ARMarker arMarkerAction = new ARMarker();
                arMarkerAction.ID = markerInfo.id;
                // The 3x4 result (12 floats) is expanded into the same 16-element double form used
                // for the board entry.
                arMarkerAction.TransMatrix = MatrixUtil.GetDMatrixFromOGLM(trans34);
                CalcResults.Add(arMarkerAction);
            }

            // Raised with no null check, so OnCameraUpdate throws if no listener has subscribed.
            // Listeners receive the shared list, which is cleared at the start of the next frame.
            ARUpdateAction(CalcResults);
        }

        public override void Destroy(Coordinator co)
        {
            CalcResults.Clear();
            // After Destroy, a further OnCameraUpdate call would fail on the null list, so
            // unsubscribing must succeed.
            CalcResults = null;
            actionMarkerIDs.Clear();
            actionMarkerIDs = null;
            // Removing a new delegate works because delegates to the same method and target
            // compare equal.
            co.UnSubscribeCameraUpdateHandler(new Coordinator.CameraUpdateHandler(OnCameraUpdate));
        }
    }
}
