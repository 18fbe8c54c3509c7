/*
 * Abstract contract for a source that sends raw camera frames as byte arrays and marker lists to
 * subscribed callbacks, and takes a double array through AlignCamera.
 */
using System.Collections;

namespace SYROFEN.Components
{
	public abstract class Coordinator
	{
		#region Public Members

		public delegate void CameraUpdateHandler(byte[] buffer);
        /// <summary>
        /// The ArrayList is untyped, so the type of each marker element is left to implementations.
        /// </summary>
        public delegate void ARUpdateHandler(ArrayList markers);

        public abstract void SubscribeCameraUpdateHandler(CameraUpdateHandler handler);
        public abstract void SubscribeARUpdateHandler(ARUpdateHandler handler);

        public abstract void UnSubscribeCameraUpdateHandler(CameraUpdateHandler handler);
        public abstract void UnSubscribeARUpdateHandler(ARUpdateHandler handler);
        public abstract void AlignCamera(double[] matrix);

		#endregion

	}
}
