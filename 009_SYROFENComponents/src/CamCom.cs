using System;
using System.Drawing.Imaging;
using SYROFEN.Components;

namespace SYROFEN.Components
{
    /// <summary>
    /// Every member is a placeholder that derived components override; the base by itself lists one
    /// camera and captures nothing.
    /// </summary>
    public class CamCom
    {
        //Current selected camera from the list of identified cameras
        protected int selectedIndex;
        //Associated video info of the cam
        protected CamVideoInfo camVideoInfo;
        //Raised when the camera delivers an update
        public virtual event Coordinator.CameraUpdateHandler CameraUpdateEvent;

        /// <summary>
        /// Constructors
        /// </summary>
        public CamCom()
        {
            camVideoInfo = new CamVideoInfo();
        }
        /// <summary>
        /// Overridden in derived component to return camera names
        /// </summary>
        /// <returns>Empty camera list</returns>
        public virtual String[] GetCamNames()
        {
            // Returns one entry, not an empty array, so the list is never empty.
            return new String[] { "Empty" };
        }
        /// <summary>
        /// Overridden in derived component to initialize
        /// camera component
        /// </summary>
        /// <param name="screenWidth">Width of the display widget</param>
        /// <param name="screenHeight">Height of the display widget</param>
        /// <param name="frameRate">Fram rate desired from Camera</param>
        public virtual void Init(int screenWidth, int screenHeight, int frameRate)
        {
            // Resets the format to an empty state so that GetCamVideoInfo reports nothing usable
            // until a derived component has set up capture; the size and frame rate are ignored
            // here.
            camVideoInfo.Bits = 0;
            camVideoInfo.Height = 0;
            camVideoInfo.Stride = 0;
            camVideoInfo.Width = 0;
            camVideoInfo.VideoPixelFormat = PixelFormat.Undefined;
        }
        /// <summary>
        /// returns the Camera resolutions and Pixel Format.
        /// </summary>
        /// <returns>
        /// Camera Resolution and Pixel Format
        /// </returns>
        public CamVideoInfo GetCamVideoInfo()
        {
            // Returns the same object this component holds, so a caller sees later changes made by
            // Init.
            return camVideoInfo;
        }
        /// <summary>
        /// Overridden in the derived component to set 
        /// the selected index.
        /// </summary>
        /// <param name="selection">
        /// Selected index
        /// </param>
        public virtual void SetSelectedIndex(int selection)
        {
            // The index is stored without a range check against GetCamNames.
            selectedIndex = selection;
        }
        public virtual void StartCapture()
        {
        }
        public virtual void StopCapture()
        {
        }
    }
}
