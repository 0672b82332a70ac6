/*
 * Places a Canvas sprite in 3D space by keeping separate translation, rotation and scale matrices
 * and composing them into one transform whenever any of them changes. Property setters and the Set
 * and Alter methods store the new values, rebuild the affected matrix and then the composite.
 * Update reads the static Stage camera and dimensions, so Stage.Camera must be assigned before it
 * runs. Update projects the position to 2D, and for billboards picks a MipMap view from the
 * viewing angle and turns the model to face the camera. It then writes the viewport projection and
 * can set the z-index from depth. Road models also carry world-space X/Z outlines built by
 * SetRoadAreas, which HitTest checks points against.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Soccer_World_Cup.Components
{
    public class Model : Canvas
    {
        #region Private Variables

        // Image scale
        private const double ImageScale = 4f;

        // Current image
        private MipMap _face;

        // Scale
        private double _scaleX = 1f;
        private double _scaleY = 1f;
        private double _scaleZ = 1f;

        // Transformation Matrices
        private Matrix3D _translation = new Matrix3D();
        /// <summary>
        /// In billboard Update this is replaced by the camera's Y rotation matrix, so it stops
        /// matching the three stored angles until a rotation setter or SetRotation rebuilds it.
        /// </summary>
        private Matrix3D _rotation = new Matrix3D();
        private Matrix3D _scale = new Matrix3D();
        private Matrix3D _transform = new Matrix3D();

        // Rotation
        private double _rotateX;
        /// <summary>
        /// Held normalized when set through RotateY; SetRotation stores the raw value instead.
        /// </summary>
        private double _rotateY;
        private double _rotateZ;
        #endregion

        #region Properties

        public MipMap Face
        {
            get { return _face; }
        }
        /// <summary>
        /// Stays null until SetRoadAreas runs; HitTest enumerates it, and a foreach over null
        /// throws, so SetRoadAreas must come first.
        /// </summary>
        public List<List<Point>> RoadAreas { get; set; }
        public int CheckPointID { get; set; }
        public Pointmark CheckPoint { get; set; }

        public int ID { get; set; }
        public string ModelName { get; set; }
        /// <summary>
        /// Position is held in the translation matrix offsets, and each axis setter rebuilds the
        /// composite on its own; use SetPosition to change all three with one rebuild.
        /// </summary>
        public double X
        {
            get { return _translation.OffsetX; }
            set
            {
                _translation.OffsetX = value;

                // Update transformation matrix
                UpdateTransformationMatrix();
            }
        }
        public double Y
        {
            get { return _translation.OffsetY; }
            set
            {
                _translation.OffsetY = value;

                // Update transformation matrix
                UpdateTransformationMatrix();
            }
        }
        public double Z
        {
            get { return _translation.OffsetZ; }
            set
            {
                _translation.OffsetZ = value;

                // Update transformation matrix
                UpdateTransformationMatrix();
            }
        }
        /// <summary>
        /// Unlike RotateY, the X and Z angles are stored without normalization.
        /// </summary>
        public double RotateX
        {
            get { return _rotateX; }
            set
            {
                _rotateX = value;

                // Update rotation 
                UpdateRotationMatrix();
            }
        }
        /// <summary>
        /// Normalization goes through Common.NormalizeAngle, so the value read back can differ from
        /// the value assigned.
        /// </summary>
        public double RotateY
        {
            get { return _rotateY; }
            set
            {
                // Store the new normalized value
                _rotateY = Common.NormalizeAngle( value );

                // Update rotation 
                UpdateRotationMatrix();
            }
        }
        public double RotateZ
        {
            get { return _rotateZ; }
            set
            {
                _rotateZ = value;

                // Update rotation 
                UpdateRotationMatrix();
            }
        }
        /// <summary>
        /// Each scale setter also refreshes HalfWidth, HalfHeight and LongDimension through
        /// UpdateScaleMatrix.
        /// </summary>
        public double ScaleX
        {
            get { return _scaleX; }
            set
            {
                _scaleX = value;

                // Update scaling matrix
                UpdateScaleMatrix();
            }
        }
        public double ScaleY
        {
            get { return _scaleY; }
            set
            {
                _scaleY = value;

                // Update scaling matrix
                UpdateScaleMatrix();
            }
        }
        public double ScaleZ
        {
            get { return _scaleZ; }
            set
            {
                _scaleZ = value;

                // Update scaling matrix
                UpdateScaleMatrix();
            }
        }
        /// <summary>
        /// The composite of origin correction, scale, rotation and translation that Update hands to
        /// the viewport projection.
        /// </summary>
        public Matrix3D Transformation
        {
            get { return _transform; }
        }
        public Matrix3D Translation
        {
            get { return _translation; }
        }
        public Matrix3D RotationMatrix
        {
            get { return _rotation; }
        }
        public bool IsBillboard { get; set; }
        /// <summary>
        /// Written only by Update outside edit mode, and its Z drives the automatic z-index.
        /// </summary>
        public Vector3 TransformedPosition { get; set; }
        public object ObjectTag { get; set; }
        /// <summary>
        /// Derived from Width or Height times scale and overwritten on every scale change; for
        /// example Width 200 at ScaleX 0.5 gives 50.
        /// </summary>
        public double HalfWidth { get; set; }
        public double HalfHeight { get; set; }
        /// <summary>
        /// Added to the automatic z-index so that models at the same depth can be layered.
        /// </summary>
        public int ZBufferOffset { get; set; }
        public bool CalculateAutomaticZ { get; set; }
        public bool IsCollidable { get; set; }
        public double CollisionRadius { get; set; }
        public double CollisionRadiusSmall { get; set; }
        public object Owner { get; set; }
        /// <summary>
        /// The larger of scaled width and scaled height; a 100 by 40 face at scale 2 and 1 gives
        /// 200 against 40, so 200.
        /// </summary>
        public double LongDimension { get; set; }
        public bool IsGround { get; set; }
        public bool UseMipmaps { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// face must be non-null, because its Width and Height become the canvas size. The
        /// composite matrix is first built when a position, rotation or scale is set.
        /// </summary>
        public Model( int id, string name, MipMap face, bool isBillboard, int zBufferOffset, bool autoZ )
        {
            ID = id;

            // Setup projection
            Projection = new Matrix3DProjection();

            _face = face;
            IsBillboard = isBillboard;
            ModelName = name;
            ObjectTag = null;
            ZBufferOffset = zBufferOffset;
            CalculateAutomaticZ = autoZ;
            IsCollidable = false;
            CollisionRadius = 0f;
            CollisionRadiusSmall = 0f;
            Owner = null;

            // Checkpoint info
            CheckPointID = 0;
            CheckPoint = null;

            // The size is copied before the half and long dimensions are computed, so they start
            // from the face size at scale 1.
            Width = _face.Width;
            Height = _face.Height;

            UpdateHalfDimensions();
            UpdateLongDimension();

            // Add image
            Children.Add( _face );

            IsGround = false;
            UseMipmaps = false;
            // Caches the canvas content as a bitmap, which the projection then transforms.
            CacheMode = new BitmapCache();
        }
        /// <summary>
        /// Width and Height can change in Update when a mipmap view of another size is shown; the
        /// SetScale call that follows refreshes these values through UpdateScaleMatrix.
        /// </summary>
        public void UpdateHalfDimensions()
        {
            HalfWidth = Width * 0.5f * _scaleX;
            HalfHeight = Height * 0.5f * _scaleY;
        }
        public void UpdateLongDimension()
        {
            LongDimension = Width * _scaleX;

            if (Height * _scaleY > LongDimension)
            {
                LongDimension = Height * _scaleY;
            }
        }
        /// <summary>
        /// Sets all three offsets and then rebuilds the composite once.
        /// </summary>
        public void SetPosition( double x, double y, double z )
        {
            _translation.OffsetX = x;
            _translation.OffsetY = y;
            _translation.OffsetZ = z;

            // Update transformation matrix
            UpdateTransformationMatrix();
        }
        /// <summary>
        /// Moves relative to the current position; for example, X 10 and Z 4 with AlterPosition(5,
        /// 0, -2) give X 15 and Z 2.
        /// </summary>
        public void AlterPosition( double x, double y, double z )
        {
            _translation.OffsetX += x;
            _translation.OffsetY += y;
            _translation.OffsetZ += z;

            // Update transformation matrix
            UpdateTransformationMatrix();
        }
        /// <summary>
        /// Stores the angles raw, so Y is not normalized here as it is by the RotateY setter.
        /// </summary>
        public void SetRotation( double x, double y, double z )
        {
            _rotateX = x;
            _rotateY = y;
            _rotateZ = z;

            // Update rotation 
            UpdateRotationMatrix();
        }
        /// <summary>
        /// Uniform scale; SetScale(0.5) gives X, Y and Z all 0.5 and refreshes the derived
        /// dimensions.
        /// </summary>
        public void SetScale( double scale )
        {
            SetScale( scale, scale, scale );
        }
        public void SetScale( double x, double y, double z )
        {
            // Store new scale values
            _scaleX = x;
            _scaleY = y;
            _scaleZ = z;

            // Update scaling matrix
            UpdateScaleMatrix();
        }
        /// <summary>
        /// Edit mode without browse mode returns early, which leaves TransformedPosition and the
        /// z-index unchanged from the last normal update.
        /// </summary>
        public void Update()
        {
            // If we are in 3D edit mode skip billboard logic and transform normally
            if (Stage.EditMode == true && Stage.BrowseMode == false)
            {
                // Transform the model
                ( (Matrix3DProjection) Projection ).ProjectionMatrix = Matrix3DFactory.CreateViewportProjection( _transform, Stage.Camera.View, Stage.Camera.Projection, Stage.Camera.Viewport );

                return;
            }

            // Applies the projection transformation: (View * Projection)
            TransformedPosition = MatrixUtility.TransformTo2D( new Vector3( X, Y, Z ), Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions );

            // Is billboard?
            if ( IsBillboard == true )
            {
                // Mipmap selection assumes Face holds sixteen views, because ShowVersion touches
                // children 0 to 15.
                if ( UseMipmaps == true )
                {
                    // The model's heading is mirrored to 360 minus RotateY before it is compared
                    // with the camera's Y rotation, and the signed difference chooses the view.
                    double modelRot = Common.NormalizeAngle( 360f - RotateY );
                    double cameraRot = Stage.Camera.Rotation.Y;
                    double delta = Common.CalculateDifferenceBetweenAngles( modelRot, cameraRot );

                    Image image = null;
                    double pickScale = 1f;

                    // The checks run from the outside in, so the first threshold passed wins. For
                    // example, delta -22 fails -100, -50, -40, -30 and -25 but passes -20, which
                    // gives version 10 with pick scale 2. A delta of 12 gives version 1. A delta
                    // of exactly -10 or 10 fails every test and falls through to version 0. Beyond
                    // 100 on either side, both signs share version 15.
                    if ( delta < -100f )
                    {
                        image = Face.ShowVersion( 15 );
                        pickScale = 1f;
                    }
                    else if ( delta < -50f )
                    {
                        image = Face.ShowVersion( 14 );
                        pickScale = ImageScale;
                    }
                    else if ( delta < -40f )
                    {
                        image = Face.ShowVersion( 13 );
                        pickScale = ImageScale;
                    }
                    else if ( delta < -30f )
                    {
                        image = Face.ShowVersion( 12 );
                        pickScale = ImageScale;
                    }

                    else if ( delta < -25f )
                    {
                        image = Face.ShowVersion( 11 );
                        pickScale = ImageScale;
                    }
                    else if ( delta < -20f )
                    {
                        image = Face.ShowVersion( 10 );
                        pickScale = ImageScale * 0.5f;
                    }
                    else if ( delta < -15f )
                    {
                        image = Face.ShowVersion( 9 );
                        pickScale = 1f;
                    }
                    else if ( delta < -10f )
                    {
                        image = Face.ShowVersion( 8 );
                        pickScale = 1f;
                    }

                    // Backside
                    else if ( delta > 100f )
                    {
                        image = Face.ShowVersion( 15 );
                        pickScale = 1f;
                    }
                    else if ( delta > 50f )
                    {
                        image = Face.ShowVersion( 7 );
                        pickScale = ImageScale;
                    }
                    else if ( delta > 40f )
                    {
                        image = Face.ShowVersion( 6 );
                        pickScale = ImageScale;
                    }
                    else if ( delta > 30f )
                    {
                        image = Face.ShowVersion( 5 );
                        pickScale = ImageScale;
                    }

                    else if ( delta > 25f )
                    {
                        image = Face.ShowVersion( 4 );
                        pickScale = ImageScale;
                    }
                    else if ( delta > 20f )
                    {
                        image = Face.ShowVersion( 3 );
                        pickScale = ImageScale * 0.5f;
                    }
                    else if ( delta > 15f )
                    {
                        image = Face.ShowVersion( 2 );
                        pickScale = 1f;
                    }
                    else if ( delta > 10f )
                    {
                        image = Face.ShowVersion( 1 );
                        pickScale = 1f;
                    }

                    // Forward
                    else
                    {
                        image = Face.ShowVersion( 0 );
                        pickScale = 1f;
                    }

                    if ( image != null )
                    {
                        // Adopts the chosen view's own size so that origin correction and the half
                        // dimensions follow it.
                        if ( Width != image.Width || Height != image.Height )
                        {
                            Width = image.Width;
                            Height = image.Height;
                        }

                        // The final scale is half the pick scale: 1 gives 0.5, 4 gives 2 and 2
                        // gives 1.
                        SetScale( pickScale * 0.5f );
                    }
                }

                // Rotate to face camera
                _rotation = Stage.Camera.RotationYMatrix;

                // Update the transformation matrix
                UpdateTransformationMatrix();

                // Transform model to face camera
                ( (Matrix3DProjection) Projection ).ProjectionMatrix = Matrix3DFactory.CreateViewportProjection( _transform, Stage.Camera.View, Stage.Camera.Projection, Stage.Camera.Viewport );
            }
            else
            {
                // Transform the model
                ( (Matrix3DProjection) Projection ).ProjectionMatrix = Matrix3DFactory.CreateViewportProjection( _transform, Stage.Camera.View, Stage.Camera.Projection, Stage.Camera.Viewport );
            }

            // Auto Z layer if neccessary
            if ( CalculateAutomaticZ == true )
            {
                // The cast truncates, so a transformed Z of 150.7 gives 20000 - 150 + offset =
                // 19850 + offset. A smaller Z yields a larger index, which draws above models with
                // a larger Z.
                int z = 20000 - (int) TransformedPosition.Z + ZBufferOffset;
                SetZIndex( this, z );
            }
        }
        public override string ToString()
        {
            return ModelName;
        }
        /// <summary>
        /// Rebuilds the list on each call from the model name. Any other name leaves it empty, and
        /// HitTest then reports grass. The points are converted to world space using the current
        /// position, Y angle and half sizes, so call this after those are final; later moves do not
        /// update the outlines.
        /// </summary>
        public void SetRoadAreas()
        {
            RoadAreas = new List<List<Point>>();

            switch ( ModelName )
            {
                // These names share one four-corner rectangle in face-local coordinates.
                case "road1":
                case "road3":
                case "road7":
                case "road9":
                case "road11":
                    RoadAreas.Add( new List<Point>() );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 752f, -1f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1248f, -1f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1248f, 2004f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 752f, 2004f ) );
                    break;

                // These names share one eight-point outline, listed in order around its edge.
                case "road2":
                case "road8":
                case "road10":
                case "road12":
                    RoadAreas.Add( new List<Point>() );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 752f, -1f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1248f, -1f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1460f, 520f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 2000f, 752f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 2000f, 1248f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1460f, 1248f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 968f, 1040f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 752f, 520f ) );
                    break;

                // A wider rectangle than the first group, with the same four-corner layout.
                case "road4":
                    RoadAreas.Add( new List<Point>() );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 396f, -1f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1600f, -1f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1600f, 2004f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 396f, 2004f ) );
                    break;

                // Six points in order; 099f is simply 99.
                case "road5":
                    RoadAreas.Add( new List<Point>() );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 396f, 099f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 2000f, 099f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 2000f, 1604f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1600f, 1600f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 1600f, 2000f ) );
                    RoadAreas[0].Add( CreateRoadAreaPoint( 396f, 2000f ) );
                    break;
            }
        }
        /// <summary>
        /// Shifts the local point so that the face center becomes the origin, with local y mapped
        /// to the Z axis. It then rotates about Y by the stored angle and adds the model's X and Z.
        /// For example, at angle 0 with both half sizes 1000 and the model at X 5000 and Z 3000,
        /// the point (752, -1) becomes (-248, -1001) and then world (4752, 1999).
        /// </summary>
        private Point CreateRoadAreaPoint( double x, double y )
        {
            Matrix3D rotationMatrix = MatrixUtility.CreateRotationY( MatrixUtility.DegToRad( _rotateY ) );
            Vector3 newPoint = MatrixUtility.ApplyMatrixToVector( new Vector3( x - HalfWidth, 0f, y - HalfHeight ), rotationMatrix );

            return new Point( X + newPoint.X, Z + newPoint.Z );
        }
        /// <summary>
        /// Uses only x and z, ignoring y. The first polygon that contains the point returns Road
        /// with this model; otherwise the result stays Grass with a null model.
        /// </summary>
        public HitTestResult HitTest( double x, double y, double z )
        {
            HitTestResult hitResult = new HitTestResult( HitTestResultType.Grass, null );

            foreach ( List<Point> polygon in RoadAreas )
            {
                bool isHittingPolygon = Common.IsPointInsidePolygon( polygon, x, z );

                if ( isHittingPolygon == true )
                {
                    hitResult = new HitTestResult( HitTestResultType.Road, this );
                    break;
                }
            }

            return hitResult;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The matrices are combined in the order X, then Y, then Z; swapping them changes the
        /// result, because matrix products do not commute.
        /// </summary>
        private void UpdateRotationMatrix()
        {
            Matrix3D rotXMatrix = MatrixUtility.CreateRotationX( MatrixUtility.DegToRad( _rotateX ) );
            Matrix3D rotYMatrix = MatrixUtility.CreateRotationY( MatrixUtility.DegToRad( _rotateY ) );
            Matrix3D rotZMatrix = MatrixUtility.CreateRotationZ( MatrixUtility.DegToRad( _rotateZ ) );

            // Apply rotations
            _rotation = MatrixUtility.ApplyMatrixToMatrix( rotXMatrix, rotYMatrix );
            _rotation = MatrixUtility.ApplyMatrixToMatrix( _rotation, rotZMatrix );

            // Update transformation matrix
            UpdateTransformationMatrix();
        }
        /// <summary>
        /// The derived dimensions are refreshed before the composite is rebuilt, so they already
        /// match the new scale.
        /// </summary>
        private void UpdateScaleMatrix()
        {
            _scale = MatrixUtility.CreateScale( _scaleX, _scaleY, _scaleZ );

            // Update long and half dimensions
            UpdateLongDimension();
            UpdateHalfDimensions();

            // Update transformation matrix
            UpdateTransformationMatrix();
        }
        /// <summary>
        /// First shifts by half the unscaled size, for example (-100, -50, 0) for a 200 by 100
        /// face, so that the canvas center sits at the origin. Scale, rotation and translation are
        /// then applied in that order, and changing the order moves the pivot.
        /// </summary>
        private void UpdateTransformationMatrix()
        {
            // Origin correction
            _transform = MatrixUtility.CreateTranslation( -Width * 0.5f, -Height * 0.5f, 0f );

            // Apply all transformations
            _transform = MatrixUtility.ApplyMatrixToMatrix( _transform, _scale );
            _transform = MatrixUtility.ApplyMatrixToMatrix( _transform, _rotation );
            _transform = MatrixUtility.ApplyMatrixToMatrix( _transform, _translation );
        }
        #endregion
    }
}
