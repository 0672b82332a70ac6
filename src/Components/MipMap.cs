/*
 * Stacks several same-size Image children on one Canvas so that a sprite can switch between views
 * of itself by changing which child is visible. Images come either from relative-URI files named
 * with a numbered suffix or from the shared Common.CarImages table. Further views are appended
 * collapsed with AddImage or AddCarImage, so a view's child index is the order in which it was
 * added. ShowVersion, ShowLeft, ShowRight and ShowForward collapse the views in use and reveal the
 * requested one. They record its index in CurrentVisibleIndex, which they read first to do nothing
 * when that view is already shown. Model.Update calls ShowVersion with an index chosen from the
 * camera angle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Soccer_World_Cup.Components
{
    public class MipMap : Canvas
    {
        #region Properties

        public int CurrentVisibleIndex { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Builds levels images named baseName, an underscore, the 1-based level and extension; for
        /// example "car", ".png" and 3 give car_1.png, car_2.png and car_3.png at child indexes 0,
        /// 1 and 2. With levels 0 no child is added, yet CurrentVisibleIndex is still set to 0.
        /// </summary>
        public MipMap( string baseName, string extension, int levels, double width, double height, double scaleX, double scaleY )
        {
            for ( int i = 0; i < levels; i++ )
            {
                string name = baseName + "_" + ( i + 1 ) + extension;

                Image image = new Image();
                image.Source = new BitmapImage( new Uri( name, UriKind.Relative ) );
                image.Width = width;
                image.Height = height;
                image.Visibility = Visibility.Collapsed;

                // A ScaleTransform is attached only when a factor differs from 1. With no
                // RenderTransformOrigin set, it scales about the image's top-left corner.
                if ( scaleX != 1f || scaleY != 1f )
                {
                    image.RenderTransform = new ScaleTransform() { ScaleX = scaleX, ScaleY = scaleY };
                }

                // Add child
                Children.Add( image );

                // Show first child by default
                if ( i == 0 )
                {
                    image.Visibility = Visibility.Visible;
                }
            }

            // The canvas takes the unscaled width and height, so its layout size ignores any
            // ScaleTransform applied to the images.
            Width = width;
            Height = height;
            CurrentVisibleIndex = 0;
        }
        /// <summary>
        /// Holds one image from the car image table, looked up by color and name; the other views
        /// must be added with AddCarImage before ShowVersion is used.
        /// </summary>
        public MipMap( string color, string baseName, double width, double height )
        {
            Image image = new Image() { Source = Common.CarImages[color][baseName], Width = width, Height = height };

            // Add child
            Children.Add( image );

            image.Visibility = Visibility.Visible;

            Width = width;
            Height = height;
            CurrentVisibleIndex = 0;
        }
        /// <summary>
        /// Appends a collapsed image at the next child index; after the single-image constructor,
        /// the first AddImage lands at index 1 and the next at index 2.
        /// </summary>
        public void AddImage( string imageName, double width, double height )
        {
            Image image = new Image();
            image.Source = new BitmapImage( new Uri( imageName, UriKind.Relative ) );
            image.Width = width;
            image.Height = height;
            image.Visibility = Visibility.Collapsed;

            // Add child
            Children.Add( image );
        }
        /// <summary>
        /// Same as AddImage, but takes the source from Common.CarImages by color and name instead
        /// of loading a file.
        /// </summary>
        public void AddCarImage( string color, string imageName, double width, double height )
        {
            Image image = new Image();
            image.Source = Common.CarImages[color][imageName];
            image.Width = width;
            image.Height = height;
            image.Visibility = Visibility.Collapsed;

            // Add child
            Children.Add( image );
        }
        /// <summary>
        /// Collapses each of children 0 to 15 except version, then shows version, so the canvas
        /// needs sixteen children before a version other than the current one is requested. For
        /// example, with current 0 and version 3, children 0 to 2 and 4 to 15 are hidden and child
        /// 3 is shown. When version already equals CurrentVisibleIndex, nothing changes and that
        /// child is returned as it is. The child comes back cast with as, so Model.Update can read
        /// its size.
        /// </summary>
        public Image ShowVersion( int version )
        {
            if ( CurrentVisibleIndex != version )
            {
                if ( version != 0 )
                    Children[0].Visibility = Visibility.Collapsed;
                if ( version != 1 )
                    Children[1].Visibility = Visibility.Collapsed;
                if ( version != 2 )
                    Children[2].Visibility = Visibility.Collapsed;
                if ( version != 3 )
                    Children[3].Visibility = Visibility.Collapsed;
                if ( version != 4 )
                    Children[4].Visibility = Visibility.Collapsed;
                if ( version != 5 )
                    Children[5].Visibility = Visibility.Collapsed;
                if ( version != 6 )
                    Children[6].Visibility = Visibility.Collapsed;
                if ( version != 7 )
                    Children[7].Visibility = Visibility.Collapsed;
                if ( version != 8 )
                    Children[8].Visibility = Visibility.Collapsed;
                if ( version != 9 )
                    Children[9].Visibility = Visibility.Collapsed;
                if ( version != 10 )
                    Children[10].Visibility = Visibility.Collapsed;
                if ( version != 11 )
                    Children[11].Visibility = Visibility.Collapsed;
                if ( version != 12 )
                    Children[12].Visibility = Visibility.Collapsed;
                if ( version != 13 )
                    Children[13].Visibility = Visibility.Collapsed;
                if ( version != 14 )
                    Children[14].Visibility = Visibility.Collapsed;
                if ( version != 15 )
                    Children[15].Visibility = Visibility.Collapsed;

                Children[version].Visibility = Visibility.Visible;

                CurrentVisibleIndex = version;
            }

            return Children[version] as Image;
        }
        /// <summary>
        /// These three helpers also hide the version shown before, which may be one above the
        /// first three.
        /// </summary>
        public void ShowLeft()
        {
            // Example: with CurrentVisibleIndex 7, children 7, 0 and 2 are collapsed and child 1
            // is shown, leaving only child 1 visible; at least three children must exist.
            if ( CurrentVisibleIndex != 1 )
            {
                Children[CurrentVisibleIndex].Visibility = Visibility.Collapsed;
                Children[0].Visibility = Visibility.Collapsed;
                Children[2].Visibility = Visibility.Collapsed;
                Children[1].Visibility = Visibility.Visible;
                CurrentVisibleIndex = 1;
            }
        }
        /// <summary>
        /// Mirrors ShowLeft, but leaves child 2 as the only visible view among the current one and
        /// the first three.
        /// </summary>
        public void ShowRight()
        {
            if ( CurrentVisibleIndex != 2 )
            {
                Children[CurrentVisibleIndex].Visibility = Visibility.Collapsed;
                Children[0].Visibility = Visibility.Collapsed;
                Children[1].Visibility = Visibility.Collapsed;
                Children[2].Visibility = Visibility.Visible;
                CurrentVisibleIndex = 2;
            }
        }
        /// <summary>
        /// Returns to child 0 after hiding the current view and children 1 and 2; it does nothing
        /// when child 0 is already current.
        /// </summary>
        public void ShowForward()
        {
            if ( CurrentVisibleIndex != 0 )
            {
                Children[CurrentVisibleIndex].Visibility = Visibility.Collapsed;
                Children[1].Visibility = Visibility.Collapsed;
                Children[2].Visibility = Visibility.Collapsed;
                Children[0].Visibility = Visibility.Visible;
                CurrentVisibleIndex = 0;
            }
        }
        public void Update( double zDist )
        {

        }
        #endregion
    }
}
