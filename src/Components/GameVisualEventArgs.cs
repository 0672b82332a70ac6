using System;

namespace Soccer_World_Cup.Components
{
    public delegate void GameVisualEventHandler(object sender, GameVisualEventArgs e);

    /// <summary>
    /// A proposed move; a listener cancels it, and with ForceStop also stops the mover.
    /// </summary>
    public class GameVisualEventArgs : EventArgs
    {
        #region Properties

        public Vector3 NewPosition { get; set; }
        public bool Cancel { get; set; }
        public bool ForceStop { get; set; }
        #endregion
    }
}
