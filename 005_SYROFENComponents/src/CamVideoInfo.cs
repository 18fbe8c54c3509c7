/*
 * Mutable record of camera video frame settings: width, height, bits, stride and a pixel format.
 * It only stores what callers assign and never checks that these values agree with each other.
 */
using System.Drawing.Imaging;

namespace SYROFEN.Components
{
	public class CamVideoInfo
	{
		#region Public Properties∆
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public int Bits
		{
			get
			{
				return bits;
			}
			set
			{
				bits = value;
			}
		}

		public int Stride
		{
			get
			{
				return stride;
			}
			set
			{
				stride = value;
			}
		}

		public PixelFormat VideoPixelFormat
		{
			get
			{
				return videoPF;
			}
			set
			{
				videoPF = value;
			}
		}
		#endregion

		#region Constructors∆
		public CamVideoInfo()
		{

		}
		#endregion

		#region Private Fields∆
		private int width;
		private int height;
		private int bits;
		private int stride;
		/// <summary>
		/// Until VideoPixelFormat is set this holds the PixelFormat enum's zero value, just as the
		/// int fields start at 0.
		/// </summary>
		private PixelFormat videoPF;
		#endregion
	}
}
