using System.Windows.Media.Media3D;

namespace Soccer_World_Cup.Components
{
    public static class Matrix3DFactory
    {
        /// <summary>
        /// world x view x projection x viewport, the matrix a Matrix3DProjection draws a model with.
        /// </summary>
        public static Matrix3D CreateViewportProjection(Matrix3D world, Matrix3D view, Matrix3D projection, Matrix3D viewport)
        {
            return world * view * projection * viewport;
        }
    }
}
