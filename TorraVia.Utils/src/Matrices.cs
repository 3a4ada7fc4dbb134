namespace TorraVia.Utils
{
    public class Matrices
    {
        public static float Determinant2D(float a11, float a12, float a21, float a22)
        {
            return a11 * a22 - a12 * a21; 
        }

        public static float Determinant3D(float a11, float a12, float a13,
            float a21, float a22, float a23, float a31, float a32, float a33)
        {
            return a11 * ( a22 * a33 - a23 * a32) 
                - a21 * ( a12 * a33 - a13 * a32) 
                + a31 * ( a12 * a23 - a22 * a13);
        }

        /// <summary>
        /// 
        /// a11, a12, ..., a33 are parameters of a matrix that must be inverted
        /// 
        ///    ( a11, a12, a13 )
        /// A =( a21, a22, a23 )
        ///    ( a31, a32, a33 )
        /// 
        /// It is done in such a way:
        /// det(A) = a11 * det(a22 a23 / a32 a33) - a21 * det(a12 a13 / a32 a33) + a31 * det(a12 a13 / a22 a23)
        /// b11 = det(a22 a23 / a32 a33) / det(A)
        /// b12 = det(a13 a12 / a33 a32) / det(A)
        /// b13 = det(a12 a13 / a22 a23) / det(A)
        /// 
        /// b21 = det(a23 a21 / a33 a31) / det(A)
        /// b22 = det(a11 a33 / a13 a31) / det(A)
        /// b23 = det(a13 a21 / a11 a23) / det(A)
        /// 
        /// b31 = det(a21 a31 / a22 32) / det(A)
        /// b32 = det(a12 a31 / a11 a32) / det(A)
        /// b33 = det(a11 a22 / a21 a12) / det(A)
        /// 
        /// </summary>
        /// <param name="a11"></param>
        /// <param name="a12"></param>
        /// <param name="a13"></param>
        /// <param name="a21"></param>
        /// <param name="a22"></param>
        /// <param name="a23"></param>
        /// <param name="a31"></param>
        /// <param name="a32"></param>
        /// <param name="a33"></param>
        /// <param name="b11"></param>
        /// <param name="b12"></param>
        /// <param name="b13"></param>
        /// <param name="b21"></param>
        /// <param name="b22"></param>
        /// <param name="b23"></param>
        /// <param name="b31"></param>
        /// <param name="b32"></param>
        /// <param name="b33"></param>
        /// <returns></returns>
        public static bool InverseMatrix3D(float a11, float a12, float a13,
            float a21, float a22, float a23, float a31, float a32, float a33,
            out float b11, out float b12, out float b13, out float b21, out float b22, out float b23,
            out float b31, out float b32, out float b33
         )
        {
            // Outputs are zero when the matrix is singular.
            b11 = b12 = b13 = b21 = b22 = b23 = b31 = b32 = b33 = 0f;

            float det = Determinant3D(a11, a12, a13, a21, a22, a23, a31, a32, a33);

            // Exact zero check only; nearly singular matrices still invert and can give very large
            // entries.
            if ( det == 0 )
            {
                return false;
            }

            // Adjugate divided by the determinant; rows of b are cofactors of the transposed
            // matrix.
            b11 = (a22 * a33 - a23 * a32) / det;
            b12 = (a13 * a32 - a12 * a33) / det;
            b13 = (a12 * a23 - a13 * a22) / det;

            b21 = (a23 * a31 - a21 * a33) / det;
            b22 = (a11 * a33 - a13 * a31) / det;
            b23 = (a13 * a21 - a11 * a23) / det;

            b31 = (a21 * a32 - a22 * a31) / det;
            b32 = (a12 * a31 - a11 * a32) / det;
            b33 = (a11 * a22 - a12 * a21) / det;

            return true;
        }
    }
}
