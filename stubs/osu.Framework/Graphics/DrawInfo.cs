// A stand-in for osu!framework: the transform of a drawable as its draw node sees it.
using osuTK;

namespace osu.Framework.Graphics
{
    public struct DrawInfo
    {
        public Matrix3 Matrix;
        public Matrix3 MatrixInverse;

        public DrawInfo(Matrix3 matrix, Matrix3 matrixInverse)
        {
            Matrix = matrix;
            MatrixInverse = matrixInverse;
        }
    }
}
