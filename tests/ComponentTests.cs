/*
 * Checks two component classes on their own, with no game host: road tiles answering hit tests,
 * and a computer car driving a three-point pathway. CreateRoad builds each tile at scale 5 and a
 * given place and turn, then sets its road areas, which HitTest then reads.
 */
using System.Windows;
using Soccer_World_Cup.Components;
using Xunit;

// The first commit's classes on their own: road hit tests and a computer car following its pathway.
public class ComponentTests
{
    static Model CreateRoad(string name, string image, double x, double z, double rotationY)
    {
        Model road = new Model(1, name, new MipMap(image, ".jpg", 1, 400, 400, 1, 1), false, 9, false);
        road.SetScale(5);
        road.SetPosition(x, 0, z);
        road.SetRotation(90, rotationY, 0);
        // Road areas are set only after scale, position and rotation, so they are set on the
        // tile's final placement.
        road.SetRoadAreas();
        return road;
    }

    [Fact]
    public void HitTestFindsTheRoadOfAStraightAndACurveTileAndGrassBesideIt()
    {
        Model straight = CreateRoad("road1", "images/road", 2000, 4000, 90);
        // A road hit returns the tile itself as its Model, while a grass hit returns no model at
        // all.
        Assert.Equal(HitTestResultType.Road, straight.HitTest(2900, 0, 4100).Type);
        Assert.Same(straight, straight.HitTest(2900, 0, 4100).Model);
        Assert.Equal(HitTestResultType.Grass, straight.HitTest(2000, 0, 4600).Type);
        Assert.Null(straight.HitTest(2000, 0, 4600).Model);

        // the curve joins the tile's -Z and +X edges; its inner corner is grass
        Model curve = CreateRoad("road2", "images/road2", 0, 0, 0);
        Assert.Equal(HitTestResultType.Road, curve.HitTest(293, 0, -293).Type);
        Assert.Equal(HitTestResultType.Road, curve.HitTest(900, 0, 0).Type);
        Assert.Equal(HitTestResultType.Grass, curve.HitTest(800, 0, -800).Type);
        // This point lies in the corner opposite the arc, so it is grass as well.
        Assert.Equal(HitTestResultType.Grass, curve.HitTest(-700, 0, 700).Type);
    }

    [Fact]
    public void ComputerCarTurnsTowardItsNextPointmarkAndReachesIt()
    {
        // Stage's size and camera are statics, so they stay set for every later test in the same
        // process.
        Stage.Dimensions = new Size(720, 480);
        Stage.Camera = new Camera(new Vector3(0, 100, -500), new Vector3());
        CpuPlayer car = new CpuPlayer(new Model(0, "car2", new MipMap("images/none", ".png", 16, 10, 10, 1, 1), true, 0, true));
        car.IsRacing = true;
        Pathway pathway = new Pathway(0);
        pathway.Add(new Pointmark() { Index = 0, X = 0, Z = 0 });
        pathway.Add(new Pointmark() { Index = 1, X = 1000, Z = 0 });
        pathway.Add(new Pointmark() { Index = 2, X = 1000, Z = 1000 });
        car.SetPathway(pathway, 0, 1);

        // The loop is capped at 300 ticks, so a car that never arrives fails the test instead of
        // hanging, and it stops as soon as PathwayIndex reaches 2.
        for (int tick = 0; tick < 300 && car.PathwayIndex < 2; tick++)
        {
            car.Model.Update();
            car.Update();
        }
        Assert.Equal(2, car.PathwayIndex);
        Assert.InRange(car.X, 970, 1030);
        // The heading must be within 10 degrees of 270 once the car has turned toward pointmark 2
        // at (1000, 1000).
        Assert.InRange(Common.CalculateDifferenceBetweenAngles(270, car.Model.RotateY), -10, 10);
    }
}
