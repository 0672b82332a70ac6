// Stand-in for the game site's web service (App_CMS/services/Game.asmx): a small HTTP server on this machine
// that keeps the lap times and game plays it is sent while it runs and prints a line for each request.
using System.Collections.Specialized;
using System.Net;
using System.Web;
using System.Xml.Linq;

public class GameService
{
    record LapTime(string User, DateTime Date, int Time, int Track);

    readonly HttpListener _listener = new HttpListener();
    readonly List<LapTime> _lapTimes = new List<LapTime>();
    readonly TextWriter _log;

    public int GamePlays { get; private set; }

    // GameService [port]: serves http://localhost:PORT/ (5080 unless given) until ended
    public static void Main(string[] args)
    {
        new GameService(args.Length > 0 ? int.Parse(args[0]) : 5080, Console.Out);
        Console.WriteLine("game service listening; Ctrl+C ends it");
        Thread.Sleep(Timeout.Infinite);
    }

    public GameService(int port, TextWriter log)
    {
        _log = log;
        _listener.Prefixes.Add("http://localhost:" + port + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    public void Stop() { _listener.Stop(); }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (HttpListenerException) { return; }
            catch (ObjectDisposedException) { return; }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            string answer = Answer(context.Request.Url.AbsolutePath.Split('/').Last(), form);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    string Answer(string operation, NameValueCollection form)
    {
        lock (_lapTimes)
        {
            _log.WriteLine(operation + " " + string.Join(" ", form.AllKeys.Select(k => k + "=" + form[k])));
            switch (operation)
            {
                case "FetchLapTimes":
                    return Table(int.Parse(form["track"]));
                case "RegisterLapTimes":
                    string user = form["username"];
                    string[] times = form["time"].Split(','), keys = form["key"].Split(','), tracks = form["track"].Split(',');
                    for (int i = 0; i < times.Length; i++)
                    {
                        int time = int.Parse(times[i]);
                        if (i < keys.Length && i < tracks.Length && keys[i] == ((time * (user.Length * 5)) >> 3).ToString())
                            _lapTimes.Add(new LapTime(user, DateTime.Now, time, int.Parse(tracks[i])));
                        else
                            _log.WriteLine("refused time " + time + " for " + user + ": wrong key");
                    }
                    return Table(0);
                case "RegisterGamePlay":
                    GamePlays++;
                    return "<ok/>";
            }
            return null;
        }
    }

    // the track's lap times, fastest first
    string Table(int track)
    {
        return new XElement("scores", _lapTimes.Where(t => t.Track == track).OrderBy(t => t.Time).Take(10).Select(t =>
            new XElement("s", new XAttribute("user", t.User), new XAttribute("date", t.Date.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XAttribute("score", t.Time), new XAttribute("level", t.Track)))).ToString();
    }
}
