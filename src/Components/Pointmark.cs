namespace Soccer_World_Cup.Components
{
    /// <summary>
    /// A point of a pathway; Index is its place in the pathway's order.
    /// </summary>
    public class Pointmark
    {
        #region Properties

        public int ID { get; set; }
        public int PathwayID { get; set; }
        public int Index { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        #endregion
    }
}
