/*
 * Runs a whole grand prix on one host. It checks the switch from front music to game music, and
 * that the HUD lap timer keeps pace with real time. It then drives five tracks with DriveToFinish
 * and checks after every tick that the human's ranking key never drops by a checkpoint within a
 * lap. After each track it checks the finish screen, and at the end the return to the front
 * screen.
 */
using System.Globalization;
using Xunit;

public class RaceTests
{
    // the running lap time in the HUD, in seconds
    static double ShownLapTime(GameHost game)
    {
        // The text between the first pair of quotes is split at the colon: "1:02.05" gives 1 × 60
        // + 2.05 = 62.05.
        string[] shown = game.Show("ElementLapTimes").Split('"')[1].Split(':');
        // InvariantCulture keeps the decimal point readable whatever the machine's locale.
        return int.Parse(shown[0]) * 60 + double.Parse(shown[1], CultureInfo.InvariantCulture);
    }

    [Fact]
    public void GrandPrixRunsTheFiveTracksWithEveryCarCompletingTheLapsAndTheHumansRankingNeverFallingWithinALapAndReturnsToTheFront()
    {
        GameHost game = new GameHost();
        game.Run("click race");
        game.Wait(3000);
        Assert.Contains("#ElementFrontMusic stopped", game.Show("ElementSounds"));
        Assert.Contains("#ElementGameMusic playing volume 0.50", game.Show("ElementSounds"));
        game.Wait(4000);
        double before = ShownLapTime(game);
        game.Wait(10000);
        // Ten seconds of waiting must add 10 seconds to the shown time, to two decimal places.
        Assert.Equal(before + 10, ShownLapTime(game), 2);
        for (int track = 1; track <= 5; track++)
        {
            dynamic human = game.Field("_player");
            int lap = 0, ranking = 0;
            game.DriveToFinish(afterTick: () =>
            {
                // the ranking key: lap x 1,000,000 + checkpoint index x 10,000 - distance to it
                Assert.False(human.LapNumber == lap && human.DistanceValue <= ranking - 10000, "track " + track + " lap " + lap + ": ranking fell from " + ranking + " to " + human.DistanceValue);
                lap = human.LapNumber;
                ranking = human.DistanceValue;
            });
            dynamic players = game.Field("_players");
            foreach (dynamic player in players)
            {
                // Every car, human or computer, must be past lap 3 when the finish screen shows.
                Assert.True(player.LapNumber > 3, player.DisplayName + " is on lap " + player.LapNumber + " of track " + track);
            }
            game.Wait(4000);
            Assert.Contains("#ElementGameMusic stopped", game.Show("ElementSounds"));
            Assert.Equal(6, game.Show("ElementFinishList").Split('\n').Count(l => l.StartsWith("  CarPosition")));
            // Tracks 1 to 4 show a finish position image, and only the fifth shows ElementYou.
            Assert.Contains(track < 5 ? "#ElementFinishPosition images/" : "#ElementYou", game.Show("ElementRaceFinish"));
            game.Run("click raceContinue");
        }
        Assert.Contains("\"Please login to save your lap times, thanks for playing!\"", game.Show("ElementRaceFinishPopup"));
        game.Run("click OK");
        Assert.True(game.IsShown("race"));
        Assert.Contains("#ElementFrontMusic playing", game.Show());
    }
}
