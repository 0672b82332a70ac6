using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Soccer_World_Cup.Components
{
    /// <summary>
    /// A canvas of stacked images where only one is meant to be visible at a time;
    /// CurrentVisibleIndex records which one.
    /// </summary>
    public class MipMap : Canvas
    {
        #region Properties

        public int CurrentVisibleIndex { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Loads files named baseName_1 through baseName_levels, with the numbers starting from 1.
        /// All images get the same size, and only the first starts visible.
        /// </summary>
        public MipMap( string baseName, string extension, int levels, double width, double height, double scaleX, double scaleY )
        {
            Image image = null;

            for ( int i = 0; i < levels; i++ )
            {
                string name = baseName + "_" + ( i + 1 ) + extension;

                image = new Image();
                image.Source = new BitmapImage( new Uri( name, UriKind.Relative ) );
                image.Width = width;
                image.Height = height;
                image.Visibility = Visibility.Collapsed;

                // A render transform is added only when a scale other than 1 is asked for.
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

            Width = width;
            Height = height;
            CurrentVisibleIndex = 0;
        }
        /// <summary>
        /// Holds one image from the car image table, looked up by color and name; the other views
        /// must be added with AddImage2 before ShowVersion is used.
        /// </summary>
        public MipMap( string color, string baseName, double width, double height )
        {
            Image image = null;
            {
                image = new Image() { Source = Common.CarImages[color][baseName], Width = width, Height = height };

                // Add child
                Children.Add( image );

                image.Visibility = Visibility.Visible;
            }

            Width = width;
            Height = height;
            CurrentVisibleIndex = 0;
        }
        /// <summary>
        /// Added images start hidden and take the next index in Children, so the order of calls
        /// sets each view's version number.
        /// </summary>
        public void AddImage( string imageName, double width, double height )
        {
            Image image = null;

            image = new Image();
            image.Source = new BitmapImage( new Uri( imageName, UriKind.Relative ) );
            image.Width = width;
            image.Height = height;
            image.Visibility = Visibility.Collapsed;

            // Add child
            Children.Add( image );
        }
        public void AddImage2( string color, string imageName, double width, double height )
        {
            Image image = null;

            image = new Image();
            image.Source = Common.CarImages[color][imageName];
            image.Width = width;
            image.Height = height;
            image.Visibility = Visibility.Collapsed;

            // Add child
            Children.Add( image );
        }
        /// <summary>
        /// Needs at least 16 children, since all of indexes 0 to 15 are touched; fewer children
        /// make this throw. When the version is already current, nothing is changed and the image
        /// is just returned.
        /// </summary>
        public Image ShowVersion( int version )
        {
            if ( CurrentVisibleIndex != version )
            {
                if ( version != 0 )
                    ( (Image) Children[0] ).Visibility = Visibility.Collapsed;
                if ( version != 1 )
                    ( (Image) Children[1] ).Visibility = Visibility.Collapsed;
                if ( version != 2 )
                    ( (Image) Children[2] ).Visibility = Visibility.Collapsed;
                if ( version != 3 )
                    ( (Image) Children[3] ).Visibility = Visibility.Collapsed;
                if ( version != 4 )
                    ( (Image) Children[4] ).Visibility = Visibility.Collapsed;
                if ( version != 5 )
                    ( (Image) Children[5] ).Visibility = Visibility.Collapsed;
                if ( version != 6 )
                    ( (Image) Children[6] ).Visibility = Visibility.Collapsed;
                if ( version != 7 )
                    ( (Image) Children[7] ).Visibility = Visibility.Collapsed;
                if ( version != 8 )
                    ( (Image) Children[8] ).Visibility = Visibility.Collapsed;
                if ( version != 9 )
                    ( (Image) Children[9] ).Visibility = Visibility.Collapsed;
                if ( version != 10 )
                    ( (Image) Children[10] ).Visibility = Visibility.Collapsed;
                if ( version != 11 )
                    ( (Image) Children[11] ).Visibility = Visibility.Collapsed;
                if ( version != 12 )
                    ( (Image) Children[12] ).Visibility = Visibility.Collapsed;
                if ( version != 13 )
                    ( (Image) Children[13] ).Visibility = Visibility.Collapsed;
                if ( version != 14 )
                    ( (Image) Children[14] ).Visibility = Visibility.Collapsed;
                if ( version != 15 )
                    ( (Image) Children[15] ).Visibility = Visibility.Collapsed;

                ( (Image) Children[version] ).Visibility = Visibility.Visible;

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
            if ( CurrentVisibleIndex != 1 )
            {
                ( (Image) Children[CurrentVisibleIndex] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[0] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[2] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[1] ).Visibility = Visibility.Visible;
                CurrentVisibleIndex = 1;
            }
        }
        public void ShowRight()
        {
            if ( CurrentVisibleIndex != 2 )
            {
                ( (Image) Children[CurrentVisibleIndex] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[0] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[1] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[2] ).Visibility = Visibility.Visible;
                CurrentVisibleIndex = 2;
            }
        }
        public void ShowForward()
        {
            if ( CurrentVisibleIndex != 0 )
            {
                ( (Image) Children[CurrentVisibleIndex] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[1] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[2] ).Visibility = Visibility.Collapsed;
                ( (Image) Children[0] ).Visibility = Visibility.Visible;
                CurrentVisibleIndex = 0;
            }
        }
        public void Update( double zDist )
        {

        }
        #endregion
    }
}
