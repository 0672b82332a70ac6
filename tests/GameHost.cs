using System.Collections;
using System.Reflection;

// Starts the game in the stand-in host, as a user would, and reads what it shows.
public class GameHost
{
    public SilverlightHost Host { get; }
    readonly HashSet<string> _keysDown = new HashSet<string>();

    // init params as name=value, and the page's query string as ?name=value
    public GameHost(params string[] arguments)
    {
        // started from outside the application's folder, as the host is
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Host = new SilverlightHost(typeof(Soccer_World_Cup.App).Assembly.Location,
            arguments.Where(a => !a.StartsWith("?")).ToDictionary(a => a.Split('=')[0], a => a.Split('=', 2)[1]),
            arguments.FirstOrDefault(a => a.StartsWith("?")) ?? "");
        Run("wait 100");
    }

    public string Run(string command) { return Host.Run(command); }

    public string Show(string name = null) { return Run(name == null ? "show" : "show " + name); }

    public bool IsShown(string name) { return Host.Find(Host.Page, name) != null; }

    public void Wait(int milliseconds) { Run("wait " + milliseconds); }

    // waits until the game's loop has ticked count times, 30 a second
    public void Ticks(int count)
    {
        int end = (int)Static("Soccer_World_Cup.Components.Common", "Ticks") + count;
        while ((int)Static("Soccer_World_Cup.Components.Common", "Ticks") < end) Wait(5);
    }

    // a private field of the page, or a static of a game class, from the copy of the game the host loaded
    public object Field(string name) { return Field(Host.Page, name); }

    public static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    public object Static(string type, string name)
    {
        return Host.ApplicationAssembly.GetType(type).GetProperty(name).GetValue(null);
    }

    public void Key(string key, bool down)
    {
        if (down == _keysDown.Contains(key)) return;
        Run((down ? "key " : "release ") + key);
        if (down) _keysDown.Add(key); else _keysDown.Remove(key);
    }

    /// <summary>
    /// Steers the human car along pathway 0 with the arrow keys, a tick at a time, until the finish
    /// screen shows; the computer cars drive themselves. afterTick, when given, runs after each tick.
    /// </summary>
    public void DriveToFinish(double topSpeed = 5.5, int maxTicks = 20000, Action afterTick = null)
    {
        dynamic player = Field("_player");
        IList path = (IList)((IDictionary)Field("_paths"))[0];
        dynamic track = Field("_track");
        int target = (track.StartCheckpoint1 + 1) % path.Count;
        for (int tick = 0; tick < maxTicks && !IsShown("ElementRaceFinish"); tick++)
        {
            dynamic point = path[target];
            double dx = point.X - player.X, dz = point.Z - player.Z;
            if (dx * dx + dz * dz < 400 * 400)
            {
                target = (target + 1) % path.Count;
            }
            double heading = Math.Atan2(dx, dz) * 180 / Math.PI;
            double difference = ((heading - (double)player.Model.RotateY) % 360 + 540) % 360 - 180;
            Key("Right", difference > 3);
            Key("Left", difference < -3);
            Key("Up", player.Speed < (Math.Abs(difference) > 15 ? 3.5 : topSpeed));
            Ticks(1);
            afterTick?.Invoke();
        }
        Key("Up", false);
        Key("Left", false);
        Key("Right", false);
    }
}
