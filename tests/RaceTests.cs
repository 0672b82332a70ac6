using Xunit;

public class RaceTests
{
    [Fact]
    public void GrandPrixRunsTheFiveTracksWithEveryCarCompletingTheLapsAndReturnsToTheFront()
    {
        GameHost game = new GameHost();
        game.Run("click race");
        for (int track = 1; track <= 5; track++)
        {
            game.DriveToFinish();
            dynamic players = game.Field("_players");
            foreach (dynamic player in players)
            {
                Assert.True(player.LapNumber > 3, player.DisplayName + " is on lap " + player.LapNumber + " of track " + track);
            }
            game.Wait(1000);
            Assert.Equal(6, game.Show("ElementFinishList").Split('\n').Count(l => l.StartsWith("  CarPosition")));
            if (track < 5) Assert.Contains("#ElementFinishPosition images/", game.Show("ElementRaceFinish"));
            game.Run("click raceContinue");
        }
        Assert.Contains("\"Please login to save your lap times, thanks for playing!\"", game.Show("ElementRaceFinishPopup"));
        game.Run("click OK");
        Assert.True(game.IsShown("race"));
        Assert.Contains("#ElementFrontMusic playing", game.Show());
    }
}
