using Xunit;

public class RaceTests
{
    [Fact]
    public void GrandPrixRunsTheFiveTracksWithEveryCarCompletingTheLapsAndReturnsToTheFront()
    {
        GameHost game = new GameHost();
        game.Run("click race");
        game.Wait(3000);
        Assert.Contains("#ElementFrontMusic stopped", game.Show("ElementSounds"));
        Assert.Contains("#ElementGameMusic playing volume 0.50", game.Show("ElementSounds"));
        for (int track = 1; track <= 5; track++)
        {
            game.DriveToFinish();
            dynamic players = game.Field("_players");
            foreach (dynamic player in players)
            {
                Assert.True(player.LapNumber > 3, player.DisplayName + " is on lap " + player.LapNumber + " of track " + track);
            }
            game.Wait(4000);
            Assert.Contains("#ElementGameMusic stopped", game.Show("ElementSounds"));
            Assert.Equal(6, game.Show("ElementFinishList").Split('\n').Count(l => l.StartsWith("  CarPosition")));
            Assert.Contains(track < 5 ? "#ElementFinishPosition images/" : "#ElementYou", game.Show("ElementRaceFinish"));
            game.Run("click raceContinue");
        }
        Assert.Contains("\"Please login to save your lap times, thanks for playing!\"", game.Show("ElementRaceFinishPopup"));
        game.Run("click OK");
        Assert.True(game.IsShown("race"));
        Assert.Contains("#ElementFrontMusic playing", game.Show());
    }
}
