// Stand-in for ARTKPManagedWrapper, the managed wrapper of the native ARToolKitPlus marker tracker.
// It reads the camera calibration and multi-marker config files and computes the projection, but
// it sees no marker in any image: only a test's own call to PutMarkerInView puts one in view.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace ARTKPManagedWrapper
{
    public enum TrackingMode { PATTERN }

    public enum UndistortionMeothod { EVOLUTE }

    public enum PixelFmt { BGR, YUV422 }

    public class ArManWrap
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct ARMultiMarkerInfoT
        {
            public IntPtr marker;
            public int marker_num;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ARMultiEachMarkerInfoT
        {
            public int patt_id;
        }

        public struct ARMarkerInfo
        {
            public int id;
        }

        private class Tracker
        {
            public int PixelFormat, MarkerMode, UndistortionMode;
            public float BorderWidth;
            public bool AutoThreshold, UseDetectLite;
            public List<string> Patterns = new List<string>();
            public float[] Projection = new float[16];
            public IntPtr Config;
            public List<KeyValuePair<string, float[]>> Detected = new List<KeyValuePair<string, float[]>>();
        }

        private static readonly Dictionary<IntPtr, Tracker> trackers = new Dictionary<IntPtr, Tracker>();
        private static readonly List<KeyValuePair<string, float[]>> inView = new List<KeyValuePair<string, float[]>>();
        private static int lastHandle;

        /// <summary>
        /// Puts the marker of this pattern file in view with a row-major 3x4 pose.
        /// </summary>
        public static void PutMarkerInView(string patternFile, float[] trans34)
        {
            lock (inView) inView.Add(new KeyValuePair<string, float[]>(patternFile, trans34));
        }

        public static void ClearMarkersInView()
        {
            lock (inView) inView.Clear();
        }

        private static Tracker Get(IntPtr tracker)
        {
            lock (trackers) return trackers[tracker];
        }

        public static IntPtr ARTKPConstructTrackerMulti(int sourceId, int width, int height)
        {
            lock (trackers)
            {
                IntPtr handle = new IntPtr(++lastHandle);
                trackers[handle] = new Tracker();
                return handle;
            }
        }

        public static void ARTKPSetPixelFormat(IntPtr tracker, int format) { Get(tracker).PixelFormat = format; }
        public static void ARTKPSetMarkerMode(IntPtr tracker, int mode) { Get(tracker).MarkerMode = mode; }
        public static void ARTKPSetBorderWidth(IntPtr tracker, float width) { Get(tracker).BorderWidth = width; }
        public static void ARTKPActivateAutoThreshold(IntPtr tracker, bool enable) { Get(tracker).AutoThreshold = enable; }
        public static void ARTKPSetUndistortionMode(IntPtr tracker, int mode) { Get(tracker).UndistortionMode = mode; }
        public static void ARTKPSetUseDetectLite(IntPtr tracker, bool enable) { Get(tracker).UseDetectLite = enable; }

        /// <summary>
        /// The words of a text file, leaving out lines that start with #.
        /// </summary>
        private static List<string> ReadWords(string path)
        {
            List<string> words = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (!line.TrimStart().StartsWith("#"))
                    words.AddRange(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return words;
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the calibration (a header line, then width, height, centre x and y, focal lengths
        /// x and y) and the multi-marker config. Returns 0, or -1 when either can't be read.
        /// </summary>
        public static int ARTKPInitMulti(IntPtr tracker, string calibrationFile, string configFile, float nearClip, float farClip)
        {
            Tracker t = Get(tracker);
            try
            {
                List<string> cal = ReadWords(calibrationFile);
                float width = Number(cal[1]), height = Number(cal[2]);
                float cx = Number(cal[3]), cy = Number(cal[4]), fx = Number(cal[5]), fy = Number(cal[6]);

                List<string> cfg = ReadWords(configFile);
                int count = int.Parse(cfg[0], CultureInfo.InvariantCulture);
                List<string> patterns = new List<string>();
                // Each marker: pattern file, width, centre x and y, then its 3x4 transform.
                for (int i = 0; i < count; i++)
                {
                    int at = 1 + i * 16;
                    for (int k = 1; k < 16; k++)
                        Number(cfg[at + k]);
                    patterns.Add(cfg[at]);
                }
                t.Patterns = patterns;

                // Column-major projection for a camera looking along +z with y down the image.
                float[] p = new float[16];
                p[0] = 2 * fx / width;
                p[5] = -2 * fy / height;
                p[8] = 2 * cx / width - 1;
                p[9] = 1 - 2 * cy / height;
                p[10] = (farClip + nearClip) / (farClip - nearClip);
                p[11] = 1;
                p[14] = -2 * farClip * nearClip / (farClip - nearClip);
                t.Projection = p;
            }
            catch (Exception)
            {
                return -1;
            }

            int size = Marshal.SizeOf(typeof(ARMultiEachMarkerInfoT));
            IntPtr markers = Marshal.AllocHGlobal(size * t.Patterns.Count);
            for (int i = 0; i < t.Patterns.Count; i++)
            {
                ARMultiEachMarkerInfoT each = new ARMultiEachMarkerInfoT();
                each.patt_id = i;
                Marshal.StructureToPtr(each, markers + i * size, false);
            }
            ARMultiMarkerInfoT info = new ARMultiMarkerInfoT();
            info.marker = markers;
            info.marker_num = t.Patterns.Count;
            t.Config = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ARMultiMarkerInfoT)));
            Marshal.StructureToPtr(info, t.Config, false);
            return 0;
        }

        public static IntPtr ARTKPGetMultiMarkerConfig(IntPtr tracker)
        {
            return Get(tracker).Config;
        }

        public static void ARTKPGetProjectionMatrix(IntPtr tracker, float[] matrix)
        {
            Array.Copy(Get(tracker).Projection, matrix, 16);
        }

        /// <summary>
        /// Takes the markers now in view as this tracker's detections. Gives 0 when none of them is
        /// in its config, else the number of markers in view.
        /// </summary>
        public static int ARTKPCalcMulti(IntPtr tracker, byte[] image)
        {
            Tracker t = Get(tracker);
            lock (inView) t.Detected = new List<KeyValuePair<string, float[]>>(inView);
            return t.Detected.Exists(m => t.Patterns.Contains(m.Key)) ? t.Detected.Count : 0;
        }

        /// <summary>
        /// The pose of the first detected marker of the config, as 16 column-major floats.
        /// </summary>
        public static void ARTKPGetModelViewMatrix(IntPtr tracker, float[] matrix)
        {
            Tracker t = Get(tracker);
            float[] pose = t.Detected.Find(m => t.Patterns.Contains(m.Key)).Value;
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 4; col++)
                    matrix[col * 4 + row] = pose[row * 4 + col];
            }
            matrix[3] = matrix[7] = matrix[11] = 0;
            matrix[15] = 1;
        }

        public static ARMarkerInfo ARTKPGetDetectedMarkerStruct(IntPtr tracker, int index)
        {
            Tracker t = Get(tracker);
            ARMarkerInfo info = new ARMarkerInfo();
            info.id = t.Patterns.IndexOf(t.Detected[index].Key);
            return info;
        }

        public static IntPtr ARTKPGetDetectedMarker(IntPtr tracker, int index)
        {
            return new IntPtr(index + 1);
        }

        public static void ARTKPGetTransMat(IntPtr tracker, IntPtr markerInfo, float[] center, float width, float[] conv)
        {
            Array.Copy(Get(tracker).Detected[markerInfo.ToInt32() - 1].Value, conv, 12);
        }
    }
}
