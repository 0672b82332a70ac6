using System;

namespace Soccer_World_Cup
{
    public enum GameModes
    {
        GP,
        Practice
    }

    public enum MusicState
    {
        Playing,
        FadingIn,
        FadingOut,
        Stopped
    }

    /// <summary>
    /// One row of a high-score table: Score is a lap time, Level the track.
    /// </summary>
    public class Highscore
    {
        public string Username { get; set; }
        public DateTime Date { get; set; }
        public int Score { get; set; }
        public int Level { get; set; }
    }
}
