using System;

namespace Soccer_World_Cup.Components
{
    public delegate void GameVisualEventHandler(object sender, GameVisualEventArgs e);

    /// <summary>
    /// A proposed move; a listener cancels it, and with ForceStop also stops the mover.
    /// </summary>
    public class GameVisualEventArgs : EventArgs
    {
        public Vector3 NewPosition { get; set; }
        public bool Cancel { get; set; }
        public bool ForceStop { get; set; }
    }

    public enum HitTestResultType
    {
        None,
        Grass,
        Road
    }

    /// <summary>
    /// A point of a pathway; Index is its place in the pathway's order.
    /// </summary>
    public class Pointmark
    {
        public int ID { get; set; }
        public int PathwayID { get; set; }
        public int Index { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// The game's menu button.
    /// </summary>
    public class MyButton : System.Windows.Controls.Button
    {
    }
}
