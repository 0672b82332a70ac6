/*
 * Runs a racing game page and a track editor from one control. A 28 ms storyboard calls Update on
 * every tick. Update reads the keyboard, moves models and players, reorders the field by distance,
 * counts down the start lights and fades music. StartRace builds one human and five CPU players,
 * then SetupTrack loads a track's XML through Load. Load fills the shared model, ground and
 * pathway collections that the movement callback _player_CanPlayerMove hit-tests against.
 * RaceFinished awards points and either moves on to the next track or ends the series, posting lap
 * times to a web service whose reply also rebuilds the highscore table, while in edit mode Load,
 * CreateModel and Serialize form a round trip for hand-placed models.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using Liquid;
using Liquid.Components;
using Soccer_World_Cup.Components;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace Soccer_World_Cup
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Every model that gets updated each tick and drawn in GameModels. Load seeds it with the
        /// players' car models before adding the track's models, so cars are updated and drawn
        /// alongside scenery.
        /// </summary>
        List<Model> _models = new List<Model>();
        /// <summary>
        /// The subset of models flagged IsGround (the road tiles). GetModelAtPoint searches only
        /// this list, so anything outside it is invisible to driving hit tests.
        /// </summary>
        List<Model> _groundModels = new List<Model>();
        /// <summary>
        /// The racers for the current race. SetupTrack sorts them by Index; during the race
        /// UpdateOrdering re-sorts them by distance, so their order is the live race order.
        /// </summary>
        List<Player> _players = new List<Player>();
        /// <summary>
        /// Holds the same players as _players for the whole series but keeps its own order.
        /// RaceFinished sorts it by accumulated points for the standings table.
        /// </summary>
        List<Player> _playerRanks = new List<Player>();
        /// <summary>
        /// The model picked in the editor. It is drawn at 0.7 opacity while selected, and every
        /// edit button and text box acts on it.
        /// </summary>
        Model _selected;
        Player _player;
        /// <summary>
        /// Pathways keyed by the PathwayID read from Pointmark elements. Start positions use
        /// pathway 0, and GetPointmarkByID searches only pathway 0.
        /// </summary>
        Dictionary<int, Pathway> _paths = new Dictionary<int, Pathway>();
        Track _track;
        public List<Track> _tracks = new List<Track>();
        List<Highscore> _highscores = new List<Highscore>();
        /// <summary>
        /// Countdown in update ticks for the start lights. SetupTrack sets it to 200, Update reacts
        /// at 85, 30 and 0, and zero means no countdown is running.
        /// </summary>
        int _raceStartTimer;
        GameModes _mode;
        Highscores highscoresTable;
        /// <summary>
        /// Track index (0-based) whose highscores were last requested or drawn.
        /// </summary>
        int _currentHighscoreTrackNumber;
        /// <summary>
        /// Set by StartDemo. It makes SetupTrack skip grid placement and the start lights.
        /// </summary>
        bool _demo;
        Storyboard _timer;
        Storyboard _lapTimer;
        /// <summary>
        /// Index into _tracks of the track shown in the practice map carousel. It changes only when
        /// a slide animation finishes.
        /// </summary>
        int _selectedMap;
        /// <summary>
        /// Carousel state. _mapMoveX is the strip's current left offset, _mapMoveDirection is -1, 0
        /// or +1 while sliding, and _mapMoveStopX is the offset where the current slide ends.
        /// </summary>
        double _mapMoveX;
        double _mapMoveDirection;
        double _mapMoveStopX;
        /// <summary>
        /// Game music volume as it stood at construction. It is the ceiling for the game music
        /// fade-in and the level the front music is restored to.
        /// </summary>
        double _defaultVolume;
        /// <summary>
        /// Tick counters for the three music fades. UpdateMusic decrements each one while its state
        /// is fading.
        /// </summary>
        int _fadeoutTimer;
        int _gameMusicFadeinTimer;
        int _frontMusicFadeoutTimer;
        /// <summary>
        /// The game music starts with the enum's default state; the front music starts as Playing
        /// because it starts on MediaOpened.
        /// </summary>
        MusicState _gameMusicState;
        MusicState _frontMusicState = MusicState.Playing;

        /// <summary>
        /// Order matters here: the highscore request, username and instance ID come first, then the
        /// update loop starts. After that the tracks, animation handlers, music sources and
        /// recoloured car bitmaps are set up.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Picks a random track index from 0 to 3 for the first highscore table. The reply
            // arrives later through EndGetHighscores, which draws that table.
            _currentHighscoreTrackNumber = Common.Random.Next(4);
            LoadHighscores(_currentHighscoreTrackNumber);

            // get username
            if (Application.Current.Resources.Contains("un"))
            {
                // The application resource wins over the query string. If the resource exists but
                // is empty, the else-if is skipped and the query string is not read, so the user
                // stays whatever Common.Username already holds.
                if (Application.Current.Resources["un"].ToString().Length > 0)
                {
                    Common.Username = Application.Current.Resources["un"].ToString();
                }
            }
            else if (HtmlPage.Document.QueryString.ContainsKey("u") && HtmlPage.Document.QueryString["u"].Length > 0)
            {
                Common.Username = HtmlPage.Document.QueryString["u"];
            }
            if (Common.Username.Length > 0)
            {
                userLogin.Text = Common.Username;
            }
            else
            {
                userLogin.Text = "Guest";
            }

            // A GUID is created and stored the first time only. Every later session reads the same
            // value back, and RecordGamePlay sends it as instanceID.
            if (StorageHandler.Get(StorageHandler.InstanceIDName) == null)
            {
                StorageHandler.Set(StorageHandler.InstanceIDName, Guid.NewGuid().ToString());
            }
            if (StorageHandler.Get(StorageHandler.InstanceIDName) != null)
            {
                Common.InstanceID = StorageHandler.Get(StorageHandler.InstanceIDName).ToString();
            }

            // Setup starts the 28 ms loop before the tracks exist. Update copes because _player is
            // still null and _raceStartTimer is still zero.
            Setup();
            this.KeyDown += new KeyEventHandler(MainPage_KeyDown);
            this.KeyUp += new KeyEventHandler(MainPage_KeyUp);

            // set up tracks
            _tracks.Add(new Track(1, "Square Park", 3, 14, 0, 3, 4, 7, 8, 16, 1, 16, HitTestResultType.Grass, 0, "sky1.jpg", "sky1.jpg", 2160, 186, Color.FromArgb(255, 91, 91, 90)));
            _tracks.Add(new Track(2, "The Desert", 3, 22, 2, 5, 9, 14, 19, 24, 2, 1, HitTestResultType.Grass, 0, "sky2.jpg", "sky2.jpg", 2160, 186, Color.FromArgb(255, 172, 148, 124)));
            _tracks.Add(new Track(3, "Mountain Raceway", 3, 19, 1, 4, 6, 8, 10, 16, 2, 1, HitTestResultType.Grass, 0, "sky4.jpg", "sky4.jpg", 2160, 186, Color.FromArgb(255, 91, 91, 90)));
            _tracks.Add(new Track(4, "The City", 3, 19, 2, 5, 8, 11, 14, 16, 4, 3, HitTestResultType.Grass, 0, "sky3.png", "sky3.png", 2160, 140, Color.FromArgb(255, 91, 91, 90)));
            _tracks.Add(new Track(5, "Country Retreat", 3, 2, 9, 13, 17, 20, 23, 26, 25, 17, HitTestResultType.Grass, 0, "sky6.jpg", "sky6.jpg", 2160, 186, Color.FromArgb(255, 96, 113, 68)));
            // The five tracks have 1-based Numbers in list order, so _tracks[n] has Number n+1.
            // SetupTrack builds the XML file name from Number, raceContinue_Click indexes with
            // Number, and SaveLapTimes subtracts 1, all relying on that offset.
            Common.Tracks = _tracks;

            // These completion handlers chain the start sequence. The race name fading out shows
            // "Ready", and each "in" fade hides its text once it finishes.
            FadeLightsIn.Completed += new EventHandler(FadeLightsIn_Completed);
            FadeLightsOut.Completed += new EventHandler(FadeLightsOut_Completed);
            FadeRaceNameOut.Completed += new EventHandler(FadeRaceNameOut_Completed);
            FadeReadyIn.Completed += new EventHandler(FadeReadyIn_Completed);
            FadeSetIn.Completed += new EventHandler(FadeSetIn_Completed);
            FadeGoIn.Completed += new EventHandler(FadeGoIn_Completed);

            // Both music sources are absolute URIs under Common.MusicWebsiteURL, so playback needs
            // that host to be reachable.
            ElementGameMusic.Source = new Uri(Common.MusicWebsiteURL + "music/TV15-Sk8Kids-Cobb.mp3", UriKind.Absolute);
            ElementGameMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);

            ElementFrontMusic.Source = new Uri(Common.MusicWebsiteURL + "music/U014-OnceItStarts-DiFelice.mp3", UriKind.Absolute);
            // Both players share one MediaEnded handler. It restarts whichever element raised the
            // event, so each track loops on its own.
            ElementFrontMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);
            ElementFrontMusic.MediaOpened += new RoutedEventHandler(ElementFrontMusic_MediaOpened);

            // Both dialogs get the same styled "OK" text from CreateDialogButtonContent in place
            // of plain string content.
            practiceDialog.OkButtonContent = CreateDialogButtonContent("OK");
            ElementRaceFinishPopup.OkButtonContent = CreateDialogButtonContent("OK");

            // browse mode?
            if (Stage.BrowseMode)
            {
                ElementLapNumber.Visibility = Visibility.Collapsed;
                ElementPosition.Visibility = Visibility.Collapsed;
                ElementLapTimes.Visibility = Visibility.Collapsed;
                stats.Visibility = Visibility.Collapsed;
            }

            // hide menu?
            if (!Stage.EditMode)
            {
                ElementEdit.Visibility = Visibility.Collapsed;
            }
            // Read before any fade changes the volume. SetupTrack later zeroes the game music
            // volume for its fade-in, and this value is the target it climbs back to.
            _defaultVolume = ElementGameMusic.Volume;

            SetupCarImages();
        }

        /// <summary>
        /// Prepares the lookup Common.CarImages["colour"]["frame"] that car MipMaps draw from. It
        /// adds an empty dictionary per colour, then starts loading 16 frames: one back, seven
        /// back-left, seven back-right and one front. The dictionaries stay empty until each
        /// frame's ImageOpened fires, so they fill in asynchronously.
        /// </summary>
        private void SetupCarImages()
        {
            Common.CarImages.Add("red", new Dictionary<string, WriteableBitmap>());
            Common.CarImages.Add("yellow", new Dictionary<string, WriteableBitmap>());
            Common.CarImages.Add("green", new Dictionary<string, WriteableBitmap>());
            Common.CarImages.Add("magenta", new Dictionary<string, WriteableBitmap>());
            Common.CarImages.Add("blue", new Dictionary<string, WriteableBitmap>());
            Common.CarImages.Add("white", new Dictionary<string, WriteableBitmap>());

            CreateCarImage("car3back_1");

            CreateCarImage("car3backleft_1");
            CreateCarImage("car3backleft_2");
            CreateCarImage("car3backleft_3");
            CreateCarImage("car3backleft_4");
            CreateCarImage("car3backleft_5");
            CreateCarImage("car3backleft_6");
            CreateCarImage("car3backleft_7");

            CreateCarImage("car3backright_1");
            CreateCarImage("car3backright_2");
            CreateCarImage("car3backright_3");
            CreateCarImage("car3backright_4");
            CreateCarImage("car3backright_5");
            CreateCarImage("car3backright_6");
            CreateCarImage("car3backright_7");

            CreateCarImage("car3front_1");
        }

        /// <summary>
        /// Builds a hidden Image for one frame and puts it in the visual tree under
        /// ElementHiddenRenderer so the bitmap actually loads. Tag carries the frame name, which
        /// image_ImageOpened uses as the dictionary key.
        /// </summary>
        private Image CreateCarImage(string name)
        {
            Image image = new Image();
            image.Source = new BitmapImage(new Uri("images/" + name + ".png", UriKind.Relative));
            image.ImageOpened += new EventHandler<RoutedEventArgs>(image_ImageOpened);
            image.Tag = name;
            ElementHiddenRenderer.Children.Add(image);
            return image;
        }

        /// <summary>
        /// Runs once per frame after its PNG decodes. It snapshots the rendered Image into a
        /// WriteableBitmap, stores it unchanged under "red" and stores five recoloured copies under
        /// the other colours, keyed by the frame name. A frame that opens twice would throw on the
        /// duplicate dictionary key.
        /// </summary>
        void image_ImageOpened(object sender, RoutedEventArgs e)
        {
            Image image = (Image)sender;
            WriteableBitmap writableBitmap = new WriteableBitmap(image, null);
            Common.CarImages["red"].Add(image.Tag.ToString(), writableBitmap);
            Common.CarImages["yellow"].Add(image.Tag.ToString(), CreateColoredImage(writableBitmap, Colors.Yellow));
            Common.CarImages["green"].Add(image.Tag.ToString(), CreateColoredImage(writableBitmap, Colors.Green));
            Common.CarImages["magenta"].Add(image.Tag.ToString(), CreateColoredImage(writableBitmap, Colors.Magenta));
            Common.CarImages["blue"].Add(image.Tag.ToString(), CreateColoredImage(writableBitmap, Colors.Blue));
            Common.CarImages["white"].Add(image.Tag.ToString(), CreateColoredImage(writableBitmap, Colors.White));
        }

        /// <summary>
        /// Makes a same-sized copy of a red car bitmap, recolouring only pixels whose red channel
        /// beats both green and blue by more than 30. All other pixels, including grey, black,
        /// white and transparent ones, are copied unchanged with their alpha kept.
        /// </summary>
        private WriteableBitmap CreateColoredImage(WriteableBitmap redSource, Color newColor)
        {
            WriteableBitmap colored = new WriteableBitmap(redSource.PixelWidth, redSource.PixelHeight);
            int alpha;
            int red;
            int green;
            int blue;
            int newRed;
            int newGreen;
            int newBlue;
            int color;

            for (int i = 0; i < redSource.Pixels.Length; i++)
            {
                // Unpacks a 32-bit ARGB pixel into channels by shifting and masking. For example,
                // 0xFFC82828 gives alpha 255, red 200, green 40 and blue 40; that pixel passes the
                // red-dominance test because 200 > 70.
                red = (redSource.Pixels[i] >> 16) & 0xFF;
                green = (redSource.Pixels[i] >> 8) & 0xFF;
                blue = (redSource.Pixels[i]) & 0xFF;
                alpha = (redSource.Pixels[i] >> 24) & 0xFF;

                // if red is the primary color, convert to secondary color
                if (red > green + 30 && red > blue + 30)
                {
                    // Yellow copies red into green. Pixel (200,40,40) becomes (200,200,40).
                    if (newColor == Colors.Yellow)
                    {
                        newRed = red;
                        newGreen = red;
                        newBlue = blue;
                    }
                    else if (newColor == Colors.Green)
                    {
                        // Green moves red into green and lifts the other channels by 32, capped at
                        // 255. Pixel (200,40,40) becomes (72,168,72).
                        newRed = green + 32;
                        if (newRed > 255) newRed = 255;
                        newGreen = red - 32;
                        newBlue = blue + 32;
                        if (newBlue > 255) newBlue = 255;
                    }
                    else if (newColor == Colors.Blue)
                    {
                        // The Blue branch drops red by 64 (floored at 0) and writes that value
                        // into all three channels. Pixel (200,40,40) becomes (136,136,136).
                        red -= 64;
                        if (red < 0) red = 0;
                        newRed = red;
                        newGreen = red;
                        newBlue = red;
                    }
                    else if (newColor == Colors.White)
                    {
                        // White raises red by 32 (capped at 255) and writes it into all three
                        // channels. Pixel (200,40,40) becomes (232,232,232), and a full-red 240
                        // becomes 255.
                        red += 32;
                        if (red > 255) red = 255;

                        newRed = red;
                        newGreen = red;
                        newBlue = red;
                    }
                    else if (newColor == Colors.Magenta)
                    {
                        // Magenta keeps red, copies red into blue and lifts green by 64, capped at
                        // 255. Pixel (200,40,40) becomes (200,104,200).
                        newRed = red;
                        newGreen = green + 64;
                        if (newGreen > 255) newGreen = 255;
                        newBlue = red;
                    }
                    else
                    {
                        // Any colour without its own branch leaves the pixel unchanged, so passing
                        // Colors.Red returns a plain copy.
                        newRed = red;
                        newGreen = green;
                        newBlue = blue;
                    }
                }
                else
                {
                    newRed = red;
                    newGreen = green;
                    newBlue = blue;
                }

                // Repacks the channels in the same ARGB layout. Every channel is already kept
                // within 0–255 by the clamps above, so no channel spills into its neighbour.
                color = (alpha << 24) | (newRed << 16) | (newGreen << 8) | newBlue;
                colored.Pixels[i] = color;
            }

            // Invalidate marks the new bitmap as changed after its Pixels array was written
            // directly.
            colored.Invalidate();

            return colored;
        }

        /// <summary>
        /// Each "Go", "Set" and "Ready" caption is hidden as soon as its fade-in ends, so the three
        /// do not stack up on screen.
        /// </summary>
        void FadeGoIn_Completed(object sender, EventArgs e)
        {
            ElementGo.Visibility = System.Windows.Visibility.Collapsed;
        }

        void FadeSetIn_Completed(object sender, EventArgs e)
        {
            ElementSet.Visibility = System.Windows.Visibility.Collapsed;
        }

        void FadeReadyIn_Completed(object sender, EventArgs e)
        {
            ElementReady.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Starts the "Ready" caption. It resets opacity and scale first, because the storyboard
        /// animates from these values and they hold the end state of the previous race otherwise.
        /// </summary>
        void FadeRaceNameOut_Completed(object sender, EventArgs e)
        {
            ElementRaceTrackName.Visibility = System.Windows.Visibility.Collapsed;
            ElementReady.Visibility = System.Windows.Visibility.Visible;
            ElementReady.Opacity = 0;
            ElementReadyScale.ScaleX = 1;
            ElementReadyScale.ScaleY = 1;
            FadeReadyIn.Begin();
        }

        /// <summary>
        /// Loads the first track with _demo set. SetupTrack then skips grid placement and the start
        /// lights.
        /// </summary>
        private void StartDemo()
        {
            _demo = true;
            SetupTrack(_tracks[0]);
            ElementContentWrapper.Visibility = Visibility.Visible;
        }

        private object CreateDialogButtonContent(string text)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.FontFamily = new FontFamily("Arial");
            textBlock.FontSize = 16;
            textBlock.Foreground = new SolidColorBrush(Colors.White);
            return textBlock;
        }

        /// <summary>
        /// Clears the countdown again once the lights have faded, so Update stops stepping the
        /// start sequence even if the animation finishes early.
        /// </summary>
        void FadeLightsOut_Completed(object sender, EventArgs e)
        {
            ElementLightsGo.Visibility = System.Windows.Visibility.Collapsed;
            _raceStartTimer = 0;
        }

        void FadeLightsIn_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Prepares a race on the given track. It sizes the sky, loads the track XML and places the
        /// grid, resets the lap display, arms the start lights (unless in demo) and begins fading
        /// in the game music. StartRace and raceContinue_Click call it, and it expects _players to
        /// hold six racers when not in edit or demo mode.
        /// </summary>
        private void SetupTrack(Track track)
        {
            _track = track;
            ElementSky1.Width = _track.SkyWidth;
            ElementSky1.Height = _track.SkyHeight;
            ElementSky2.Width = _track.SkyWidth;
            ElementSky2.Height = _track.SkyHeight;
            // Starts the texture budget from the sky image at 4 bytes per pixel, and Load then
            // adds every model. With a 2160×186 sky this starts at 1,607,040 bytes.
            _track.TotalTextureBytes = (int)_track.SkyWidth * (int)_track.SkyHeight * 4;

            Load("Track" + track.Number.ToString() + ".xml");
            // Integer division reports whole kilobytes. The 1,607,040-byte sky alone shows as 1569
            // KB before the models are added.
            stats.Text = (_track.TotalTextureBytes / 1024).ToString() + " KB";
            GameSurface.Background = new SolidColorBrush(_track.BackgroundColor);
            ElementSky1.Source = new BitmapImage(new Uri("images/" + _track.SkyURL, UriKind.Relative));
            ElementSky2.Source = new BitmapImage(new Uri("images/" + _track.Sky2URL, UriKind.Relative));
            Canvas.SetTop(ElementSky1, _track.SkyY);
            Canvas.SetTop(ElementSky2, _track.SkyY);
            // Sorting by Index puts the human (Index 0) first and the CPUs in ascending index
            // order. That fixes which start slot each car gets below.
            _players.Sort(new Comparison<Player>(SortPlayersByIndex));

            if (!Stage.EditMode && !_demo)
            {
                // Each player starts on pathway 0 at the pathway index given by the matching start
                // value. The guard only tests for more than two players but then indexes up to 5,
                // so a field of three to five players would throw here.
                ResetPlayerPosition(_players[0], 0, track.StartCheckpoint1);
                ResetPlayerPosition(_players[1], 0, track.StartCheckpoint2);
                if (_players.Count > 2)
                {
                    ResetPlayerPosition(_players[2], 0, track.StartCheckpoint3);
                    ResetPlayerPosition(_players[3], 0, track.StartCheckpoint4);
                    ResetPlayerPosition(_players[4], 0, track.StartCheckpoint5);
                    ResetPlayerPosition(_players[5], 0, track.StartCheckpoint6);
                }
            }

            // clear current lap times image
            ElementLapTimes.Children.Clear();
            // Called after Load so the label reflects the reset lap number, clamped to at least 1.
            UpdateLapNumber();

            if (!_demo)
            {
                // Shows the red light at zero opacity so FadeLightsIn can bring it up.
                ElementLightsRed.Visibility = Visibility.Visible;
                ElementLightsYellow.Visibility = Visibility.Collapsed;
                ElementLightsGo.Visibility = Visibility.Collapsed;
                ElementLightsRed.Opacity = 0;
                // At 28 ms per tick, 200 ticks is roughly 5.6 s. The yellow light comes at tick 85
                // remaining and the cars are released at 30 remaining.
                _raceStartTimer = 200;
                FadeLightsIn.Begin();

                // Cars stay frozen until the countdown reaches 30, which stops anyone starting
                // early.
                foreach (Player car in _players)
                {
                    car.IsEnabled = false;
                }
            }
            else
            {
                ElementLightsRed.Visibility = Visibility.Collapsed;
                ElementLightsYellow.Visibility = Visibility.Collapsed;
                ElementLightsGo.Visibility = Visibility.Collapsed;
            }

            // The game music starts silent and UpdateMusic raises it by 0.01 per tick for up to
            // 100 ticks, capped at _defaultVolume.
            ElementGameMusic.Volume = 0;
            _gameMusicState = MusicState.FadingIn;
            _gameMusicFadeinTimer = 100;
            Common.PlayMusic(ElementGameMusic);
        }

        private int SortPlayersByIndex(Player a, Player b)
        {
            return a.Index.CompareTo(b.Index);
        }

        /// <summary>
        /// Puts a player back on the grid. It resets state and rotation, then places the car on the
        /// given pathway point. A pathwayID not present in _paths leaves the car reset but
        /// unplaced. CPU players also get lap bookkeeping that lets them count their first crossing
        /// correctly.
        /// </summary>
        private void ResetPlayerPosition(Player player, int pathwayID, int pathwayIndex)
        {
            player.Reset();
            player.Model.SetRotation(0, 0, 0);
            // Compares against the pathway count, not the keys. With only pathway 0 loaded,
            // pathwayID 0 passes and anything from 1 up returns early.
            if (pathwayID >= _paths.Count) return;
            if (player is CpuPlayer)
            {
                ((CpuPlayer)player).SetPathway(_paths[pathwayID], pathwayIndex, 1);
                ((CpuPlayer)player).AlterPathway(_paths[pathwayID], (pathwayIndex + 1 >= _paths[pathwayID].Count) ? 0 : pathwayIndex + 1);
                // Pre-fills the CPU's visited-tile list with IDs 0 to RoadTileCount−1 minus the
                // last tile, and starts it on lap 1. For example, with RoadTileCount 16 the list
                // holds 15 IDs, so touching the last tile and then the first tile moves the CPU to
                // lap 2 in _player_CanPlayerMove.
                for (int i=0; i < _track.RoadTileCount; i++)
                {
                    player.MatchedIDs.Add(i);
                }
                player.MatchedIDs.Remove(_track.LastRoadTileID);
                player.LapNumber = 1;
            }
            else
            {
                // The human gets no lap pre-seeding, so its first pass over the first road tile is
                // counted through the LapNumber == 0 case.
                player.SetPathway(_paths[pathwayID], pathwayIndex);
            }

            player.Model.Update();
            player.Update();
        }

        /// <summary>
        /// Creates the camera-following red car at scale 0.45 with Index 0. The model is built
        /// without adding it to _models, because Load adds every player's model when the track
        /// loads.
        /// </summary>
        private void CreateHumanPlayer(string name, int index)
        {
            Model car = CreateModel(0, "red", "car1", 0, 32, 0, 0, 0, 0, true, false);
            _player = new Player(car);
            _player.CanPlayerMove += new GameVisualEventHandler(_player_CanPlayerMove);
            _player.Index = index;
            _player.Model.ScaleX = 0.45;
            _player.Model.ScaleY = 0.45;
            _player.Model.ScaleZ = 0.45;
            _player.CameraTracking = true;
            _player.DisplayName = name;
            _players.Add(_player);
        }

        /// <summary>
        /// Colour follows the index: 1 blue, 2 green, 3 yellow, 4 white, 5 magenta. Any other
        /// index, including 6 which StartRace can produce, falls back to red.
        /// </summary>
        private void CreateCPUPlayer(int index)
        {
            string color = "red";
            switch (index)
            {
                case 1: color = "blue"; break;
                case 2: color = "green"; break;
                case 3: color = "yellow"; break;
                case 4: color = "white"; break;
                case 5: color = "magenta"; break;
            }
            // CPU cars use the "car2" frame set and, like the human car, are left out of _models
            // until Load adds them.
            Model car = CreateModel(0, color, "car2", 0, 32, 0, 0, 0, 0, true, false);
            CpuPlayer player = new CpuPlayer(car);
            player.Index = index;
            player.Model.ScaleX = 0.45;
            player.Model.ScaleY = 0.45;
            player.Model.ScaleZ = 0.45;
            player.CanPlayerMove += new GameVisualEventHandler(_player_CanPlayerMove);
            player.IsRacing = true;
            player.DisplayName = "COM " + index.ToString();
            _players.Add(player);
            // Owner lets HitTestAgainstCollidables skip this car's own model when checking this
            // player's move.
            car.Owner = player;
            car.CollisionRadius = 100;
            car.CollisionRadiusSmall = 50;
        }

        /// <summary>
        /// Tests the four corners of the source car at its proposed position against each other
        /// car's box. The first hit cancels the move without a forced stop and trades speeds, and
        /// the loop stops there. Front-corner hits cost the source 0.5 speed, and back-corner hits
        /// also call Shunt on the source.
        /// </summary>
        private void CheckForCollisionsWithOtherCars(Player source, GameVisualEventArgs e, Vector3 position)
        {
            double speed;
            foreach (Player testPlayer in _players)
            {
                if (testPlayer != source)
                {
                    if (CheckForCollisionWithCarPoint(testPlayer, position + source.FrontLeft))
                    {
                        e.Cancel = true;
                        e.ForceStop = false;
                        // Front hit: the source takes the other car's speed minus 0.5 and the
                        // other takes the source's old speed, both floored at 0. A source at 10
                        // hitting a car at 6 ends at 5.5, and the other car at 10.
                        speed = source.Speed;
                        source.Speed = testPlayer.Speed - 0.5;
                        testPlayer.Speed = speed;
                        if (source.Speed < 0) source.Speed = 0;
                        if (testPlayer.Speed < 0) testPlayer.Speed = 0;
                        break;
                    }
                    else if (CheckForCollisionWithCarPoint(testPlayer, position + source.FrontRight))
                    {
                        e.Cancel = true;
                        e.ForceStop = false;
                        speed = source.Speed;
                        source.Speed = testPlayer.Speed - 0.5;
                        testPlayer.Speed = speed;
                        if (source.Speed < 0) source.Speed = 0;
                        if (testPlayer.Speed < 0) testPlayer.Speed = 0;
                        break;
                    }
                    else if (CheckForCollisionWithCarPoint(testPlayer, position + source.BackLeft))
                    {
                        e.Cancel = true;
                        e.ForceStop = false;
                        // Rear hit: plain speed swap without the 0.5 penalty, followed by Shunt. A
                        // source at 4 struck from behind by a car at 9 ends at 9, and the other at
                        // 4.
                        speed = source.Speed;
                        source.Speed = testPlayer.Speed;
                        testPlayer.Speed = speed;
                        if (source.Speed < 0) source.Speed = 0;
                        if (testPlayer.Speed < 0) testPlayer.Speed = 0;
                        source.Shunt();
                        break;
                    }
                    else if (CheckForCollisionWithCarPoint(testPlayer, position + source.BackRight))
                    {
                        e.Cancel = true;
                        e.ForceStop = false;
                        speed = source.Speed;
                        source.Speed = testPlayer.Speed;
                        testPlayer.Speed = speed;
                        if (source.Speed < 0) source.Speed = 0;
                        if (testPlayer.Speed < 0) testPlayer.Speed = 0;
                        source.Shunt();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Axis-aligned square test in the X–Z plane of half-size CollisionRadiusSmall around the
        /// other car. Lower edges are inclusive and upper edges exclusive, so with radius 50 at X
        /// 1000, X 950 hits and X 1050 misses.
        /// </summary>
        private bool CheckForCollisionWithCarPoint(Player testPlayer, Vector3 position)
        {
            bool result = false;
            if (position.X >= testPlayer.X - testPlayer.Model.CollisionRadiusSmall && position.X < testPlayer.X + testPlayer.Model.CollisionRadiusSmall &&
                position.Z >= testPlayer.Z - testPlayer.Model.CollisionRadiusSmall && position.Z < testPlayer.Z + testPlayer.Model.CollisionRadiusSmall)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Veto callback raised by a player before it moves. It probes the four corners against the
        /// ground tiles. Any corner off every tile cancels with a forced stop, as does overlap with
        /// a collidable object. Otherwise the human is checked against other cars and grass slows
        /// the car. Lap counting then runs from the front-left corner whether or not the move was
        /// cancelled.
        /// </summary>
        private void _player_CanPlayerMove(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;
            HitTestResult backLeftResult = HitTestPoint(e.NewPosition, player.BackLeft);
            HitTestResult backRightResult = HitTestPoint(e.NewPosition, player.BackRight);
            HitTestResult frontLeftResult = HitTestPoint(e.NewPosition, player.FrontLeft);
            HitTestResult frontRightResult = HitTestPoint(e.NewPosition, player.FrontRight);
            // Counts corners on grass. DrivingOnSurface gets the count, so a car with two wheels
            // off the road gets a different value than one with all four.
            int pointsOnNonRoadCount = 0;
            if (backLeftResult.Type == HitTestResultType.Grass) pointsOnNonRoadCount++;
            if (backRightResult.Type == HitTestResultType.Grass) pointsOnNonRoadCount++;
            if (frontLeftResult.Type == HitTestResultType.Grass) pointsOnNonRoadCount++;
            if (frontRightResult.Type == HitTestResultType.Grass) pointsOnNonRoadCount++;

            if (backLeftResult.Type == HitTestResultType.None ||
                backRightResult.Type == HitTestResultType.None ||
                frontLeftResult.Type == HitTestResultType.None ||
                frontRightResult.Type == HitTestResultType.None)
            {
                // A corner that lands outside every ground tile, or on a tile that reports None,
                // blocks the move and forces a stop.
                e.Cancel = true;
                e.ForceStop = true;
            }
            else if (HitTestAgainstCollidables(player, e.NewPosition))
            {
                // Scenery collision tests the car's centre only, not its corners, against each
                // collidable model's square.
                e.Cancel = true;
                e.ForceStop = true;
            }
            else
            {
                // Only the human checks against other cars, so CPU cars can pass through each
                // other and through the human from their side.
                if (!(player is CpuPlayer))
                {
                    CheckForCollisionsWithOtherCars(player, e, e.NewPosition);
                }
                if (pointsOnNonRoadCount > 0)
                {
                    player.DrivingOnSurface(_track.NonRoadType, pointsOnNonRoadCount);
                }
            }

            // Adds each new tile ID under the front-left corner to the player's visited set.
            // Crossing the first road tile counts a lap only once enough distinct tiles have been
            // seen.
            if (frontLeftResult.Model != null)
            {
                if (!player.MatchedIDs.Contains(frontLeftResult.Model.ID)) player.MatchedIDs.Add(frontLeftResult.Model.ID);

                if (frontLeftResult.Model.ID == _track.FirstRoadTileID)
                {
                    // The first crossing counts on lap 0. After that a crossing counts only when
                    // at least RoadTileCount IDs were collected, so turning back across the line
                    // without a full lap does not score. For example, with RoadTileCount 16, 15
                    // visited tiles plus the first tile reaches 16 and advances the lap.
                    if (player.LapNumber == 0 || player.MatchedIDs.Count >= _track.RoadTileCount)
                    {
                        player.LapNumber++;
                        player.MatchedIDs.Clear();
                        if (!(player is CpuPlayer))
                        {
                            UpdateLapNumber();
                            // LapNumber passes LapTotal by one on the finishing crossing. With
                            // LapTotal 3 the human goes 0→1 at the start, then 2, 3 and 4, and lap
                            // 4 ends the race. CPU lap changes never finish the race.
                            if (player.LapNumber == _track.LapTotal + 1)
                            {
                                RaceFinished();
                            }
                        }
                    }
                }

                // Feeds the tile under the front-left corner into the player's progress value,
                // which ComparePlayers later sorts by.
                player.UpdateDistance(frontLeftResult.Model);
            }
        }

        /// <summary>
        /// Clamps the shown lap to 1..LapTotal. Lap 0 before the start line shows "Lap 1 / 3", and
        /// lap 4 after the finish shows "Lap 3 / 3".
        /// </summary>
        private void UpdateLapNumber()
        {
            if (_player != null)
            {
                int lapNumber = _player.LapNumber;
                if (lapNumber == 0)
                {
                    lapNumber = 1;
                }
                else if (lapNumber > _track.LapTotal)
                {
                    lapNumber = _track.LapTotal;
                }
                ElementLapNumber.Text = "Lap " + lapNumber.ToString() + " / " + _track.LapTotal.ToString();
            }
        }

        /// <summary>
        /// Keeps one label per entry in the human's LapTimes list while the race is live. It adds
        /// at most one label per tick and rewrites the newest label every tick. After the final
        /// crossing (LapNumber &gt; LapTotal) the labels stop updating.
        /// </summary>
        private void UpdateLapTimes()
        {
            if (_player != null && _player.IsEnabled)
            {
                if (_player.LapNumber <= _track.LapTotal)
                {
                    // Grows the label list by one only when LapTimes has outgrown it, so a new
                    // entry gets its own label on the tick it appears.
                    if (ElementLapTimes.Children.Count < _player.LapTimes.Count)
                    {
                        TextBlock lapTime = new TextBlock();
                        lapTime.FontFamily = new FontFamily("Arial");
                        lapTime.FontSize = 12;
                        lapTime.Foreground = new SolidColorBrush() { Color = Colors.White };
                        lapTime.Effect = new System.Windows.Media.Effects.DropShadowEffect() { Color = Color.FromArgb(128, 0, 0, 0), ShadowDepth = 2 };

                        // add new one
                        ElementLapTimes.Children.Add(lapTime);
                    }

                    // reference last added label
                    TextBlock lastLapTime = (TextBlock)ElementLapTimes.Children[ElementLapTimes.Children.Count - 1];
                    // The newest label always shows the LapTimes entry at its own position, so
                    // changes to that entry appear each tick and earlier labels keep their values.
                    lastLapTime.Text = Common.ConvertMSToLapTime(_player.LapTimes[(ElementLapTimes.Children.Count - 1)]);
                }
            }
        }

        /// <summary>
        /// Returns true when the proposed centre is inside the square of any collidable model not
        /// owned by the source. A tree with CollisionRadius 50 at (0, 0) blocks X and Z in [−50,
        /// 50), and the first match ends the search.
        /// </summary>
        private bool HitTestAgainstCollidables(Player source, Vector3 newPosition)
        {
            bool result = false;
            foreach (Model model in _models)
            {
                if (model.IsCollidable && model.Owner != source)
                {
                    if (newPosition.X >= (model.X - model.CollisionRadius) && newPosition.X < (model.X + model.CollisionRadius) &&
                        newPosition.Z >= (model.Z - model.CollisionRadius) && newPosition.Z < (model.Z + model.CollisionRadius))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the ground tile under the offset point and asks that tile what surface is there.
        /// With no tile underneath, it returns a None result with a null model, which
        /// _player_CanPlayerMove treats as a blocked move.
        /// </summary>
        private HitTestResult HitTestPoint(Vector3 p, Vector3 offset)
        {
            Model model = GetModelAtPoint(p.X + offset.X, p.Y, p.Z + offset.Z);
            HitTestResult result = new HitTestResult(HitTestResultType.None, null);
            if (model != null)
            {
                result = model.HitTest(p.X + offset.X, p.Y, p.Z + offset.Z);
            }
            return result;
        }

        /// <summary>
        /// Linear search of ground tiles using each tile's half-width on X and half-height on Z.
        /// The first containing tile in load order wins, so where tiles overlap the earlier one in
        /// the XML decides.
        /// </summary>
        private Model GetModelAtPoint(double x, double y, double z)
        {
            Model roadContactingModel = null;
            foreach (Model model in _groundModels)
            {
                if (x >= (model.X - model.HalfWidth) && x < (model.X + model.HalfWidth) &&
                    z >= (model.Z - model.HalfHeight) && z < (model.Z + model.HalfHeight))
                {
                    roadContactingModel = model;
                    break;
                }
            }
            return roadContactingModel;
        }

        /// <summary>
        /// Scrolls the sky with the human's heading. Two copies of the sky sit one sky width apart
        /// so the seam is covered as it wraps. Without a human the sky stays at offset 0.
        /// </summary>
        private void UpdateSky()
        {
            double xPos = 0;
            if (_player != null)
            {
                xPos = Common.NormalizeAngle(-_player.Model.RotateY);
            }
            // Six pixels per degree means a 360-degree turn moves the sky 2160 pixels, which
            // matches the sky width every track uses. A 90-degree heading puts the first copy at
            // 540 and the second at −1620.
            xPos *= 6;
            Canvas.SetLeft(ElementSky1, xPos);
            Canvas.SetLeft(ElementSky2, xPos - 2160);
        }

        /// <summary>
        /// Editor selection handler. It restores the old selection's opacity, dims the new one and
        /// refreshes both stat panels. Insert and Swap call it directly with a null event to select
        /// the model they just created.
        /// </summary>
        private void model_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_selected != null)
            {
                _selected.Opacity = 1;
                _selected = null;
            }
            _selected = (Model)sender;
            _selected.Opacity = 0.7;
            UpdateElementStats();
            UpdateElementRotationStats();
        }

        /// <summary>
        /// Uses a Storyboard with only a Duration as a timer. Its Completed event runs Update,
        /// which begins it again, giving a loop of roughly 28 ms per tick.
        /// </summary>
        private void Setup()
        {
            _timer = new Storyboard();
            _timer.Duration = TimeSpan.FromMilliseconds(28);
            _timer.Completed += new EventHandler(Update);
            _timer.Begin();

            // setup camera
            Stage.Dimensions = new Size(GameModels.Width, GameModels.Height);
            Stage.Camera = new Camera(new Vector3(1427, 1630, 93), new Vector3(61, 86, 0));
        }

        /// <summary>
        /// One game tick. The order matters: input is applied first, then models and players move,
        /// then the derived views update (speedometer, sky, positions, lap labels, map carousel,
        /// music). The start countdown is stepped next, and the timer is restarted last so the next
        /// tick starts after this one ends.
        /// </summary>
        private void Update(object sender, EventArgs e)
        {
            UpdateKeyboard();

            // process vehicles
            foreach (Model vehicle in _models)
            {
                vehicle.Update();
            }
            foreach (Player player in _players)
            {
                player.Update();
            }

            if (_player != null)
            {
                speed.UpdateSpeed(_player.Speed / _player.MaxSpeed);
            }

            UpdateSky();
            UpdateOrdering();
            UpdateLapTimes();
            UpdatePreviewMap();
            UpdateMusic();

            // Countdown milestones. At 85 remaining, red switches to yellow with "Set". At 30 the
            // green light and "Go" appear and the cars are released. At 0 the lights fade out.
            if (_raceStartTimer > 0)
            {
                _raceStartTimer--;
                if (_raceStartTimer == 0)
                {
                    // start lights out animation
                    FadeLightsOut.Begin();
                }
                else if (_raceStartTimer == 30)
                {
                    // The cars are enabled here, not at zero, so racing starts while the green
                    // light and "Go" are still showing.
                    ElementLightsYellow.Visibility = Visibility.Collapsed;
                    ElementLightsGo.Visibility = Visibility.Visible;
                    ElementLightsGo.Opacity = 1;

                    ElementGo.Visibility = Visibility.Visible;
                    ElementGo.Opacity = 0;
                    ElementGoScale.ScaleX = 1;
                    ElementGoScale.ScaleY = 1;
                    FadeGoIn.Begin();

                    foreach (Player car in _players)
                    {
                        car.IsEnabled = true;
                    }
                }
                else if (_raceStartTimer == 85)
                {
                    ElementLightsRed.Visibility = Visibility.Collapsed;
                    ElementLightsYellow.Visibility = Visibility.Visible;

                    ElementSet.Visibility = Visibility.Visible;
                    ElementSet.Opacity = 0;
                    ElementSetScale.ScaleX = 1;
                    ElementSetScale.ScaleY = 1;
                    FadeSetIn.Begin();
                }
            }

            // Common.Ticks is the shared tick count. UpdateOrdering uses it to re-sort only every
            // eighth tick.
            Common.Ticks++;
            _timer.Begin();
        }

        // ordering
        private void UpdateOrdering()
        {
            // Re-sorting only when the low three bits are zero runs the sort every 8 ticks,
            // roughly every 224 ms. IndexOf returns −1 when the human is absent, which would show
            // "0 of N".
            if ((Common.Ticks & 7) == 0)
            {
                _players.Sort(new Comparison<Player>(ComparePlayers));
                ElementPosition.Text = (_players.IndexOf(_player) + 1).ToString() + " of " + _players.Count.ToString();
            }

            // increase speed if behind a bit
            int i;
            double distance;
            // Catch-up for CPU cars. When the car behind in the current order is at least 1500
            // units from the car ahead, its MaxSpeed rises by 0.01 per tick and its current top
            // speed follows. The human in the trailing slot is never boosted, and an empty list
            // skips the loop.
            for (i = 0; i < _players.Count - 1; i++)
            {
                if (_players[i + 1] != _player)
                {
                    distance = Common.GetDistanceBetweenPoints(_players[i].X, _players[i].Z, _players[i + 1].X, _players[i + 1].Z);
                    if (distance >= 1500)
                    {
                        _players[i+1].MaxSpeed += 0.01;
                        // The boost is capped at 0.4 under the human's MaxSpeed. With a human
                        // MaxSpeed of 10, a trailing CPU stops rising at 9.6.
                        if (_players[i + 1].MaxSpeed > _player.MaxSpeed - 0.4) _players[i + 1].MaxSpeed = _player.MaxSpeed - 0.4;
                        _players[i + 1].CurrentTopSpeed = _players[i + 1].MaxSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts descending by DistanceValue, so the car furthest along is first.
        /// </summary>
        private int ComparePlayers(Player a, Player b)
        {
            return b.DistanceValue.CompareTo(a.DistanceValue);
        }

        /// <summary>
        /// In a race, Left beats Right and Up beats Down when both are held. With neither key of a
        /// pair held, NoAngleChange or ForwardReleased runs, so the car straightens and coasts on
        /// its own. With no human player, input is ignored.
        /// </summary>
        private void UpdateKeyboard()
        {
            if (Stage.EditMode)
            {
                UpdateKeyboardForEdit();
            }
            else
            {
                if (_player == null) return;
                if (KeyboardUtility.IsKeyDown(Key.Left))
                {
                    _player.Left();
                }
                else if (KeyboardUtility.IsKeyDown(Key.Right))
                {
                    _player.Right();
                }
                else
                {
                    _player.NoAngleChange();
                }

                if (KeyboardUtility.IsKeyDown(Key.Up))
                {
                    _player.Forward();
                }
                else if (KeyboardUtility.IsKeyDown(Key.Down))
                {
                    _player.Reverse();
                }
                else
                {
                    _player.ForwardReleased();
                }
            }
        }

        /// <summary>
        /// Free camera for the editor. The arrow keys move 25 units per tick on X and Z, A and D
        /// turn around Y, and W and X tilt around X. Opposite keys held together cancel out.
        /// </summary>
        private void UpdateKeyboardForEdit()
        {
            double POS = 25;
            Vector3 position = new Vector3();
            Vector3 rotation = new Vector3();
            // process the arrow keys
            if (KeyboardUtility.IsKeyDown(Key.Left))
            {
                position.X -= 1 * POS;
            }
            if (KeyboardUtility.IsKeyDown(Key.Right))
            {
                position.X += 1 * POS;
            }
            if (KeyboardUtility.IsKeyDown(Key.Up))
            {
                position.Z += 1 * POS;
            }
            if (KeyboardUtility.IsKeyDown(Key.Down))
            {
                position.Z -= 1 * POS;
            }

            if (KeyboardUtility.IsKeyDown(Key.A))
            {
                rotation.Y -= 1;
            }
            if (KeyboardUtility.IsKeyDown(Key.D))
            {
                rotation.Y += 1;
            }

            // Implement the rotation.
            if (KeyboardUtility.IsKeyDown(Key.W))
            {
                rotation.X -= 1;
            }

            // Implement the rotation.
            if (KeyboardUtility.IsKeyDown(Key.X))
            {
                rotation.X += 1;
            }
            // Rotates the movement by the camera's X and Y angles, so Up moves along the view
            // direction, not along world Z.
            Matrix3D rotationMatrix = MatrixUtility.CreateRotationX(MathHelper.ToRadians(Stage.Camera.Rotation.X));
            Matrix3D rotationMatrixY = MatrixUtility.CreateRotationY(MathHelper.ToRadians(Stage.Camera.Rotation.Y));
            position = MatrixUtility.ApplyMatrixToVector(position, rotationMatrix * rotationMatrixY);
            // Update the camera
            Stage.Camera.ChangePosition(position, rotation);
        }

        /// <summary>
        /// Key events are dropped while any dialog is open, so typing into a dialog does not steer
        /// the car. A key released while a dialog is open stays marked as down.
        /// </summary>
        private void MainPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (DialogBase.OpenDialogCount == 0)
            {
                KeyboardUtility.KeyUp(e.Key);
            }
        }

        private void MainPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (DialogBase.OpenDialogCount == 0)
            {
                KeyboardUtility.KeyDown(e.Key);
            }
        }

        /// <summary>
        /// Adds a model of the type chosen in the list at the selected model's position and
        /// rotation (or the origin when nothing is selected), with ID 0, and selects it.
        /// </summary>
        private void ElementInsert_Click(object sender, RoutedEventArgs e)
        {
            if (ElementList.SelectedItem == null) return;
            string name = ((ListBoxItem)ElementList.SelectedItem).Name;
            double x = 0;
            double y = 0;
            double z = 0;
            double rx = 0;
            double ry = 0;
            double rz = 0;
            if (_selected != null)
            {
                x = _selected.X;
                y = _selected.Y;
                z = _selected.Z;
                rx = _selected.RotateX;
                ry = _selected.RotateY;
                rz = _selected.RotateZ;
            }
            model_MouseLeftButtonDown(CreateModel(0, "", name, x, y, z, rx, ry, rz, true, true), null);
        }

        /// <summary>
        /// Factory for every placeable model. The name picks the texture MipMap, scale, collision
        /// and ground flags. Position and rotation are then applied and road areas set up, and the
        /// model is registered in the model and ground lists and wired for editing or made hit-test
        /// invisible. A name with no case leaves model null and the call after the switch throws.
        /// </summary>
        private Model CreateModel(int id, string color, string name, double x, double y, double z, double rx, double ry, double rz, bool autoZCalculate, bool addToModelList)
        {
            Model model = null;
            MipMap mipMap = null;
            switch (name)
            {
                // The MipMap arguments after the file name and extension are passed through
                // unchanged. Most scenery is scaled up by a whole factor after construction.
                case "ad1":
                    mipMap = new MipMap("images/addBlueYellow", ".jpg", 1, 32, 256, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;
                case "ad2":
                    mipMap = new MipMap("images/addRedYellow", ".jpg", 1, 32, 128, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;
                case "ad3":
                    mipMap = new MipMap("images/addSquareBlueApple", ".jpg", 1, 128, 128, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;
                case "ad4":
                    mipMap = new MipMap("images/addWhiteBlue", ".jpg", 1, 32, 256, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;
                case "ad5":
                    mipMap = new MipMap("images/addWhiteBlueRed", ".jpg", 1, 64, 256, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;

                case "billboard1":
                    mipMap = new MipMap("images/banner1", ".png", 1, 500, 150, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    break;

                case "building1":
                    mipMap = new MipMap("images/building1", ".jpg", 1, 250, 137, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(8);
                    break;

                case "building2":
                    mipMap = new MipMap("images/building2", ".jpg", 1, 250, 156, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(8);
                    break;

                case "building3":
                    mipMap = new MipMap("images/building3", ".jpg", 1, 250, 232, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(8);
                    break;

                // Road tiles are the only models marked IsGround. That puts them in _groundModels,
                // where the driving hit tests look for the surface under each wheel.
                case "road1":
                    mipMap = new MipMap("images/road", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road2":
                    mipMap = new MipMap("images/road2", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road4":
                    mipMap = new MipMap("images/road4", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road5":
                    mipMap = new MipMap("images/road5", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road7":
                    mipMap = new MipMap("images/road7", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road8":
                    mipMap = new MipMap("images/road8", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road9":
                    mipMap = new MipMap("images/road9", ".jpg", 1, 250, 250, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(8);
                    model.IsGround = true;
                    break;

                case "road10":
                    mipMap = new MipMap("images/road10", ".jpg", 1, 250, 250, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(8);
                    model.IsGround = true;
                    break;

                case "road11":
                    mipMap = new MipMap("images/road11", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "road12":
                    mipMap = new MipMap("images/road12", ".jpg", 1, 400, 400, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(5);
                    model.IsGround = true;
                    break;

                case "roadstartline":
                    mipMap = new MipMap("images/roadstartline", ".jpg", 1, 232, 11, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(2);
                    break;

                case "roadstartline2":
                    mipMap = new MipMap("images/roadstartline2", ".jpg", 1, 118, 7, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    model.SetScale(4);
                    break;

                // Collidable objects get a square collision half-size used by
                // HitTestAgainstCollidables. The pole is also stretched 30 times on its middle
                // axis.
                case "pole1":
                    mipMap = new MipMap("images/pole", ".png", 1, 24, 32, 1, 1);
                    model = new Model(id, name, mipMap, true, 9, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    model.SetScale(1, 30, 1);
                    break;

                case "tyres":
                    mipMap = new MipMap("images/tyres", ".png", 1, 112, 160, 1, 1);
                    model = new Model(id, name, mipMap, true, 9, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    break;

                case "finish1":
                    mipMap = new MipMap("images/finish", ".png", 1, 300, 78, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;

                case "fence":
                    mipMap = new MipMap("images/fence", ".jpg", 1, 500, 49, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;

                case "fence2":
                    mipMap = new MipMap("images/fence2", ".png", 1, 500, 59, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;

                case "fence3":
                    mipMap = new MipMap("images/fence3", ".jpg", 1, 500, 59, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, true);
                    model.SetScale(4);
                    break;

                // The grass sheet is not marked as ground, so GetModelAtPoint never finds it.
                // Grass is reported through road tiles' HitTest results, not from this model.
                case "grass1":
                    mipMap = new MipMap("images/grass", ".png", 1, 2000, 2000, 1, 1);
                    model = new Model(id, name, mipMap, false, 9, false);
                    break;

                case "wall1":
                    mipMap = new MipMap("images/wall", ".png", 1, 4000, 125, 1, 1);
                    model = new Model(id, name, mipMap, false, 0, false);
                    break;

                // The car MipMap is built from the recoloured bitmaps in Common.CarImages for the
                // given colour, one frame per view angle with its own pixel size. "car1" and
                // "car2" list the same frames but give some of them different sizes.
                case "car1":
                    mipMap = new MipMap(color, "car3back_1", 238, 142);
                    mipMap.AddCarImage(color, "car3backleft_1", 237, 144);
                    mipMap.AddCarImage(color, "car3backleft_2", 257, 145);
                    mipMap.AddCarImage(color, "car3backleft_3", 284, 145);
                    mipMap.AddCarImage(color, "car3backleft_4", 309, 146);
                    mipMap.AddCarImage(color, "car3backleft_5", 350, 148);
                    mipMap.AddCarImage(color, "car3backleft_6", 410, 146);
                    mipMap.AddCarImage(color, "car3backleft_7", 455, 133);
                    mipMap.AddCarImage(color, "car3backright_1", 238, 144);
                    mipMap.AddCarImage(color, "car3backright_2", 253, 146);
                    mipMap.AddCarImage(color, "car3backright_3", 70, 37);
                    mipMap.AddCarImage(color, "car3backright_4", 77, 37);
                    mipMap.AddCarImage(color, "car3backright_5", 87, 37);
                    mipMap.AddCarImage(color, "car3backright_6", 103, 37);
                    mipMap.AddCarImage(color, "car3backright_7", 113, 33);
                    mipMap.AddCarImage(color, "car3front_1", 222, 135);

                    model = new Model(id, name, mipMap, false, 0, true);
                    break;

                case "car2":
                    mipMap = new MipMap(color, "car3back_1", 238, 142);
                    mipMap.AddCarImage(color, "car3backleft_1", 237, 144);
                    mipMap.AddCarImage(color, "car3backleft_2", 257, 145);
                    mipMap.AddCarImage(color, "car3backleft_3", 142, 73);
                    mipMap.AddCarImage(color, "car3backleft_4", 77, 37);
                    mipMap.AddCarImage(color, "car3backleft_5", 88, 37);
                    mipMap.AddCarImage(color, "car3backleft_6", 102, 36);
                    mipMap.AddCarImage(color, "car3backleft_7", 113, 33);
                    mipMap.AddCarImage(color, "car3backright_1", 238, 144);
                    mipMap.AddCarImage(color, "car3backright_2", 253, 146);
                    mipMap.AddCarImage(color, "car3backright_3", 141, 73);
                    mipMap.AddCarImage(color, "car3backright_4", 77, 37);
                    mipMap.AddCarImage(color, "car3backright_5", 87, 37);
                    mipMap.AddCarImage(color, "car3backright_6", 103, 37);
                    mipMap.AddCarImage(color, "car3backright_7", 113, 33);

                    mipMap.AddCarImage(color, "car3front_1", 222, 135);

                    model = new Model(id, name, mipMap, true, 0, true);
                    break;

                case "tree1":
                    mipMap = new MipMap("images/tree1", ".png", 4, 378, 549, 1, 1);
                    model = new Model(id, name, mipMap, true, 6, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    break;

                case "tree2":
                    mipMap = new MipMap("images/tree2", ".png", 4, 284, 544, 1, 1);
                    model = new Model(id, name, mipMap, true, 6, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    break;

                case "tree3":
                    mipMap = new MipMap("images/tree3", ".png", 4, 465, 562, 1, 1);
                    model = new Model(id, name, mipMap, true, 6, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    break;

                case "tree4":
                    mipMap = new MipMap("images/tree4", ".png", 4, 309, 493, 1, 1);
                    model = new Model(id, name, mipMap, true, 6, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    break;

                case "tree5":
                    mipMap = new MipMap("images/tree5", ".png", 4, 368, 490, 1, 1);
                    model = new Model(id, name, mipMap, true, 6, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    break;

                case "treeline1":
                    mipMap = new MipMap("images/treeline1", ".png", 1, 500, 90, 1, 1);
                    // treeline1 is the one case that passes the caller's autoZCalculate through.
                    // The other cases use fixed values for that constructor argument.
                    model = new Model(id, name, mipMap, false, 5, autoZCalculate);
                    model.SetScale(4);
                    break;

                // Pointmark models are editor markers that carry a Pointmark in ObjectTag. Load
                // replaces this placeholder tag with the pointmark it read.
                case "pointmark":
                    mipMap = new MipMap("images/pointmark", ".png", 1, 64, 64, 1, 1);
                    model = new Model(id, name, mipMap, false, 0, false);
                    Pointmark pointmark = new Pointmark();
                    pointmark.Index = 0;
                    model.ObjectTag = pointmark;
                    break;

                case "cactus":
                    mipMap = new MipMap("images/cactus", ".png", 1, 154, 372, 1, 1);
                    model = new Model(id, name, mipMap, true, 9, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 100;
                    model.SetScale(2);
                    break;

                case "cactus2":
                    mipMap = new MipMap("images/cactus2", ".png", 1, 34, 196, 1, 1);
                    model = new Model(id, name, mipMap, true, 9, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    model.SetScale(2);
                    break;

                case "cactus3":
                    mipMap = new MipMap("images/cactus3", ".png", 1, 30, 126, 1, 1);
                    model = new Model(id, name, mipMap, true, 9, true);
                    model.IsCollidable = true;
                    model.CollisionRadius = 50;
                    model.SetScale(2);
                    break;
            }
            // Runs for every case, so position, rotation and road areas are set whether or not the
            // model joins the lists.
            model.SetPosition(x, y, z);
            model.SetRotation(rx, ry, rz);
            model.SetRoadAreas();
            // Cars pass false here. Their models are added to _models and GameModels by Load,
            // which avoids adding them twice.
            if (addToModelList)
            {
                _models.Add(model);
                GameModels.Children.Add(model);
            }
            if (model.IsGround) _groundModels.Add(model);
            // Only in edit mode can models be clicked. In play they are made hit-test invisible so
            // mouse input passes through the scenery.
            if (Stage.EditMode)
            {
                model.MouseLeftButtonDown += new MouseButtonEventHandler(model_MouseLeftButtonDown);
            }
            else
            {
                model.IsHitTestVisible = false;
            }
            return model;
        }

        /// <summary>
        /// The nudge buttons move the selection one unit per click and refresh the position fields.
        /// That refresh fires the TextChanged handlers, which write the same value back.
        /// </summary>
        private void ElementButtonXDec_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.X -= 1;
                UpdateElementStats();
            }
        }

        private void ElementButtonXInc_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.X += 1;
                UpdateElementStats();
            }
        }

        private void ElementButtonYDec_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.Y -= 1;
                UpdateElementStats();
            }
        }

        private void ElementButtonYInc_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.Y += 1;
                UpdateElementStats();
            }
        }

        private void ElementButtonZDec_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.Z -= 1;
                UpdateElementStats();
            }
        }

        private void ElementButtonZInc_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.Z += 1;
                UpdateElementStats();
            }
        }

        /// <summary>
        /// Fills the editor fields from the selection. For a pointmark the ID box shows the
        /// pointmark's own ID, replacing the model ID written just before, and its index is shown
        /// too.
        /// </summary>
        private void UpdateElementStats()
        {
            if (_selected != null)
            {
                ElementXPos.Text = _selected.X.ToString();
                ElementYPos.Text = _selected.Y.ToString();
                ElementZPos.Text = _selected.Z.ToString();
                ElementAutoZ.IsChecked = _selected.CalculateAutomaticZ;
                ElementID.Text = _selected.ID.ToString();
                if (_selected.ObjectTag is Pointmark)
                {
                    ElementID.Text = ((Pointmark)_selected.ObjectTag).ID.ToString();
                    ElementPointmarkIndex.Text = ((Pointmark)_selected.ObjectTag).Index.ToString();
                }
                ElementCheckpointID.Text = _selected.CheckPointID.ToString();
            }
        }

        /// <summary>
        /// Typed positions are parsed as whole numbers. Text that does not parse, such as "12.5" or
        /// an empty box, leaves the model where it was.
        /// </summary>
        private void ElementXPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            int x = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(((TextBox)sender).Text, out x))
                {
                    _selected.X = x;
                }
            }
        }

        private void ElementYPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            int y = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(((TextBox)sender).Text, out y))
                {
                    _selected.Y = y;
                }
            }
        }

        private void ElementZPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            int z = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(((TextBox)sender).Text, out z))
                {
                    _selected.Z = z;
                }
            }
        }

        /// <summary>
        /// Rotation buttons step one degree per click and refresh the rotation fields, which write
        /// back through their TextChanged handlers.
        /// </summary>
        private void ElementButtonXRotDec_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.RotateX -= 1;
                UpdateElementRotationStats();
            }
        }

        private void ElementButtonXRotInc_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.RotateX += 1;
                UpdateElementRotationStats();
            }
        }

        private void ElementButtonYRotDec_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.RotateY -= 1;
                UpdateElementRotationStats();
            }
        }

        private void ElementButtonYRotInc_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.RotateY += 1;
                UpdateElementRotationStats();
            }
        }

        private void ElementButtonZRotDec_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.RotateZ -= 1;
                UpdateElementRotationStats();
            }
        }

        private void ElementButtonZRotInc_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.RotateZ += 1;
                UpdateElementRotationStats();
            }
        }

        private void UpdateElementRotationStats()
        {
            if (_selected != null)
            {
                ElementXRot.Text = _selected.RotateX.ToString();
                ElementYRot.Text = _selected.RotateY.ToString();
                ElementZRot.Text = _selected.RotateZ.ToString();
            }
        }

        private void ElementXRot_TextChanged(object sender, TextChangedEventArgs e)
        {
            int x = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(((TextBox)sender).Text, out x))
                {
                    _selected.RotateX = x;
                }
            }
        }

        private void ElementYRot_TextChanged(object sender, TextChangedEventArgs e)
        {
            int y = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(((TextBox)sender).Text, out y))
                {
                    _selected.RotateY = y;
                }
            }
        }

        private void ElementZRot_TextChanged(object sender, TextChangedEventArgs e)
        {
            int z = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(((TextBox)sender).Text, out z))
                {
                    _selected.RotateZ = z;
                }
            }
        }

        /// <summary>
        /// Shows the current layout as XML text in a modal popup for copying.
        /// </summary>
        private void ElementExport_Click(object sender, RoutedEventArgs e)
        {
            ElementExportContent.Text = Serialize();
            ElementExportPopup.ShowAsModal();
        }

        /// <summary>
        /// Writes the editor's models as a Models XML document that Load can read back. Numbers use
        /// the invariant culture so the decimal point matches Load's parsing on any locale, and
        /// AutoZ is written as "True" or "False" for Boolean.Parse.
        /// </summary>
        private string Serialize()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + Environment.NewLine);
            stringBuilder.Append("<Models>" + Environment.NewLine);
            foreach (Model model in _models)
            {
                // Models named "car1" are left out, so the human car is not saved into the track.
                if (model.ModelName != "car1")
                {
                    if (model.ModelName == "pointmark")
                    {
                        // export pointmark
                        Pointmark pointmark = (Pointmark)model.ObjectTag;
                        stringBuilder.Append("<Pointmark ID=\"" + pointmark.ID.ToString() + "\" PathwayID=\"" + pointmark.PathwayID.ToString() + "\" Index=\"" + pointmark.Index.ToString() + "\" X=\"" + model.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Y=\"" + model.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Z=\"" + model.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" />" + Environment.NewLine);
                    }
                    else if (model.CheckPoint != null || model.CheckPointID != 0)
                    {
                        // A linked CheckPoint's ID takes precedence over the stored CheckPointID.
                        // ElementCheckpointID_TextChanged clears the link when the ID is edited so
                        // the typed value is what gets exported.
                        int pointmarkID = model.CheckPointID;
                        if (model.CheckPoint != null) pointmarkID = model.CheckPoint.ID;
                        stringBuilder.Append("<Model CheckpointID=\"" + pointmarkID.ToString() + "\" ID=\"" + model.ID.ToString() + "\" Name=\"" + model.ModelName + "\" X=\"" + model.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Y=\"" + model.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Z=\"" + model.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" RX=\"" + model.RotateX.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" RY=\"" + model.RotateY.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" RZ=\"" + model.RotateZ.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" AutoZ=\"" + model.CalculateAutomaticZ.ToString() + "\" />" + Environment.NewLine);
                    }
                    else
                    {
                        stringBuilder.Append("<Model ID=\"" + model.ID.ToString() + "\" Name=\"" + model.ModelName + "\" X=\"" + model.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Y=\"" + model.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Z=\"" + model.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" RX=\"" + model.RotateX.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" RY=\"" + model.RotateY.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" RZ=\"" + model.RotateZ.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" AutoZ=\"" + model.CalculateAutomaticZ.ToString() + "\" />" + Environment.NewLine);
                    }
                }
            }
            stringBuilder.Append("</Models>" + Environment.NewLine);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Rebuilds the scene from a track XML file. It clears every model, pathway and ground list
        /// and the drawn children, then re-adds the players' cars. It creates a model per Model
        /// element and a pathway point per Pointmark element, and finally links models to
        /// checkpoints by ID. Missing required attributes make the Parse calls throw.
        /// </summary>
        public void Load(string url)
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            // XmlXapResolver resolves the file name against the application package, so track
            // files are read from the packaged content.
            settings.XmlResolver = new XmlXapResolver();

            XmlReader reader = XmlReader.Create(url, settings);
            _models.Clear();
            _paths.Clear();
            _groundModels.Clear();
            GameModels.Children.Clear();
            // The car models go in before the scenery so they are updated and drawn with it. This
            // is why cars are created with addToModelList false.
            foreach (Player player in _players)
            {
                _models.Add(player.Model);
                GameModels.Children.Add(player.Model);
            }
                
            bool calculateAutomaticZ;
            int id;
            int checkPointID;
            Model model;
            Pointmark pointmark;
            // MoveToContent positions on the root, and the do-while examines that node before the
            // first Read, so the root element itself is also tested against the names.
            reader.MoveToContent();
            do
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Model")
                {
                    // AutoZ, Name, X, Y, Z, RX, RY and RZ are required. ID and CheckpointID
                    // default to 0 when absent, and 0 means no checkpoint.
                    calculateAutomaticZ = Boolean.Parse(reader.GetAttribute("AutoZ"));
                    if(reader.GetAttribute("ID") != null){
                        id = Int32.Parse(reader.GetAttribute("ID"));
                    }
                    else{
                        id = 0;
                    }
                    if (reader.GetAttribute("CheckpointID") != null)
                    {
                        checkPointID = Int32.Parse(reader.GetAttribute("CheckpointID"));
                    }
                    else
                    {
                        checkPointID = 0;
                    }
                    model = CreateModel(id, "", reader.GetAttribute("Name"), Double.Parse(reader.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture), Double.Parse(reader.GetAttribute("Y"), System.Globalization.CultureInfo.InvariantCulture), Double.Parse(reader.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture), Double.Parse(reader.GetAttribute("RX"), System.Globalization.CultureInfo.InvariantCulture), Double.Parse(reader.GetAttribute("RY"), System.Globalization.CultureInfo.InvariantCulture), Double.Parse(reader.GetAttribute("RZ"), System.Globalization.CultureInfo.InvariantCulture), calculateAutomaticZ, true);
                    model.CheckPointID = checkPointID;
                    // Adds four bytes per pixel of the model's size to the track budget shown in
                    // stats.
                    _track.TotalTextureBytes += (int)model.Width * (int)model.Height * 4;
                    // In play, a larger Z gets a lower Z-index so it is drawn beneath. A model at
                    // Z 3000 gets −3000 and sits under one at Z 1000.
                    if (!Stage.EditMode) Canvas.SetZIndex(model, -(int)model.Z);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Pointmark")
                {
                    if (reader.GetAttribute("ID") != null)
                    {
                        id = Int32.Parse(reader.GetAttribute("ID"));
                    }
                    else
                    {
                        id = 0;
                    }
                    pointmark = new Pointmark();
                    pointmark.ID = id;
                    pointmark.X = Double.Parse(reader.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture);
                    pointmark.Y = Double.Parse(reader.GetAttribute("Y"), System.Globalization.CultureInfo.InvariantCulture);
                    pointmark.Z = Double.Parse(reader.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture);
                    pointmark.Index = Int32.Parse(reader.GetAttribute("Index"));
                    pointmark.PathwayID = Int32.Parse(reader.GetAttribute("PathwayID"));
                    // Creates a pathway the first time its ID appears. Points are added in file
                    // order, so the order of Pointmark elements in the file is the order the
                    // pathway keeps.
                    if (!_paths.ContainsKey(pointmark.PathwayID)) _paths.Add(pointmark.PathwayID, new Pathway(pointmark.PathwayID));
                    _paths[pointmark.PathwayID].Add(pointmark);
                    // add it as a model for editing
                    if (Stage.EditMode && !Stage.BrowseMode)
                    {
                        // Editor markers are created only in edit mode outside browse mode, laid
                        // flat with −90 on X, and tagged with the loaded pointmark so edits change
                        // the real pathway point.
                        model = CreateModel(0, "", "pointmark", pointmark.X, pointmark.Y, pointmark.Z, -90, 0, 0, false, true);
                        model.ObjectTag = pointmark;
                    }
                }
            } while (reader.Read());
            reader.Close();

            // important stuff:
            // loop through the models and link up the checkpoints
            foreach (Model vehicle in _models)
            {
                // Linking waits until the whole file is read, so a model may refer to a pointmark
                // that appears later in the file.
                if (vehicle.CheckPointID != 0)
                {
                    vehicle.CheckPoint = GetPointmarkByID(vehicle.CheckPointID);
                }
            }
        }

        /// <summary>
        /// Linear search of pathway 0 for a pointmark ID, returning null when none matches. Pathway
        /// 0 must exist, because the dictionary indexer throws for a missing key.
        /// </summary>
        private Pointmark GetPointmarkByID(int id)
        {
            Pointmark result = null;
            foreach (Pointmark pointmark in _paths[0])
            {
                if (pointmark.ID == id)
                {
                    result = pointmark;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the selection from the update list, the ground list and the drawn tree, then
        /// clears the selection.
        /// </summary>
        private void ElementDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _models.Remove(_selected);
                _groundModels.Remove(_selected);
                GameModels.Children.Remove(_selected);
                _selected = null;
            }
        }

        /// <summary>
        /// Replaces the selection with a model of the list's chosen type, keeping its ID, position,
        /// rotation and AutoZ setting, and selects the replacement.
        /// </summary>
        private void ElementSwap_Click(object sender, RoutedEventArgs e)
        {
            if (ElementList.SelectedItem == null) return;
            if (_selected != null)
            {
                Model old = _selected;
                _models.Remove(_selected);
                _groundModels.Remove(_selected);
                GameModels.Children.Remove(_selected);
                string name = ((ListBoxItem)ElementList.SelectedItem).Name;
                model_MouseLeftButtonDown(CreateModel(old.ID, "", name, old.X, old.Y, old.Z, old.RotateX, old.RotateY, old.RotateZ, old.CalculateAutomaticZ, true), null);
            }
        }

        private void ElementAutoZ_Click(object sender, RoutedEventArgs e)
        {
            if (_selected != null)
            {
                _selected.CalculateAutomaticZ = ElementAutoZ.IsChecked.Value;
            }
        }

        /// <summary>
        /// Editing the ID updates the model and, for markers, the pathway point it carries, so
        /// Serialize writes the new value either way.
        /// </summary>
        private void ElementID_TextChanged(object sender, TextChangedEventArgs e)
        {
            int id = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(ElementID.Text, out id))
                {
                    _selected.ID = id;
                    if (_selected.ObjectTag is Pointmark)
                    {
                        ((Pointmark)_selected.ObjectTag).ID = id;
                    }
                }
            }
        }

        /// <summary>
        /// Changing to a different ID drops the resolved CheckPoint link, because Serialize prefers
        /// the link's ID over CheckPointID.
        /// </summary>
        private void ElementCheckpointID_TextChanged(object sender, TextChangedEventArgs e)
        {
            int id = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(ElementCheckpointID.Text, out id))
                {
                    if (id != _selected.CheckPointID) _selected.CheckPoint = null;
                    _selected.CheckPointID = id;
                }
            }
        }

        /// <summary>
        /// Sets the pathway index on a selected marker. Other models have no pointmark to change
        /// and ignore the value.
        /// </summary>
        private void ElementPointmarkIndex_TextChanged(object sender, TextChangedEventArgs e)
        {
            int index = 0;
            if (_selected != null)
            {
                if (Int32.TryParse(ElementPointmarkIndex.Text, out index))
                {
                    if (_selected.ObjectTag is Pointmark)
                    {
                        ((Pointmark)_selected.ObjectTag).Index = index;
                    }
                }
            }
        }

        /// <summary>
        /// Grand Prix starts at the first track and logs the play with the web service.
        /// </summary>
        private void race_Click(object sender, RoutedEventArgs e)
        {
            _mode = GameModes.GP;
            StartRace(0);
            RecordGamePlay();
        }

        /// <summary>
        /// Shows the race view and starts fading out the front-end music. It clears all models and
        /// players, creates the human plus five CPUs with rising speeds (except in edit mode),
        /// snapshots the field for the standings and hands over to SetupTrack. The race name fade
        /// leads into the Ready/Set/Go captions.
        /// </summary>
        private void StartRace(int trackNumber)
        {
            ElementContentWrapper.Visibility = Visibility.Visible;
            ElementFront.Visibility = Visibility.Collapsed;
            ElementRaceTrackName.Text = _tracks[trackNumber].DisplayName;
            ElementRaceTrackName.Opacity = 1;
            ElementRaceTrackName.Visibility = Visibility.Visible;
            FadeRaceNameOut.Begin();

            GameModels.Children.Clear();
            _models.Clear();
            _players.Clear();
            List<int> usedNums = new List<int>();
            int randomNumber;
            double speedIncrement = 0;
            if (!Stage.EditMode)
            {
                CreateHumanPlayer(userLogin.Text, 0);
                // Draws distinct numbers 0–5 until five are used, giving CPU indexes 1–6 with one
                // left out. A draw of 2,0,5,3,1 creates CPUs 3,1,6,4,2.
                while (usedNums.Count < 5)
                {
                    randomNumber = Common.Random.Next(6);
                    if (!usedNums.Contains(randomNumber))
                    {
                        CreateCPUPlayer(randomNumber + 1);
                        usedNums.Add(randomNumber);
                    }
                }
                // CPUs get speed boosts in creation order: 0, 0.05, 0.10, 0.15 and 0.20, or half
                // those steps when 60 fps is on. So the random draw order above decides which
                // colour is fastest.
                foreach (Player player in _players)
                {
                    if(player is CpuPlayer){
                        player.MaxSpeed += speedIncrement;
                        player.CurrentTopSpeed = player.MaxSpeed;
                        if (Stage.Enable60fps)
                        {
                            speedIncrement += 0.025;
                        }
                        else
                        {
                            speedIncrement += 0.05;
                        }
                    }
                }
            }
            // The standings list keeps the same players across every track of the series, which
            // lets Points add up race after race.
            _playerRanks.Clear();
            _playerRanks.AddRange(_players);

            // The front music fades over 50 ticks, about 1.4 s.
            _frontMusicFadeoutTimer = 50;
            _frontMusicState = MusicState.FadingOut;

            SetupTrack(_tracks[trackNumber]);
        }

        /// <summary>
        /// Points by finishing place: 10, 7, 5, 3, 2, and 1 for sixth or any other place.
        /// </summary>
        private int GetPointsForPosition(int position)
        {
            int points = 1;
            switch (position)
            {
                case 1: points = 10; break;
                case 2: points = 7; break;
                case 3: points = 5; break;
                case 4: points = 3; break;
                case 5: points = 2; break;
            }
            return points;
        }

        /// <summary>
        /// Ordinal labels for places 1–5, with "6th" for anything else, including 0 or negative
        /// values.
        /// </summary>
        private string GetRank(int position)
        {
            string rank = "1st";
            switch (position)
            {
                case 1: rank = "1st"; break;
                case 2: rank = "2nd"; break;
                case 3: rank = "3rd"; break;
                case 4: rank = "4th"; break;
                case 5: rank = "5th"; break;
                default: rank = "6th"; break;
            }
            return rank;
        }

        /// <summary>
        /// Called once the human finishes. It fades the music, awards points from the current
        /// distance order and rebuilds the standings list. It records the human's best lap for this
        /// track, then either ends the series (last GP track) or shows the finishing-place image.
        /// The field order used is the one UpdateOrdering last sorted, up to 7 ticks old.
        /// </summary>
        private void RaceFinished()
        {
            CarPosition finishPosition;
            int actualPosition;
            int rankPosition;
            List<int> fastestLaps = new List<int>();
            _gameMusicState = MusicState.FadingOut;
            _fadeoutTimer = 100;

            ElementRaceFinish.Visibility = Visibility.Visible;
            ElementRaceFinish.Opacity = 0;
            FadeRaceEndIn.Begin();
            ElementFinishList.Children.Clear();

            // determine leaderboard
            foreach (Player player in _playerRanks)
            {
                // Points follow each player's index in _players, the race order, not the standings
                // order being iterated.
                player.Points += GetPointsForPosition(_players.IndexOf(player) + 1);
                player.AllowSpeedIncreases = false;
            }
            _playerRanks.Sort(new Comparison<Player>(ComparePlayerScores));

            rankPosition = _playerRanks.IndexOf(_player) + 1;
            actualPosition = _players.IndexOf(_player) + 1;

            for (int i = 0; i < _playerRanks.Count; i++ )
            {
                finishPosition = new CarPosition();
                // Takes the card image from the car's first MipMap child's first Image. The card
                // relies on that child layout and on the source being a WriteableBitmap.
                finishPosition.Set(((_playerRanks[i].Model.Children[0] as MipMap).Children[0] as Image).Source as WriteableBitmap, GetRank(i + 1), _playerRanks[i].DisplayName, _playerRanks[i].Points, _player == _playerRanks[i]);
                ElementFinishList.Children.Add(finishPosition);
            }

            // record lap times
            fastestLaps.AddRange(_player.LapTimes);
            fastestLaps.Sort(); // ranges are fastest laps first
            // After the ascending sort the first entry is the best lap, so LapTimes must hold at
            // least one time. The best lap is stored under the 1-based track number.
            _player.FastestLaps.Add(_track.Number, fastestLaps[0]);

            // Number 5 on the five-track list is the last GP round. Only then are lap times sent
            // and the overall win or loss shown from the points ranking.
            if (_track.Number >= _tracks.Count && _mode == GameModes.GP)
            {
                SaveLapTimes(_player);

                // determine whether first of last
                ElementFinishPosition.Visibility = Visibility.Collapsed;
                if (rankPosition == 1)
                {
                    ElementYouLose.Visibility = Visibility.Collapsed;
                    ElementYouWin.Visibility = Visibility.Visible;
                }
                else
                {
                    ElementYouLose.Visibility = Visibility.Visible;
                    ElementYouWin.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Practice sends lap times after each race. A GP round that is not the last shows
                // the image for the place in this race, for example 2.png for second.
                if (_mode == GameModes.Practice)
                {
                    SaveLapTimes(_player);
                }

                // determine sign based on image
                ElementFinishPosition.Source = new BitmapImage(new Uri("images/" + actualPosition.ToString() + ".png", UriKind.Relative));
                ElementFinishPosition.Visibility = Visibility.Visible;
                ElementYouLose.Visibility = Visibility.Collapsed;
                ElementYouWin.Visibility = Visibility.Collapsed;
            }
        }

        private int ComparePlayerScores(Player a, Player b)
        {
            return b.Points.CompareTo(a.Points);
        }

        private void timeTrials_Click(object sender, RoutedEventArgs e)
        {
            InitPreviewMap();
            practiceDialog.ShowAsModal();
        }

        /// <summary>
        /// After a GP round that is not the last, the next track loads straight away, skipping the
        /// race name fade. For example, finishing Number 2 gives trackNo 3, which is _tracks[2].
        /// After the last round, or in practice, a popup closes the run with a message based on
        /// login.
        /// </summary>
        private void raceContinue_Click(object sender, RoutedEventArgs e)
        {
            ElementRaceFinish.Visibility = Visibility.Collapsed;
            int trackNo = _track.Number + 1;
            if (trackNo > _tracks.Count || _mode == GameModes.Practice)
            {
                if (Common.Username.Length > 0)
                {
                    lapTimesSubmitted.Text = "Your lap times have been submitted, thanks for playing!";
                }
                else
                {
                    lapTimesSubmitted.Text = "Please login to save your lap times, thanks for playing!";
                }
                ElementRaceFinishPopup.ShowAsModal();
            }
            else
            {
                SetupTrack(_tracks[trackNo - 1]);
            }
        }

        /// <summary>
        /// Only the OK result starts practice, on the track chosen in the carousel.
        /// </summary>
        private void practiceDialog_Closed(object sender, DialogEventArgs e)
        {
            if (practiceDialog.Result == DialogButtons.OK)
            {
                _mode = GameModes.Practice;
                StartRace(_selectedMap);
                RecordGamePlay();
            }
        }

        /// <summary>
        /// Resets the carousel to the first track with no slide in progress before the dialog
        /// opens.
        /// </summary>
        private void InitPreviewMap()
        {
            _selectedMap = 0;
            _mapMoveDirection = 0;
            _mapMoveX = 0;
            Canvas.SetLeft(MapPreview, _mapMoveX);
            SetPreviewMapText();
        }

        private void SetPreviewMapText()
        {
            MapPreviewName.Text = _tracks[_selectedMap].DisplayName;
        }

        /// <summary>
        /// Called every tick. It slides the map strip 16 pixels per tick (8 at 60 fps) until it
        /// passes the stop point, then snaps to it and updates the selection. A 201-pixel step
        /// takes 13 ticks at 16, since 208 ≥ 201.
        /// </summary>
        private void UpdatePreviewMap()
        {
            if (_mapMoveDirection < 0)
            {
                _mapMoveX += (_mapMoveDirection * (Stage.Enable60fps ? 8 : 16));
                if (_mapMoveX <= _mapMoveStopX)
                {
                    _mapMoveDirection = 0;
                    _selectedMap++;
                    _mapMoveX = _mapMoveStopX;
                    SetPreviewMapText();
                }
            }
            else if (_mapMoveDirection > 0)
            {
                _mapMoveX += (_mapMoveDirection * (Stage.Enable60fps ? 8 : 16));
                if (_mapMoveX >= _mapMoveStopX)
                {
                    _mapMoveDirection = 0;
                    _selectedMap--;
                    _mapMoveX = _mapMoveStopX;
                    SetPreviewMapText();
                }
            }
            Canvas.SetLeft(MapPreview, _mapMoveX);
        }

        /// <summary>
        /// Left slides the strip right by one 201-pixel slot and, when done, selects the previous
        /// track. Clicks during a slide or on the first track are ignored.
        /// </summary>
        private void MapPreviewLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_mapMoveDirection == 0 && _selectedMap > 0)
            {
                _mapMoveDirection = 1;
                _mapMoveStopX = _mapMoveX + 201;
            }
        }

        /// <summary>
        /// Right slides left and selects the next track. The bound of 4 is the last index of the
        /// five tracks.
        /// </summary>
        private void MapPreviewRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_mapMoveDirection == 0 && _selectedMap < 4)
            {
                _mapMoveDirection = -1;
                _mapMoveStopX = _mapMoveX - 201;
            }
        }

        /// <summary>
        /// Hovering an arrow turns it yellow, and leaving turns it back to white.
        /// </summary>
        private void MapPreview_MouseEnter(object sender, MouseEventArgs e)
        {
            Polygon arrow = (Polygon)sender;
            arrow.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
        }

        private void MapPreview_MouseLeave(object sender, MouseEventArgs e)
        {
            Polygon arrow = (Polygon)sender;
            arrow.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

        /// <summary>
        /// Builds a new table control for the track each time and hooks its request for another
        /// track back into LoadHighscores.
        /// </summary>
        private void DrawHighscoreTable(int trackNo)
        {
            _currentHighscoreTrackNumber = trackNo;
            highscoresTable = new Highscores();
            highscoresTable.ChangeHighscores += new EventHandler(highscoresTable_ChangeHighscores);
            highscoresTable.Build(trackNo, _tracks[trackNo].DisplayName.ToUpper(), _highscores);
            highscoresTableContainer.Children.Clear();
            highscoresTableContainer.Children.Add(highscoresTable);
        }

        private void highscoresTable_ChangeHighscores(object sender, EventArgs e)
        {
            LoadHighscores(highscoresTable.TrackNumber);
        }

        /// <summary>
        /// POSTs the page ID and the 0-based track index to the lap-time service. The track index
        /// is passed as the request tag so EndGetHighscores knows which table to draw.
        /// </summary>
        private void LoadHighscores(int trackNo)
        {
            Comms comm = new Comms(new Uri(Common.ServiceURL + "App_CMS/services/Game.asmx/FetchLapTimes"), "POST", false, new KeyValuePair<string, string>("gamePageID", Common.GamePageID.ToString()), new KeyValuePair<string, string>("track", trackNo.ToString()));
            comm.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
            comm.Execute(trackNo);
        }

        /// <summary>
        /// Sends the human's best lap per track, only for a logged-in user, as three parallel
        /// comma-separated lists: times, keys and 0-based track indexes. Its reply is handled by
        /// EndGetHighscores with tag 0, which redraws the table for the first track.
        /// </summary>
        private void SaveLapTimes(Player player)
        {
            int tableValidation;
            string lapTimesValidation = string.Empty;
            string lapTimes = string.Empty;
            string tracks = string.Empty;

            if (Common.Username.Length > 0)
            {
                foreach (KeyValuePair<int, int> lapTime in player.FastestLaps)
                {
                    // The key is the lap time times five times the display name's length, shifted
                    // right by 3. A 60,000 lap for "Guest" gives 60,000 × 25 = 1,500,000, and
                    // 1,500,000 >> 3 = 187,500.
                    tableValidation = (lapTime.Value * (player.DisplayName.Length * 5)) >> 3;
                    lapTimesValidation += tableValidation.ToString() + ",";
                    lapTimes += lapTime.Value.ToString() + ",";
                    // Subtracting 1 turns the 1-based track Number into the same 0-based index
                    // LoadHighscores sends.
                    tracks += (lapTime.Key - 1).ToString() + ",";
                }
                // Trim removes the trailing comma each list gets from the loop.
                Comms comm = new Comms(new Uri(Common.ServiceURL + "App_CMS/services/Game.asmx/RegisterLapTimes"), "POST", false, new KeyValuePair<string, string>("username", Common.Username), new KeyValuePair<string, string>("gamePageID", Common.GamePageID.ToString()), new KeyValuePair<string, string>("time", lapTimes.Trim(new char[] { ',' })), new KeyValuePair<string, string>("key", lapTimesValidation.Trim(new char[] { ',' })), new KeyValuePair<string, string>("track", tracks.Trim(new char[] { ',' })));
                comm.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
                comm.Execute(0);
            }
        }

        /// <summary>
        /// Logs a play with the username, page ID and stored instance ID. The reply is ignored by
        /// EndRecordGamePlay.
        /// </summary>
        private void RecordGamePlay()
        {
            Comms comm = new Comms(new Uri(Common.ServiceURL + "App_CMS/services/Game.asmx/RegisterGamePlay"), "POST", false, new KeyValuePair<string, string>("username", Common.Username), new KeyValuePair<string, string>("gamePageID", Common.GamePageID.ToString()), new KeyValuePair<string, string>("instanceID", Common.InstanceID.ToString()));
            comm.ResponseComplete += new HttpResponseCompleteEventHandler(EndRecordGamePlay);
            comm.Execute(null);
        }

        private void EndRecordGamePlay(HttpResponseCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Replaces _highscores with one entry per "s" element in the reply, reading user, date,
        /// score and level attributes. The request tag must be an int track index, because it is
        /// unboxed to choose the table.
        /// </summary>
        private void EndGetHighscores(HttpResponseCompleteEventArgs e)
        {
            XmlReader reader = XmlReader.Create(new StringReader(e.Response));
            _highscores.Clear();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "s")
                {
                    Highscore highscore = new Highscore();
                    highscore.Username = reader.GetAttribute("user");
                    highscore.Date = DateTime.Parse(reader.GetAttribute("date"));
                    highscore.Score = Int32.Parse(reader.GetAttribute("score"));
                    highscore.Level = Int32.Parse(reader.GetAttribute("level"));
                    _highscores.Add(highscore);
                }
            }
            reader.Close();
            DrawHighscoreTable((int)(e.Tag));
        }

        /// <summary>
        /// Returns to the front screen and restarts the front-end music at the volume captured in
        /// the constructor, undoing its fade-out.
        /// </summary>
        private void ElementRaceFinishPopup_Closed(object sender, DialogEventArgs e)
        {
            ElementContentWrapper.Visibility = Visibility.Collapsed;
            ElementRaceFinish.Visibility = Visibility.Collapsed;
            ElementFront.Visibility = Visibility.Visible;
            ElementFrontMusic.Volume = _defaultVolume;
            Common.PlayMusic(ElementFrontMusic);
        }

        /// <summary>
        /// Steps the music fades once per tick. With music disabled it returns straight away, so
        /// the fade states and timers stay frozen.
        /// </summary>
        private void UpdateMusic()
        {
            if (!Common.IsMusicEnabled) return;
            // Game fade-out: with the timer at 100, volume drops 0.01 on each of 99 ticks and
            // playback stops on the 100th.
            if (_gameMusicState == MusicState.FadingOut)
            {
                _fadeoutTimer--;
                if (_fadeoutTimer <= 0)
                {
                    _fadeoutTimer = 0;
                    _gameMusicState = MusicState.Stopped;
                    ElementGameMusic.Stop();
                }
                else
                {
                    ElementGameMusic.Volume -= 0.01;
                }
            }
            else if (_gameMusicState == MusicState.FadingIn)
            {
                // Fade-in raises volume 0.01 per tick, clamped at _defaultVolume. If that default
                // is 0.5 the music is at full level after 50 ticks, and the state switches to
                // Playing when the 100-tick timer runs out.
                _gameMusicFadeinTimer--;
                if (_gameMusicFadeinTimer <= 0)
                {
                    _gameMusicFadeinTimer = 0;
                    _gameMusicState = MusicState.Playing;
                }
                else
                {
                    ElementGameMusic.Volume += 0.01;
                    if (ElementGameMusic.Volume >= _defaultVolume)
                    {
                        ElementGameMusic.Volume = _defaultVolume;
                    }
                }
            }

            // Front-end music only fades out, 49 steps of 0.01 over 50 ticks, then stops. It is
            // brought back at full volume by ElementRaceFinishPopup_Closed.
            if (_frontMusicState == MusicState.FadingOut)
            {
                _frontMusicFadeoutTimer--;
                if (_frontMusicFadeoutTimer <= 0)
                {
                    _frontMusicFadeoutTimer = 0;
                    _frontMusicState = MusicState.Stopped;
                    ElementFrontMusic.Stop();
                }
                else
                {
                    ElementFrontMusic.Volume -= 0.01;
                }
            }
        }

        /// <summary>
        /// Restarts whichever element finished, so both tracks loop through Common.PlayMusic.
        /// </summary>
        private void ElementGameMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
            Common.PlayMusic((MediaElement)sender);
        }

        /// <summary>
        /// The front music starts as soon as its source opens, without a fade-in.
        /// </summary>
        private void ElementFrontMusic_MediaOpened(object sender, RoutedEventArgs e)
        {
            Common.PlayMusic(ElementFrontMusic);
        }
    }
}
