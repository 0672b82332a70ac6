/*
 * Starts the game in edit mode and drives the editor through its controls. One test inserts,
 * moves, retypes, swaps and deletes models, renames a pointmark and exports the track as XML. It
 * then writes that XML into the application's folder, loads it back, and compares Snapshot lists
 * from before and after. The other test checks that browse mode hides the HUD and the pointmarks.
 */
using System.Collections;
using Xunit;

public class EditorTests
{
    // what the track holds: every model with its place, turn, IDs and checkpoint, and the pointmarks
    // (Auto Z is left out: CreateModel gives most models their own)
    static List<string> Snapshot(GameHost game)
    {
        List<string> models = new List<string>();
        foreach (dynamic model in (IList)game.Field("_models"))
        {
            dynamic pointmark = model.ObjectTag;
            // Pointmark models are recognised by a non-null ObjectTag. A model's checkpoint is
            // taken from its linked CheckPoint when it has one, and from CheckPointID otherwise.
            models.Add(pointmark == null
                ? string.Join(" ", model.ModelName, model.ID, model.X, model.Y, model.Z, model.RotateX, model.RotateY, model.RotateZ, model.CheckPoint == null ? model.CheckPointID : model.CheckPoint.ID)
                : string.Join(" ", "pointmark", pointmark.ID, pointmark.PathwayID, pointmark.Index, model.X, model.Y, model.Z));
        }
        // Sorting the snapshot means the order of _models can change across export and load
        // without failing the comparison.
        models.Sort();
        return models;
    }

    static void Select(GameHost game, string modelName)
    {
        // Only the "  Model" rows count toward the index, so it matches the position that the
        // click on GameModels uses. FindIndex gives -1 when no row contains the name.
        string[] models = game.Show("GameModels").Split('\n').Where(l => l.StartsWith("  Model")).ToArray();
        game.Run("click GameModels " + Array.FindIndex(models, l => l.Contains("(" + modelName + ")")));
        game.Wait(50);
    }

