// Stand-in for the Silverlight 5 runtime: the element tree, the application class and the basic value
// types under their Silverlight names. It draws nothing; properties keep what is set.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class RoutedEventArgs : EventArgs { }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; }
        public bool HasTimeSpan { get; }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; }
    }

    public class DependencyObject
    {
        // attached property values (Canvas.Left, Storyboard.TargetName ...)
        internal Dictionary<string, object> Attached = new Dictionary<string, object>();
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key) { return ContainsKey(key); }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
        public Projection Projection { get; set; }
        public CacheMode CacheMode { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public Effect Effect { get; set; }
        public Geometry Clip { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        // what the host does for a mouse click on the element
        internal void RaiseMouseClick()
        {
            MouseEnter?.Invoke(this, new MouseEventArgs());
            MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
            MouseLeave?.Invoke(this, new MouseEventArgs());
        }

        internal void RaiseKey(Key key, bool down)
        {
            KeyEventArgs e = new KeyEventArgs { Key = key };
            (down ? KeyDown : KeyUp)?.Invoke(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public object FindName(string name)
        {
            object found = null;
            if (NameScope != null) NameScope.TryGetValue(name, out found);
            return found;
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;

        internal void RaiseStartup(IDictionary<string, string> initParams)
        {
            Startup?.Invoke(this, new StartupEventArgs { InitParams = initParams });
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }
    }
}

namespace System.Windows.Documents
{
    // present only because the game's files import the namespace
    public class Run { }
}

namespace System.Windows.Ink
{
    // present only because the game's files import the namespace
    public class Stroke { }
}

namespace System.Windows.Input
{
    public enum Key { Left, Up, Right, Down, A, D, W, X }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs { }
}

namespace System.Windows.Controls
{
    using System.Windows.Media.Imaging;

    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Auto }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }

    public class UIElementCollection : Collection<UIElement> { }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
        public Brush Background { get; set; }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length) { element.Attached["Canvas.Left"] = length; }
        public static void SetTop(UIElement element, double length) { element.Attached["Canvas.Top"] = length; }
        public static void SetZIndex(UIElement element, int value) { element.Attached["Canvas.ZIndex"] = value; }
    }

    public class Control : FrameworkElement
    {
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }

    public class RepeatButton : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        internal override void OnClick()
        {
            IsChecked = !(IsChecked == true);
            base.OnClick();
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; } = 11;
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        string _text = "";

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == (value ?? "")) return;
                _text = value ?? "";
                // raised later, as Silverlight's TextChanged is asynchronous
                Threading.Dispatcher.Current.BeginInvoke(() => TextChanged?.Invoke(this, new TextChangedEventArgs()));
            }
        }
        public bool AcceptsReturn { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public event TextChangedEventHandler TextChanged;
    }

    public class ListBox : Control
    {
        public Collection<object> Items { get; } = new Collection<object>();
        public object SelectedItem { get; set; }
    }

    public class ListBoxItem : ContentControl { }

    public class Image : FrameworkElement
    {
        ImageSource _source;

        public ImageSource Source
        {
            get { return _source; }
            set
            {
                _source = value;
                BitmapImage bitmap = value as BitmapImage;
                if (bitmap != null)
                {
                    // opened once, later, as the plug-in's download does, when the file is there
                    Threading.Dispatcher.Current.BeginInvoke(() =>
                    {
                        if (IO.File.Exists(bitmap.LocalPath)) ImageOpened?.Invoke(this, new RoutedEventArgs());
                    });
                }
            }
        }
        public Stretch Stretch { get; set; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
    }

    public class MediaElement : FrameworkElement
    {
        Uri _source;
        double _volume = 0.5;

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                Threading.Dispatcher.Current.BeginInvoke(() => MediaOpened?.Invoke(this, new RoutedEventArgs()));
            }
        }
        // between 0 and 1
        public double Volume { get { return _volume; } set { _volume = Math.Max(0, Math.Min(1, value)); } }
        public bool AutoPlay { get; set; } = true;
        public TimeSpan Position { get; set; }
        // nothing is heard; only whether it plays is kept
        public bool IsPlaying { get; private set; }
        public void Play() { IsPlaying = true; }
        public void Stop() { IsPlaying = false; Position = TimeSpan.Zero; }
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
    }
}

namespace System.Windows.Shapes
{
    public class Polygon : FrameworkElement
    {
        public PointCollection Points { get; set; } = new PointCollection();
        public Brush Fill { get; set; }
    }
}

namespace System.Windows.Browser
{
    public class HtmlDocument
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public static class HtmlPage
    {
        public static HtmlDocument Document { get; internal set; } = new HtmlDocument();
    }
}

namespace System.Xml
{
    /// <summary>Resolves URIs against the application's folder, the stand-in for the XAP.</summary>
    public class XmlXapResolver : XmlResolver
    {
        // only what lies in the application's folder, as the real one reads only the package
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            string folder = IO.Path.TrimEndingDirectorySeparator(IO.Path.GetFullPath(Windows.Threading.Dispatcher.ApplicationFolder));
            string path = IO.Path.GetFullPath(IO.Path.Combine(folder, relativeUri));
            if (!path.StartsWith(folder + IO.Path.DirectorySeparatorChar)) throw new IO.FileNotFoundException("not in the application package", relativeUri);
            return new Uri(path);
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return IO.File.OpenRead(absoluteUri.LocalPath);
        }
    }
}
