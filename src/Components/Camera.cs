using System.Windows.Media.Media3D;

namespace Soccer_World_Cup.Components
{
    /// <summary>
    /// The viewer: placed by turning about X, then Y, then moving to Translation; its view matrix is the
    /// inverse of that placement, so a point ahead of it gets a positive depth.
    /// </summary>
    public class Camera
    {
        #region Properties

        public Vector3 Translation { get; set; }
        public Vector3 Rotation { get; set; }
        public Matrix3D View { get; private set; }
        public Matrix3D Projection { get; private set; }
        public Matrix3D Viewport { get; private set; }
        public Matrix3D RotationYMatrix { get; private set; }
        #endregion

        #region Methods

        public Camera(Vector3 position, Vector3 rotation)
        {
            Translation = position;
            Rotation = rotation;
            Projection = MatrixUtility.CreateProjection(45, Stage.Dimensions.Width / Stage.Dimensions.Height, 1, 100000);

            // Clip space to screen pixels
            Matrix3D viewport = new Matrix3D();
            viewport.M11 = Stage.Dimensions.Width * 0.5;
            viewport.M22 = -Stage.Dimensions.Height * 0.5;
            viewport.OffsetX = Stage.Dimensions.Width * 0.5;
            viewport.OffsetY = Stage.Dimensions.Height * 0.5;
            Viewport = viewport;

            SetPosition();
        }

        /// <summary>
        /// Rebuilds the matrices after Translation or Rotation has changed.
        /// </summary>
        public void SetPosition()
        {
            RotationYMatrix = MatrixUtility.CreateRotationY(MathHelper.ToRadians(Rotation.Y));
            View = MatrixUtility.CreateTranslation(-Translation.X, -Translation.Y, -Translation.Z)
                * MatrixUtility.CreateRotationY(MathHelper.ToRadians(-Rotation.Y))
                * MatrixUtility.CreateRotationX(MathHelper.ToRadians(-Rotation.X));
        }

        public void ChangePosition(Vector3 position, Vector3 rotation)
        {
            Translation = Translation + position;
            Rotation = Rotation + rotation;
            SetPosition();
        }
        #endregion
    }
}
