using System.Windows.Media.Media3D;

namespace SYROFEN.Util
{
    /// <summary>
    /// Converts between the tracker's matrices and WPF's Matrix3D.
    /// </summary>
    public static class MatrixUtil
    {
        /// <summary>
        /// Expands a row-major 3x4 pose (12 floats) into a column-major (OpenGL) 4x4 matrix whose
        /// last row is 0 0 0 1.
        /// </summary>
        public static double[] GetDMatrixFromOGLM(float[] matrix34)
        {
            double[] result = new double[16];
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 4; col++)
                    result[col * 4 + row] = matrix34[row * 4 + col];
            }
            result[15] = 1.0;
            return result;
        }

        /// <summary>
        /// Element i becomes the i-th of M11, M12, ..., OffsetX, OffsetY, OffsetZ, M44, so the
        /// OpenGL translation (elements 12 to 14) lands on the offsets.
        /// </summary>
        public static Matrix3D GetWPFMatrix(double[] m)
        {
            return new Matrix3D(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                                m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }

        /// <summary>
        /// The inverse of GetWPFMatrix.
        /// </summary>
        public static double[] GetMatrixFromWPF(Matrix3D m)
        {
            return new double[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                                  m.M31, m.M32, m.M33, m.M34, m.OffsetX, m.OffsetY, m.OffsetZ, m.M44 };
        }
    }
}
