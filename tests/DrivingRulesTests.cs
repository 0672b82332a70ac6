/*
 * Each test starts a fresh game, clicks race and waits six seconds, then reads the human and the
 * computer players from the page by reflection. HoldComputers clears two flags on every computer
 * car. Place then puts a car on the start straight with a set speed. A few ticks later, the test
 * checks speeds, positions, HUD text or computer settings.
 */
using System.Collections;
using Xunit;

// The driving rules of a race on track 1, with the computer cars held still where a rule needs it.
public class DrivingRulesTests
{
    readonly GameHost _game = new GameHost();
    readonly dynamic _player;
    readonly List<dynamic> _computers = new List<dynamic>();

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own game and its own
    /// players.
    /// </summary>
    public DrivingRulesTests()
    {
        _game.Run("click race");
        _game.Wait(6000);
        _player = _game.Field("_player");
        foreach (dynamic player in (IList)_game.Field("_players"))
        {
            // The human is told apart from the computer cars by reference alone.
            if (player != _player) _computers.Add(player);
        }
    }

    void HoldComputers()
    {
        foreach (dynamic computer in _computers)
        {
            computer.IsEnabled = false;
            computer.IsRacing = false;
        }
    }

    // the human on track 1's start straight (x 0, along +Z), facing +Z
    void Place(dynamic player, double x, double z, double speed)
    {
        player.X = x;
        player.Z = z;
        player.Speed = speed;
        player.Model.RotateY = 0;
    }

    [Fact]
    public void GrassSlowsLeavingTheTilesStopsAndTreesStop()
    {
        HoldComputers();
        // At x 600 the car is beside the straight: after 10 ticks its speed of 8 must fall below
        // 7.5 but stay above 0.1, and it must still pass z 2100.
        Place(_player, 600, 2000, 8);
        _game.Ticks(10);
        Assert.InRange((double)_player.Speed, 0.1, 7.5);
        Assert.True(_player.Z > 2100);

        // At x -960 a single tick must bring the speed to 0 and leave Z at exactly 2000, so the
        // car does not move at all.
        Place(_player, -960, 2000, 5);
        _game.Ticks(1);
        Assert.Equal(0, (double)_player.Speed);
        Assert.Equal(2000, (double)_player.Z);

        dynamic tree = null;
        // If several models are named tree1, the last one in the list is used.
        foreach (dynamic model in (IList)_game.Field("_models"))
        {
            if (model.ModelName == "tree1") tree = model;
        }
        // The car starts 200 units short of the tree, heading toward it, and must stop between 200
        // and 50 units before the tree's Z.
        Place(_player, tree.X, tree.Z - 200, 5);
        _game.Ticks(10);
        Assert.Equal(0, (double)_player.Speed);
        Assert.InRange((double)_player.Z, tree.Z - 200, tree.Z - 50);
    }

    [Fact]
    public void BumpingACarAheadSwapsSpeedsAndOneBehindShunts()
    {
        HoldComputers();
        dynamic other = _computers[0];
        _game.Key("Up", true);
        Place(_player, 0, 2000, 6);
        // The other car is 90 ahead and slower: after one tick the human drops from 6 to 1.5 and
        // the other rises from 2 to 6.03.
        Place(other, 0, 2090, 2);
        _game.Ticks(1);
        Assert.Equal(1.5, (double)_player.Speed, 3);
        Assert.Equal(6.03, (double)other.Speed, 3);

        // Now the other car is 60 behind at speed 4 and runs into the human at speed 1: it drops
        // to 1.03, and the human is pushed forward 70 to 90 units.
        Place(_player, 0, 6000, 1);
        Place(other, 0, 5940, 4);
        _game.Ticks(1);
        Assert.Equal(1.03, (double)other.Speed, 3);
        Assert.InRange((double)_player.Z, 6070, 6090);
    }

    [Fact]
    public void PositionsFollowLapsAndCheckpointsAndCarsFarBehindCatchUpToJustBelowTheHuman()
    {
        HoldComputers();
        foreach (dynamic computer in _computers)
        {
            // By the ranking key in RaceTests, 1,100,000 is lap 1 at checkpoint index 10, so the
            // human's lap alone decides whether it is first or last.
            computer.DistanceValue = 1100000;
            // The cap is set just below 8.1, and the rule must raise at least one car to 8.1
            // exactly but none above it.
            computer.MaxSpeed = 8.095;
        }
        Place(_player, 0, 1500, 0);
        _player.LapNumber = 1;
        _game.Ticks(16);
        Assert.Contains("\"1 of 6\"", _game.Show("ElementPosition"));
        _player.LapNumber = 0;
        _game.Ticks(16);
        Assert.Contains("\"6 of 6\"", _game.Show("ElementPosition"));

        Assert.Contains(_computers, c => Math.Abs(c.MaxSpeed - 8.1) < 1e-9);
        foreach (dynamic computer in _computers)
        {
            Assert.True(computer.MaxSpeed <= 8.1 + 1e-9);
            Assert.Equal((double)computer.MaxSpeed, (double)computer.CurrentTopSpeed);
        }
    }

    [Fact]
    public void TurningDragsTheSpeedAndTheHeadingSwingsOutBothWays()
    {
        // Up is never released here, and GameHost.Key skips repeat presses, so the second pass
        // starts with Up already held.
        foreach (string key in new[] { "Left", "Right" })
        {
            Place(_player, 0, 2000, 6);
            _game.Key("Up", true);
            _game.Key(key, true);
            _game.Ticks(5);
            double x = _player.X, z = _player.Z;
            _game.Ticks(1);
            // The direction of travel over one tick, in degrees, with 0 along +Z, which matches
            // RotateY 0 as set by Place.
            double moved = Math.Atan2(_player.X - x, _player.Z - z) * 180 / Math.PI;
            double facing = _player.Model.RotateY;
            _game.Key(key, false);
            // The difference is wrapped into -180..180: for example, facing 10 and moved 2 gives
            // (8 + 540) % 360 - 180 = 8. It must be 3 to 30 degrees either way.
            Assert.InRange(Math.Abs(((facing - moved) % 360 + 540) % 360 - 180), 3, 30);
            // The speed must stay under 6 × 1.03 - 0.01 = 6.17, the bound the test sets for a car
            // that started at 6 and kept turning.
            Assert.True(_player.Speed < 6 + 6 * 0.03 - 0.01, key + " turn kept speed " + _player.Speed);
        }
    }
}
