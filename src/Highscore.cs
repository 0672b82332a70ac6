using System;

namespace Soccer_World_Cup
{
    /// <summary>
    /// One row of a high-score table: Score is a lap time, Level the track.
    /// </summary>
    public class Highscore
    {
        #region Properties

        public string Username { get; set; }
        public DateTime Date { get; set; }
        public int Score { get; set; }
        public int Level { get; set; }
        #endregion
    }
}
