// Stand-in for the Silverlight 5 runtime: brushes, transforms, bitmaps, effects, Matrix3D and storyboards.
// Nothing is drawn; a storyboard ends when the host's clock has moved past its duration.
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        /// <summary>
        /// The family name is dropped in this stub, while Silverlight's FontFamily keeps it and
        /// returns it from Source.
        /// </summary>
        public FontFamily(string familyName) { }
    }

    public abstract class ImageSource : DependencyObject { }
    public enum Stretch { None, Fill, Uniform }

    public class Projection : DependencyObject { }

    public class Matrix3DProjection : Projection
    {
        public Media3D.Matrix3D ProjectionMatrix { get; set; }
    }

    public class Transform : DependencyObject { }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }

    public class CacheMode : DependencyObject { }
    public class BitmapCache : CacheMode { }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class PointCollection : List<Point> { }
}

namespace System.Windows.Media.Effects
{
    public class Effect : DependencyObject { }

    public class DropShadowEffect : Effect
    {
        public Color Color { get; set; }
        public double ShadowDepth { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            // Here the size is read from the file at once, and a missing or unrecognised file
            // gives 0 by 0; Silverlight's BitmapImage by default reports 0 until the image has
            // been downloaded and opened.
            Size size = ImageFile.ReadSize(LocalPath);
            PixelWidth = (int)size.Width;
            PixelHeight = (int)size.Height;
        }

        public Uri UriSource { get; }

        // a relative URI points into the application's folder
        internal string LocalPath
        {
            get { return UriSource.IsAbsoluteUri ? UriSource.LocalPath : Path.Combine(Dispatcher.ApplicationFolder, UriSource.OriginalString); }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        // nothing is rendered: the size of the element's image, with blank pixels
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)ImageSize(element).Width, (int)ImageSize(element).Height) { }

        public int[] Pixels { get; }

        /// <summary>
        /// Does nothing in this stub; in Silverlight it redraws the bitmap from the current Pixels.
        /// </summary>
        public void Invalidate() { }

        /// <summary>
        /// Only an Image element's bitmap size counts and the transform is ignored, so any other
        /// element gives a 0 by 0 bitmap; Silverlight renders any element into the new bitmap with
        /// the transform applied.
        /// </summary>
        static Size ImageSize(UIElement element)
        {
            BitmapSource source = (element as Controls.Image)?.Source as BitmapSource;
            return source == null ? new Size() : new Size(source.PixelWidth, source.PixelHeight);
        }
    }

    // reads the pixel size from a PNG or JPEG file's header
    static class ImageFile
    {
        internal static Size ReadSize(string path)
        {
            if (!File.Exists(path)) return new Size();
            byte[] b = File.ReadAllBytes(path);
            if (b.Length > 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                return new Size((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            }
            for (int i = 2; i + 9 < b.Length; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
            {
                // SOF0 .. SOF2 frame header: height, then width
                if (b[i] == 0xFF && b[i + 1] >= 0xC0 && b[i + 1] <= 0xC2)
                {
                    return new Size((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                }
            }
            return new Size();
        }
    }
}

namespace System.Windows.Media.Media3D
{
    /// <summary>A 4x4 matrix whose default value is the identity, as in Silverlight.</summary>
    public struct Matrix3D
    {
        // the diagonal is kept less one, so that default(Matrix3D) is the identity
        double _m11, _m22, _m33, _m44;

        public double M11 { get { return _m11 + 1; } set { _m11 = value - 1; } }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get { return _m22 + 1; } set { _m22 = value - 1; } }
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get { return _m33 + 1; } set { _m33 = value - 1; } }
        public double M34 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }
        public double M44 { get { return _m44 + 1; } set { _m44 = value - 1; } }

        double[] Rows()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44 };
        }

        public static Matrix3D operator *(Matrix3D a, Matrix3D b)
        {
            double[] x = a.Rows(), y = b.Rows(), r = new double[16];
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    for (int k = 0; k < 4; k++)
                        r[row * 4 + col] += x[row * 4 + k] * y[k * 4 + col];
            return new Matrix3D
            {
                M11 = r[0], M12 = r[1], M13 = r[2], M14 = r[3],
                M21 = r[4], M22 = r[5], M23 = r[6], M24 = r[7],
                M31 = r[8], M32 = r[9], M33 = r[10], M34 = r[11],
                OffsetX = r[12], OffsetY = r[13], OffsetZ = r[14], M44 = r[15]
            };
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public event EventHandler Completed;

        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }

        internal TimeSpan End
        {
            get { return (BeginTime ?? TimeSpan.Zero) + (Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1)); }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        internal object Target;
    }

    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTargetName(Timeline element, string name) { element.Attached["Storyboard.TargetName"] = name; }
        public static string GetTargetName(Timeline element) { return element.Attached.TryGetValue("Storyboard.TargetName", out object v) ? (string)v : null; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.Attached["Storyboard.TargetProperty"] = path; }
        public static PropertyPath GetTargetProperty(Timeline element) { return element.Attached.TryGetValue("Storyboard.TargetProperty", out object v) ? (PropertyPath)v : null; }

        // its own duration, else the longest child's begin time and duration
        internal TimeSpan Length
        {
            get
            {
                if (Duration.HasTimeSpan) return Duration.TimeSpan;
                TimeSpan length = TimeSpan.Zero;
                foreach (Timeline child in Children) if (child.End > length) length = child.End;
                return length;
            }
        }

        /// <summary>
        /// Unlike Silverlight, no value changes while the storyboard runs: the dispatcher only
        /// records the frame it ends on, and nothing happens until the host's Advance passes that
        /// frame.
        /// </summary>
        public void Begin() { Dispatcher.Current.Schedule(this); }

        internal void Finish()
        {
            foreach (Timeline child in Children)
            {
                DoubleAnimation animation = child as DoubleAnimation;
                PropertyPath path = GetTargetProperty(child);
                // Only DoubleAnimations with a To value and a resolved target take effect, by
                // setting the plain property once through reflection; From is ignored, whereas
                // Silverlight animates the dependency property on each frame.
                if (animation != null && animation.Target != null && animation.To.HasValue && path != null)
                {
                    animation.Target.GetType().GetProperty(path.Path).SetValue(animation.Target, animation.To.Value);
                }
            }
            RaiseCompleted();
        }
    }
}
