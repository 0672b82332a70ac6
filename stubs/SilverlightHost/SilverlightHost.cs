// Stand-in for the browser plug-in's host part: loads the application assembly in a context of its own
// (so each start has fresh statics, as each page load has), creates its Application class, raises Startup
// with the init params, takes RootVisual as the page, and runs typed commands against it.
using System.Collections;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

public class SilverlightHost
{
    public Application Application { get; }
    public Assembly ApplicationAssembly { get; }
    public UIElement Page { get { return Application.RootVisual; } }

    public SilverlightHost(string applicationPath, IDictionary<string, string> initParams, string query = "")
    {
        applicationPath = Path.GetFullPath(applicationPath);
        Dispatcher.Reset(Path.GetDirectoryName(applicationPath));
        HtmlPage.Document = new HtmlDocument();
        foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split('=', 2);
            HtmlPage.Document.QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
        }
        ApplicationAssembly = new ApplicationContext(Path.GetDirectoryName(applicationPath)).LoadFromAssemblyPath(applicationPath);
        // The first Application subclass in the assembly is taken; the Silverlight plug-in creates
        // the class named as EntryPointType in the package manifest.
        Type applicationType = ApplicationAssembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
        Application = (Application)Activator.CreateInstance(applicationType);
        Application.RaiseStartup(initParams);
    }

    // SilverlightHost APP.dll [name=value ...] [?query]
    public static SilverlightHost Start(string[] args)
    {
        Dictionary<string, string> initParams = new Dictionary<string, string>();
        string query = "";
        foreach (string arg in args.Skip(1))
        {
            if (arg.StartsWith("?")) query = arg;
            else initParams[arg.Split('=', 2)[0]] = arg.Contains('=') ? arg.Split('=', 2)[1] : "";
        }
        return new SilverlightHost(args[0], initParams, query);
    }

    public static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: SilverlightHost APP.dll [name=value ...] [?query]");
            Environment.Exit(2);
        }
        SilverlightHost host = Start(args);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(host.Run(line));
        }
    }

    /// <summary>Runs one typed command; returns what it prints.</summary>
    public string Run(string commandLine)
    {
        Dispatcher.Install();
        string[] words = commandLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string argument = words.Length > 1 ? words[1] : null;
        string rest = words.Length > 2 ? words[2] : null;
        switch (words[0])
        {
            case "wait":
                Dispatcher.Current.Advance(TimeSpan.FromMilliseconds(double.Parse(argument)));
                return "";
            case "key":
            case "release":
                if (!Enum.TryParse(argument, true, out Key key)) return "unknown key " + argument + "\n";
                Page.RaiseKey(key, words[0] == "key");
                return "";
            case "show":
                StringBuilder output = new StringBuilder();
                object start = argument == null ? Page : Find(Page, argument);
                if (start == null) return "no shown element " + argument + "\n";
                Describe(start, 0, output);
                return output.ToString();
        }
        // while a dialog is open, input reaches only what is inside it, as Liquid's ShowAsModal covers the page
        object element = Find(Find(Page, e => e.GetType().GetProperty("OkButton") != null) ?? Page, argument);
        if (element == null) return "no shown element " + argument + "\n";
        switch (words[0])
        {
            case "click":
                if (rest != null) element = Children(element)[int.Parse(rest)];
                if (element is ButtonBase) ((ButtonBase)element).OnClick();
                else ((UIElement)element).RaiseMouseClick();
                return "";
            case "type":
                ((TextBox)element).Text = rest ?? "";
                return "";
            case "select":
                ListBox list = (ListBox)element;
                list.SelectedItem = list.Items.FirstOrDefault(i => (i as FrameworkElement)?.Name == rest);
                return "";
        }
        return "unknown command " + words[0] + "\n";
    }

    static bool IsShown(object element)
    {
        return !(element is UIElement) || ((UIElement)element).Visibility == Visibility.Visible;
    }

    // the shown children: a panel's, a content control's content, a list's items, a dialog's own buttons
    static List<object> Children(object element)
    {
        List<object> children = new List<object>();
        foreach (string name in new[] { "Children", "Items", "Content", "OkButton", "CancelButton" })
        {
            object value = element.GetType().GetProperty(name)?.GetValue(element);
            if (value is IList && !(value is string)) children.AddRange(((IList)value).Cast<object>());
            else if (value is UIElement) children.Add(value);
        }
        return children;
    }

    /// <summary>The first shown element with that name, depth first.</summary>
    public object Find(object element, string name)
    {
        return Find(element, e => (e as FrameworkElement)?.Name == name);
    }

    static object Find(object element, Func<object, bool> match)
    {
        if (!IsShown(element)) return null;
        if (match(element)) return element;
        foreach (object child in Children(element))
        {
            object found = Find(child, match);
            if (found != null) return found;
        }
        return null;
    }

    static void Describe(object element, int depth, StringBuilder output)
    {
        if (!IsShown(element)) return;
        output.Append(new string(' ', depth * 2)).Append(element.GetType().Name);
        string name = (element as FrameworkElement)?.Name;
        if (!string.IsNullOrEmpty(name)) output.Append(" #").Append(name);
        string text = element.ToString();
        if (text != element.GetType().FullName) output.Append(" (").Append(text).Append(')');
        if (element is TextBlock) output.Append(" \"").Append(((TextBlock)element).Text).Append('"');
        if (element is TextBox) output.Append(" [").Append(((TextBox)element).Text).Append(']');
        if (element is CheckBox) output.Append(((CheckBox)element).IsChecked == true ? " checked" : " unchecked");
        if (element is ContentControl && ((ContentControl)element).Content is string) output.Append(" \"").Append(((ContentControl)element).Content).Append('"');
        if (element is ListBox && ((ListBox)element).SelectedItem != null) output.Append(" selected ").Append((((ListBox)element).SelectedItem as FrameworkElement)?.Name);
        if (element is Image)
        {
            object source = ((Image)element).Source;
            if (source is BitmapImage) output.Append(' ').Append(((BitmapImage)source).UriSource.OriginalString);
            else if (source != null) output.Append(" bitmap");
        }
        if (element is MediaElement) output.Append(((MediaElement)element).IsPlaying ? " playing" : " stopped").Append(" volume ").Append(((MediaElement)element).Volume.ToString("0.00"));
        output.Append('\n');
        foreach (object child in Children(element))
        {
            Describe(child, depth + 1, output);
        }
    }

    // the application's own assemblies load beside it; the runtime is shared with the host
    class ApplicationContext : AssemblyLoadContext
    {
        readonly string _folder;

        public ApplicationContext(string folder) { _folder = folder; }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(_folder, name.Name + ".dll");
            return name.Name == typeof(Application).Assembly.GetName().Name || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
        }
    }
}
