/*
 * Plain holder pairing a marker ID with a transformation matrix kept as a flat double array.
 */
namespace SYROFEN.Components
{
	public class ARMarker
	{
		#region Public Properties∆
		public int ID
		{
			get
			{
				return id;
			}

			set
			{
				id = value;
			}
		}

		public double[] TransMatrix
		{
			get
			{
				return transMatrix;
			}

			set
			{
				transMatrix = value;
			}
		}
		#endregion

		#region Constructors∆
		public ARMarker()
		{

		}

		#endregion

		#region Private Properties∆
		private int id;
		/// <summary>
		/// Null until assigned; the setter keeps the caller's array reference, not a copy.
		/// </summary>
		private double[] transMatrix;
		#endregion
	}

}
