/*
 * Describes one race track as a plain data record that its constructor fills. No method here reads
 * or checks the values, so callers must supply consistent ones.
 */
using System.Windows;
using System.Windows.Media;

namespace Soccer_World_Cup.Components
{
    public class Track
    {
        #region Properties

        public int Number { get; set; }
        public string DisplayName { get; set; }
        public int LapTotal { get; set; }
        public int StartCheckpoint1 { get; set; }
        public int StartCheckpoint2 { get; set; }
        public int StartCheckpoint3 { get; set; }
        public int StartCheckpoint4 { get; set; }
        public int StartCheckpoint5 { get; set; }
        public int StartCheckpoint6 { get; set; }
        public int RoadTileCount { get; set; }
        public int FirstRoadTileID { get; set; }
        public int LastRoadTileID { get; set; }
        /// <summary>
        /// Model.HitTest reports Grass on its own for points off every road polygon; this is a
        /// separate per-track HitTestResultType kept alongside the other settings.
        /// </summary>
        public HitTestResultType NonRoadType { get; set; }
        public double SkyY { get; set; }
        public string SkyURL { get; set; }
        public string Sky2URL { get; set; }
        public double SkyWidth { get; set; }
        public double SkyHeight { get; set; }
        public Color BackgroundColor { get; set; }
        /// <summary>
        /// Not a constructor parameter; it starts at 0, and any total must be assigned after
        /// construction.
        /// </summary>
        public int TotalTextureBytes { get; set; }
        #endregion

        #region Initialization

        /// <summary>
        /// Every argument is stored exactly as given, with no validation. For example, a
        /// firstRoadTileID above lastRoadTileID is accepted, and RoadTileCount is not derived from
        /// that range.
        /// </summary>
        public Track(int number, string name, int lapTotal, int startCheckpoint1, int startCheckpoint2, int startCheckpoint3, int startCheckpoint4, int startCheckpoint5, int startCheckpoint6,
            int roadTileCount, int firstRoadTileID, int lastRoadTileID, HitTestResultType nonRoadType, double skyY, string skyURL, string sky2URL, double skyWidth, double skyHeight, Color backgroundColor)
        {
            Number = number;
            DisplayName = name;
            LapTotal = lapTotal;
            StartCheckpoint1 = startCheckpoint1;
            StartCheckpoint2 = startCheckpoint2;
            StartCheckpoint3 = startCheckpoint3;
            StartCheckpoint4 = startCheckpoint4;
            StartCheckpoint5 = startCheckpoint5;
            StartCheckpoint6 = startCheckpoint6;
            RoadTileCount = roadTileCount;
            FirstRoadTileID = firstRoadTileID;
            LastRoadTileID = lastRoadTileID;
            NonRoadType = nonRoadType;
            // The sky settings are only stored, not loaded here: the URLs stay strings, and the
            // width, height and vertical position remain raw numbers.
            SkyURL = skyURL;
            Sky2URL = sky2URL;
            SkyY = skyY;
            BackgroundColor = backgroundColor;
            TotalTextureBytes = 0;
            SkyWidth = skyWidth;
            SkyHeight = skyHeight;
        }
        #endregion
    }
}
