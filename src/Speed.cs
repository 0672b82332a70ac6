using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Soccer_World_Cup
{
    /// <summary>
    /// The speed gauge: a bar that fills with the fraction of top speed, and the speed in km/h.
    /// </summary>
    public class Speed : UserControl
    {
        private const double TopSpeedKmh = 200;
        private const double BarWidth = 100;
        private Grid _bar = new Grid() { Height = 8, Width = 0, HorizontalAlignment = HorizontalAlignment.Left, Background = new SolidColorBrush(Colors.Yellow) };
        private TextBlock _text = new TextBlock() { Name = "speedText", FontFamily = new FontFamily("Arial"), FontSize = 14, Foreground = new SolidColorBrush(Colors.White) };

        public Speed()
        {
            StackPanel panel = new StackPanel() { Width = BarWidth };
            panel.Children.Add(_text);
            panel.Children.Add(_bar);
            this.Content = panel;
            UpdateSpeed(0);
        }

        public void UpdateSpeed(double fraction)
        {
            fraction = Math.Abs(fraction);
            _bar.Width = Math.Min(fraction, 1) * BarWidth;
            _text.Text = ((int)(fraction * TopSpeedKmh)).ToString() + " km/h";
        }
    }
}
