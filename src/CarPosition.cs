using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Soccer_World_Cup
{
    /// <summary>
    /// A row of the finish screen's points table: car, rank, name and points, the player's row marked.
    /// </summary>
    public class CarPosition : StackPanel
    {
        public void Set(WriteableBitmap carImage, string rank, string name, int points, bool isPlayer)
        {
            Brush brush = new SolidColorBrush(isPlayer ? Colors.Yellow : Colors.White);
            this.Orientation = Orientation.Horizontal;
            this.Children.Clear();
            this.Children.Add(new Image() { Source = carImage, Width = 60, Height = 36 });
            this.Children.Add(new TextBlock() { Text = rank, Width = 40, Foreground = brush });
            this.Children.Add(new TextBlock() { Text = name, Width = 120, Foreground = brush });
            this.Children.Add(new TextBlock() { Text = points.ToString(), Width = 40, Foreground = brush });
        }
    }
}
