using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Soccer_World_Cup.Components;

namespace Soccer_World_Cup
{
    /// <summary>
    /// The front screen's lap-time table for one track, with buttons that step to the previous and next
    /// track (wrapping at the ends) and raise ChangeHighscores.
    /// </summary>
    public class Highscores : UserControl
    {
        #region Properties

        public int TrackNumber { get; set; }
        #endregion

        public event EventHandler ChangeHighscores;

        public void Build(int trackNumber, string title, List<Highscore> highscores)
        {
            TrackNumber = trackNumber;
            StackPanel table = new StackPanel();

            StackPanel header = new StackPanel() { Orientation = Orientation.Horizontal };
            Button previous = new Button() { Name = "highscoresPrevious", Content = "<" };
            previous.Click += new RoutedEventHandler(previous_Click);
            Button next = new Button() { Name = "highscoresNext", Content = ">" };
            next.Click += new RoutedEventHandler(next_Click);
            header.Children.Add(previous);
            header.Children.Add(CreateCell("highscoresTitle", title, 200));
            header.Children.Add(next);
            table.Children.Add(header);

            for (int i = 0; i < highscores.Count; i++)
            {
                StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal };
                row.Children.Add(CreateCell(null, (i + 1).ToString(), 30));
                row.Children.Add(CreateCell(null, highscores[i].Username, 120));
                row.Children.Add(CreateCell(null, Common.ConvertMSToLapTime(highscores[i].Score), 70));
                row.Children.Add(CreateCell(null, highscores[i].Date.ToString("dd/MM/yyyy"), 80));
                table.Children.Add(row);
            }
            this.Content = table;
        }

        private TextBlock CreateCell(string name, string text, double width)
        {
            return new TextBlock() { Name = name, Text = text, Width = width, FontFamily = new FontFamily("Arial"), FontSize = 12, Foreground = new SolidColorBrush(Colors.White) };
        }

        private void Step(int direction)
        {
            int count = Common.Tracks.Count;
            TrackNumber = (TrackNumber + direction + count) % count;
            if (ChangeHighscores != null) ChangeHighscores(this, EventArgs.Empty);
        }

        private void previous_Click(object sender, RoutedEventArgs e)
        {
            Step(-1);
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            Step(1);
        }
    }
}
