/*
 * Keeps an ordered list of Pointmark entries together with an integer ID that the constructor
 * sets.
 */
namespace Soccer_World_Cup.Components
{
    using System.Collections.Generic;

    public class Pathway : List<Pointmark>
    {
        #region Properties

        public int ID { get; set; }
        #endregion

        #region Initialization

        public Pathway( int id )
        {
            ID = id;
        }
        #endregion
    }
}
