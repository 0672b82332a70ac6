// Stand-in for the Silverlight 5 runtime: reads a component's embedded XAML, creates what it names,
// sets its properties as Silverlight converts them, registers x:Name and hooks event attributes.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    static class XamlLoader
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Imaging",
            "System.Windows.Media.Animation", "System.Windows.Media.Effects", "System.Windows.Shapes"
        };

        class Reader
        {
            public object Component;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public List<DoubleAnimation> Animations = new List<DoubleAnimation>();
        }

        public static void Load(object component, Uri resourceLocator)
        {
            string file = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.LastIndexOf('/') + 1);
            Assembly assembly = component.GetType().Assembly;
            // The resource is found by the XAML file's name alone, taking the first match and
            // ignoring its folder; Silverlight's LoadComponent looks up the whole component path.
            string resource = assembly.GetManifestResourceNames().First(n => n.EndsWith(file, StringComparison.OrdinalIgnoreCase));
            XElement root = XDocument.Load(assembly.GetManifestResourceStream(resource)).Root;

            Reader reader = new Reader { Component = component };
            Populate(reader, component, root);
            foreach (DoubleAnimation animation in reader.Animations)
            {
                reader.Names.TryGetValue(Storyboard.GetTargetName(animation) ?? "", out animation.Target);
            }
            FrameworkElement element = component as FrameworkElement;
            if (element != null) element.NameScope = reader.Names;
        }

        // clr-namespace types come from the component's assembly, or the one named, in the component's load context
        static Type ResolveType(Assembly componentAssembly, XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                Assembly assembly = componentAssembly;
                if (parts.Length > 1)
                {
                    AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(componentAssembly) ?? AssemblyLoadContext.Default;
                    assembly = context.LoadFromAssemblyName(new AssemblyName(parts[1].Substring("assembly=".Length)));
                }
                return assembly.GetType(parts[0] + "." + name.LocalName, true);
            }
            foreach (string candidate in PresentationNamespaces)
            {
                Type type = typeof(UIElement).Assembly.GetType(candidate + "." + name.LocalName);
                if (type != null) return type;
            }
            throw new InvalidOperationException("XAML: unknown type " + name);
        }

        static void Populate(Reader reader, object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        // A repeated x:Name replaces the earlier entry here, whereas Silverlight
                        // fails the load.
                        reader.Names[attribute.Value] = target;
                        PropertyInfo nameProperty = target.GetType().GetProperty("Name");
                        if (nameProperty != null) nameProperty.SetValue(target, attribute.Value);
                    }
                    continue;
                }
                if (name.Contains('.'))
                {
                    // attached property: Owner.Property
                    string[] parts = name.Split('.');
                    Type owner = ResolveType(reader.Component.GetType().Assembly, XName.Get(parts[0], element.GetDefaultNamespace().NamespaceName));
                    MethodInfo setter = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                    setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType) });
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name);
                if (property != null)
                {
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
                    continue;
                }
                EventInfo eventInfo = target.GetType().GetEvent(name);
                if (eventInfo == null) throw new InvalidOperationException("XAML: " + target.GetType().Name + " has no " + name);
                MethodInfo handler = reader.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, reader.Component, handler));
            }

            // Only child elements are read, so text written between an element's tags is dropped,
            // whereas Silverlight sets it as that element's content.
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    // property element: Owner.Property
                    PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName.Split('.')[1]);
                    object value = property.GetValue(target);
                    if (value is IDictionary)
                    {
                        foreach (XElement item in child.Elements())
                        {
                            object created = Create(reader, item);
                            ((IDictionary)value).Add(item.Attribute(XName.Get("Name", XamlNamespace))?.Value ?? item.Attribute(XName.Get("Key", XamlNamespace)).Value, created);
                        }
                    }
                    else
                    {
                        // Only the first child is used; Silverlight adds every child to a
                        // collection property such as Grid.RowDefinitions.
                        property.SetValue(target, Create(reader, child.Elements().First()));
                    }
                    continue;
                }
                AddContent(target, Create(reader, child));
            }
        }

        static object Create(Reader reader, XElement element)
        {
            object created = Activator.CreateInstance(ResolveType(reader.Component.GetType().Assembly, element.Name));
            if (created is DoubleAnimation) reader.Animations.Add((DoubleAnimation)created);
            Populate(reader, created, element);
            return created;
        }

        // the content property: a panel's Children, a list's Items, a storyboard's Children, else Content
        static void AddContent(object target, object child)
        {
            // The content property is chosen by these property names, not by the type's
            // ContentProperty attribute as Silverlight does.
            PropertyInfo collection = target.GetType().GetProperty("Children") ?? target.GetType().GetProperty("Items");
            if (collection != null)
            {
                ((IList)collection.GetValue(target)).Add(child);
            }
            else
            {
                target.GetType().GetProperty("Content").SetValue(target, child);
            }
        }

        static double[] Numbers(string value)
        {
            return value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        }

        static Color ParseColor(string value)
        {
            if (value.StartsWith("#"))
            {
                uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber);
                if (value.Length == 7) argb |= 0xFF000000;
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            // Only names defined on this Colors stub are known; Silverlight's XAML parser accepts
            // its full list of named colors.
            return (Color)typeof(Colors).GetProperty(value).GetValue(null);
        }

        internal static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return value;
            if (type == typeof(double)) return value == "Auto" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            // Only time spans parse here; Silverlight also accepts Automatic and Forever, which
            // throw in this stub.
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            if (type == typeof(Color)) return ParseColor(value);
            if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(value));
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            if (type == typeof(Uri)) return new Uri(value, UriKind.RelativeOrAbsolute);
            // FontFamily, PropertyPath and the like take their text
            if (type.GetConstructor(new[] { typeof(string) }) != null) return Activator.CreateInstance(type, value);
            double[] n = Numbers(value);
            if (type == typeof(Thickness)) return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            if (type == typeof(Point)) return new Point(n[0], n[1]);
            if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            PointCollection points = new PointCollection();
            for (int i = 0; i + 1 < n.Length; i += 2) points.Add(new Point(n[i], n[i + 1]));
            return points;
        }
    }
}
