/*
 * Multiplies a 3×3 float matrix by a point treated as a column vector. The model's RotateX,
 * RotateY and RotateZ pass their rotation matrices through it.
 */
using System.Numerics;

namespace SurfaceAnalyzer
{
    static class Calc
    {
        /// <summary>
        /// 任意の座標を任意の行列で回転
        /// </summary>
        /// <param name="matrix">行列</param>
        /// <param name="position">座標</param>
        /// <returns></returns>
        internal static Vector3 Rotate(float[,] matrix, Vector3 position)
        {
            // Row r of the matrix forms component r, so matrix[0,1] is the factor applied to Y
            // inside the new X.
            var x = position.X * matrix[0, 0] + position.Y * matrix[0, 1] + position.Z * matrix[0, 2];
            var y = position.X * matrix[1, 0] + position.Y * matrix[1, 1] + position.Z * matrix[1, 2];
            var z = position.X * matrix[2, 0] + position.Y * matrix[2, 1] + position.Z * matrix[2, 2];
            return new Vector3(x, y, z);
        }
    }
}
