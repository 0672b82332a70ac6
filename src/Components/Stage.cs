/*
 * Holds the shared camera, screen size and mode flags that Model.Update reads. The static
 * constructor starts each flag false, and Camera stays unset until a caller assigns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Soccer_World_Cup.Components
{
    public static class Stage
    {
        #region Properties

        public static Camera Camera { get; set; }
        public static bool EditMode { get; set; }
        public static bool BrowseMode { get; set; }
        public static Size Dimensions { get; set; }
        public static bool Enable60fps { get; set; }

        #endregion

        #region Initialization

        static Stage()
        {
            EditMode = false;
            BrowseMode = false;
            Enable60fps = false;
        }
        #endregion
    }
}
