using System;
using System.Collections;

namespace SYROFEN.Visual
{
    /// <summary>
    /// What Core hands the camera image, the marker results and the camera projection to.
    /// </summary>
    public interface IPresenter
    {
        void OnCameraUpdate(Byte[] buffer);
        void OnARUpdate(ArrayList results);
        void AlignCamera(double[] matrix);
        SceneNode GetCollision(double[] matrix);
        void DisplayMsg(string message);
    }
}
