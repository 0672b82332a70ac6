/*
 * Each test starts a GameService on a free loopback port and logs its requests to a StringWriter.
 * The test passes the service's URL to the game as the service init param, and Dispose stops the
 * service. The tests then check the log lines and the shown tables.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

// The front screen's tables, game plays and lap times against the game service stand-in on a free port.
public class ServiceTests : IDisposable
{
    readonly StringWriter _log = new StringWriter();
    readonly GameService _service;
    readonly string _url;

    public ServiceTests()
    {
        // Port 0 makes the system pick a free port. The listener is stopped again so the service
        // can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The writer is wrapped with TextWriter.Synchronized so writes from the service's threads
        // are serialised.
        _service = new GameService(port, TextWriter.Synchronized(_log));
        _url = "service=http://localhost:" + port + "/";
    }

    public void Dispose() { _service.Stop(); }

    static string Title(GameHost game)
    {
        string title = game.Show("highscoresTitle");
        return title.Substring(title.IndexOf('"')).Trim();
    }

    [Fact]
    public void FrontScreenTableStepsThroughTheFiveTracksAndWrapsAround()
    {
        GameHost game = new GameHost(_url);
        List<string> titles = new List<string>() { Title(game) };
        // Five Next clicks give six titles, and the sixth must equal the first, so the table wraps
        // after five tracks.
        for (int i = 0; i < 5; i++)
        {
            game.Run("click highscoresNext");
            game.Wait(50);
            titles.Add(Title(game));
        }
        Assert.Equal(titles[0], titles[5]);
        // The titles are compared sorted, so the track the table opens on does not matter.
        Assert.Equal(new[] { "\"COUNTRY RETREAT\"", "\"MOUNTAIN RACEWAY\"", "\"SQUARE PARK\"", "\"THE CITY\"", "\"THE DESERT\"" }, titles.Take(5).OrderBy(t => t));
        game.Run("click highscoresPrevious");
        game.Wait(50);
        Assert.Equal(titles[4], Title(game));
        // One fetch on opening, five for Next and one for Previous make 7.
        Assert.Equal(7, _log.ToString().Split('\n').Count(l => l.StartsWith("FetchLapTimes gamePageID=1 track=")));
    }

    [Fact]
    public void RaceStartRecordsAGamePlay()
    {
        GameHost game = new GameHost(_url, "un=alice");
        game.Run("click race");
        game.Wait(50);
        Assert.Equal(1, _service.GamePlays);
        Assert.Contains("RegisterGamePlay username=alice gamePageID=1 instanceID=" + game.Static("Soccer_World_Cup.Components.Common", "InstanceID"), _log.ToString());
    }

    [Fact]
    public void SignedInTimeTrialSendsItsLapTimeWithItsKeyAndTheTableShowsIt()
    {
        GameHost game = new GameHost(_url, "un=alice");
        game.Run("click timeTrials");
        game.Run("click OK");
        game.DriveToFinish();
        game.Wait(200);
        string sent = _log.ToString().Split('\n').Single(l => l.StartsWith("RegisterLapTimes"));
        Assert.DoesNotContain("refused", _log.ToString());
        int time = int.Parse(sent.Split("time=")[1].Split(' ')[0]);
        // The key must be (time × (5 × name length)) >> 3. For alice that is time × 25 >> 3, so
        // time 40000 gives 125000.
        Assert.Contains("key=" + ((time * ("alice".Length * 5)) >> 3) + " track=0", sent);

        game.Run("click raceContinue");
        Assert.Contains("\"Your lap times have been submitted, thanks for playing!\"", game.Show("ElementRaceFinishPopup"));
        game.Run("click OK");
        string table = game.Show("highscoresTableContainer");
        Assert.Contains("\"SQUARE PARK\"", table);
        Assert.Contains("\"alice\"", table);
        Assert.Contains("\"" + Soccer_World_Cup.Components.Common.ConvertMSToLapTime(time) + "\"", table);
    }

    [Fact]
    public void WithoutTheServiceTheFrontScreenOpensWithoutATable()
    {
        // The service is stopped before the host starts, so the front screen opens with nothing to
        // fetch from.
        _service.Stop();
        GameHost game = new GameHost(_url);
        Assert.True(game.IsShown("race"));
        Assert.DoesNotContain("highscoresTitle", game.Show("highscoresTableContainer"));
    }

    [Fact]
    public void LapTimesShowAsMinutesSecondsAndHundredths()
    {
        Assert.Equal("0:00.00", Soccer_World_Cup.Components.Common.ConvertMSToLapTime(0));
        // Both results fit 60 counts to the second: 3723 / 60 = 62.05 s, shown as 1:02.05.
        Assert.Equal("1:02.05", Soccer_World_Cup.Components.Common.ConvertMSToLapTime(3723));
    }
}