    [Fact]
    public void EditedTrackExportsAsXmlThatLoadsBackAsTheSameTrack()
    {
        GameHost game = new GameHost("edit=true");
        Assert.True(game.IsShown("ElementEdit"));
        game.Run("select ElementList tree1");
        game.Run("click ElementInsert");
        game.Wait(50);
        // Inserting a model also selects it.
        Assert.Equal("tree1", (string)((dynamic)game.Field("_selected")).ModelName);
        game.Run("click race");
        game.Wait(500);
        Assert.Contains("(pointmark)", game.Show("GameModels"));
        // In edit mode the race shows the pointmarks and places no cars.
        Assert.DoesNotContain("(car", game.Show("GameModels"));

        dynamic camera = game.Static("Soccer_World_Cup.Components.Stage", "Camera");
        double cameraZ = camera.Translation.Z, cameraY = camera.Rotation.Y;
        game.Run("key Up");
        game.Run("key D");
        game.Ticks(10);
        game.Run("release Up");
        game.Run("release D");
        Assert.NotEqual(cameraZ, (double)camera.Translation.Z);
        // Holding D for these 10 ticks must turn the camera by exactly 10 degrees, while Up moves
        // it along Z.
        Assert.Equal(cameraY + 10, (double)camera.Rotation.Y, 6);

        Select(game, "tree1");
        dynamic tree = game.Field("_selected");
        double x = tree.X;
        Assert.Contains("[" + x + "]", game.Show("ElementXPos"));
        game.Run("click ElementButtonXInc");
        game.Run("click ElementButtonXInc");
        game.Run("click ElementButtonYRotInc");
        game.Run("type ElementZPos 1234");
        game.Run("type ElementYPos abc");
        game.Run("click ElementAutoZ");
        game.Run("type ElementID 77");
        game.Wait(50);
        // Two X increments add 2, and one Y rotation increment gives RotateY 1. After "abc" is
        // typed into the Y box, Y reads 300.
        Assert.Equal(x + 2, (double)tree.X);
        Assert.Equal(1234, (double)tree.Z);
        Assert.Equal(300, (double)tree.Y);
        Assert.Equal(1, (double)tree.RotateY);
        Assert.False(tree.CalculateAutomaticZ);
        Assert.Equal(77, (int)tree.ID);

        game.Run("select ElementList cactus");
        game.Run("click ElementInsert");
        dynamic cactus = game.Field("_selected");
        Assert.Equal("cactus", (string)cactus.ModelName);
        // The new cactus takes the selected tree's X, Y, Z and Y rotation.
        Assert.Equal(new double[] { x + 2, 300, 1234, 1 }, new double[] { cactus.X, cactus.Y, cactus.Z, cactus.RotateY });

        Select(game, "road2");
        dynamic curve = game.Field("_selected");
        // Checkpoint 12 goes on the first road2 row. The export later shows it as
        // CheckpointID="12" just before that tile's ID.
        game.Run("type ElementCheckpointID 12");
        game.Wait(50);
        Select(game, "tyres");
        dynamic tyres = game.Field("_selected");
        game.Run("select ElementList pole1");
        // Swapping replaces the selected tyres with a pole1 model that keeps the tyres' ID, X and
        // Z. It also removes the tyres from _models.
        game.Run("click ElementSwap");
        dynamic pole = game.Field("_selected");
        Assert.Equal(new object[] { "pole1", tyres.ID, tyres.X, tyres.Z }, new object[] { pole.ModelName, pole.ID, pole.X, pole.Z });
        Assert.False(((IList)game.Field("_models")).Contains((object)tyres));

        Select(game, "tree2");
        dynamic deleted = game.Field("_selected");
        game.Run("click ElementDelete");
        Assert.False(((IList)game.Field("_models")).Contains((object)deleted));

        Select(game, "pointmark");
        // The pointmark gets index 42 and ID 99. Road1 then exports CheckpointID="99", so the
        // tile's link follows the new ID.
        game.Run("type ElementPointmarkIndex 42");
        game.Run("type ElementID 99");
        game.Wait(50);
        // selecting the tile that names the renamed pointmark keeps its link
        Select(game, "road1");

        List<string> edited = Snapshot(game);
        // Pointmark rows in the snapshot read ID, PathwayID, then Index.
        Assert.Contains("pointmark 99 0 42", string.Join("\n", edited));
        game.Run("click ElementExport");
        string export = game.Show("ElementExportContent");
        Assert.Contains("<Pointmark ID=\"99\" PathwayID=\"0\" Index=\"42\"", export);
        Assert.Contains("ID=\"77\" Name=\"tree1\" X=\"" + (x + 2) + "\" Y=\"300\" Z=\"1234\" RX=\"0\" RY=\"1\" RZ=\"0\" AutoZ=\"False\"", export);
        Assert.Contains("CheckpointID=\"12\" ID=\"" + curve.ID + "\"", export);
        Assert.Contains("CheckpointID=\"99\" ID=\"1\" Name=\"road1\"", export);
        // into the application's folder, the only place its XmlXapResolver reads
        string file = Path.Combine(Path.GetDirectoryName(game.Host.ApplicationAssembly.Location), "Export.xml");
        // The text box's Text is what gets written, so the file holds exactly what the export
        // shows.
        File.WriteAllText(file, ((dynamic)game.Field("ElementExportContent")).Text);
        game.Run("click OK");
        // Load is called by reflection with only a file name, which is why the file must sit in
        // the application's folder.
        game.Host.Page.GetType().GetMethod("Load").Invoke(game.Host.Page, new object[] { "Export.xml" });
        File.Delete(file);
        // The file is deleted before the comparison, so it is removed whether or not the snapshots
        // match.
        Assert.Equal(edited, Snapshot(game));
    }

    [Fact]
    public void BrowseModeShowsTheTrackWithoutTheHudOrPointmarks()
    {
        GameHost game = new GameHost("edit=true", "browse=true");
        game.Run("click race");
        game.Wait(500);
        string screen = game.Show();
        Assert.Contains("(road1)", screen);
        Assert.DoesNotContain("(pointmark)", screen);
        // Each hidden element is named in its own failure message.
        foreach (string hidden in new[] { "ElementLapNumber", "ElementPosition", "ElementLapTimes", "stats" })
        {
            Assert.False(game.IsShown(hidden), hidden);
        }
    }
}
