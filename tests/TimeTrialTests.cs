/*
 * Checks the time trial track picker and a full time trial. The picker opens on Square Park, does
 * not move past either end, and opens on Square Park again after Cancel. Two steps right choose
 * Mountain Raceway, which DriveToFinish races alone to the finish. Without a signed-in user, that
 * finish leads to the please-login popup and back to the front screen.
 */
using Xunit;

public class TimeTrialTests
{
    static string MapName(GameHost game) { return game.Show("MapPreviewName").Trim(); }

    /// <summary>
    /// Each arrow click is followed by 600 ms of waiting before the name is read.
    /// </summary>
    static void Step(GameHost game, string arrow)
    {
        game.Run("click " + arrow);
        game.Wait(600);
    }

    [Fact]
    public void PickerStepsBetweenTheFirstAndFifthTrackAndCancelStartsNothing()
    {
        GameHost game = new GameHost();
        game.Run("click timeTrials");
        // This compares the whole shown line, element type and name included, not just the quoted
        // text.
        Assert.Equal("TextBlock #MapPreviewName \"Square Park\"", MapName(game));
        Step(game, "MapPreviewLeft");
        Assert.Contains("\"Square Park\"", MapName(game));
        // One step right from Square Park shows The Desert.
        Step(game, "MapPreviewRight");
        Assert.Contains("\"The Desert\"", MapName(game));
        Step(game, "MapPreviewLeft");
        Assert.Contains("\"Square Park\"", MapName(game));
        // Five steps right from Square Park end on Country Retreat.
        for (int i = 0; i < 5; i++) Step(game, "MapPreviewRight");
        Assert.Contains("\"Country Retreat\"", MapName(game));

        game.Run("click Cancel");
        game.Wait(500);
        // After Cancel, neither the picker dialog nor the race content is shown.
        Assert.False(game.IsShown("practiceDialog"));
        Assert.False(game.IsShown("ElementContentWrapper"));
        game.Run("click timeTrials");
        Assert.Contains("\"Square Park\"", MapName(game));
    }

    [Fact]
    public void TimeTrialRacesTheChosenTrackAloneAndReturnsToTheFront()
    {
        GameHost game = new GameHost();
        game.Run("click timeTrials");
        Step(game, "MapPreviewRight");
        Step(game, "MapPreviewRight");
        game.Run("click OK");
        Assert.Contains("\"Mountain Raceway\"", game.Show("ElementRaceTrackName"));
        game.DriveToFinish();
        game.Wait(1000);
        Assert.Contains("#ElementFinishPosition images/", game.Show("ElementRaceFinish"));
        game.Run("click raceContinue");
        Assert.Contains("\"Please login to save your lap times, thanks for playing!\"", game.Show("ElementRaceFinishPopup"));
        game.Run("click OK");
        Assert.True(game.IsShown("timeTrials"));
        Assert.False(game.IsShown("ElementContentWrapper"));
    }
}
