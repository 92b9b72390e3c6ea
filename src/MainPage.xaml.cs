/*
 * Plays a playlist through two media elements used as alternating decks, so the next track can
 * download on the idle deck while the current one plays. The constructor reads song and folder
 * URLs from application resources into lists that line up index by index with two list boxes, then
 * wires the handlers. Choosing a song runs the play-button handler, which loads the track onto the
 * active deck. Once that deck has fully downloaded, the next track is loaded paused onto the other
 * deck, and the end-of-media handler swaps decks and starts it. A 0.1-second timer mirrors
 * position and buffer state into labels and a background slider, while the front slider seeks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Browser;

namespace SilverlightApplication1
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Decoded track URLs; entry i matches item i of listBoxSongs, and CurrentlyPlaying indexes
        /// into this list.
        /// </summary>
        private List<string> songs = new List<string>();
        /// <summary>
        /// Navigation targets that line up with the items of listBoxFolders; entry 0 is the page's
        /// own directory path with its GUID query appended, shown as the '..' item.
        /// </summary>
        private List<string> folders = new List<string>();
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Index of the track on the active deck. This field and PlayingDeckA are static, so they
        /// are shared by every MainPage instance and are not reset by the constructor.
        /// </summary>
        private static int CurrentlyPlaying = 0;
        /// <summary>
        /// True while deck A is the active deck; every handler uses it to decide which media
        /// element the UI drives and which one receives the preloaded track.
        /// </summary>
        private static bool PlayingDeckA = true;
        /// <summary>
        /// When the caption reads Play, true means resume the active deck in place and false means
        /// load the selected track afresh.
        /// </summary>
        private bool paused;

        /// <summary>
        /// Order matters: GetPlayList selects the first song before ConnectEvents attaches
        /// listBoxSongs_SelectionChanged, so that initial selection does not start playback through
        /// this subscription.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            GetPlayList();
            ConnectEvents();
        }

        /// <summary>
        /// Attaches the handlers and sets the timer period. When it runs again, DissconnectEvents
        /// is called first, since adding a handler that is already attached would subscribe it
        /// twice and run it twice per event.
        /// </summary>
        private void ConnectEvents()
        {
            mediaElementDeckA.CurrentStateChanged += new RoutedEventHandler(mediaElementDeckA_CurrentStateChanged);
            mediaElementDeckB.CurrentStateChanged += new RoutedEventHandler(mediaElementDeckB_CurrentStateChanged);
            mediaElementDeckA.DownloadProgressChanged += new RoutedEventHandler(mediaElementDeckA_DownloadProgressChanged);
            mediaElementDeckB.DownloadProgressChanged += new RoutedEventHandler(mediaElementDeckB_DownloadProgressChanged);
            mediaElementDeckA.MediaEnded += new RoutedEventHandler(mediaElementDeckA_MediaEnded);
            mediaElementDeckB.MediaEnded += new RoutedEventHandler(mediaElementDeckB_MediaEnded);
            timer.Interval = TimeSpan.FromSeconds(0.1);
            timer.Tick += new EventHandler(timer_Tick);
            listBoxSongs.SelectionChanged += new SelectionChangedEventHandler(listBoxSongs_SelectionChanged);
            listBoxFolders.SelectionChanged += new SelectionChangedEventHandler(listBoxFolders_SelectionChanged);
            sliderSeek.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderSeek_ValueChanged);
        }

        /// <summary>
        /// Removing with a new delegate works because delegates to the same instance method compare
        /// equal. Used while a track is reloaded, so that resetting the sliders and changing the
        /// source do not fire seek, preload or selection handlers partway through.
        /// </summary>
        private void DissconnectEvents()
        {
            mediaElementDeckA.CurrentStateChanged -= new RoutedEventHandler(mediaElementDeckA_CurrentStateChanged);
            mediaElementDeckB.CurrentStateChanged -= new RoutedEventHandler(mediaElementDeckB_CurrentStateChanged);
            mediaElementDeckA.DownloadProgressChanged -= new RoutedEventHandler(mediaElementDeckA_DownloadProgressChanged);
            mediaElementDeckB.DownloadProgressChanged -= new RoutedEventHandler(mediaElementDeckB_DownloadProgressChanged);
            mediaElementDeckA.MediaEnded -= new RoutedEventHandler(mediaElementDeckA_MediaEnded);
            mediaElementDeckB.MediaEnded -= new RoutedEventHandler(mediaElementDeckB_MediaEnded);
            timer.Tick -= new EventHandler(timer_Tick);
            listBoxSongs.SelectionChanged -= new SelectionChangedEventHandler(listBoxSongs_SelectionChanged);
            listBoxFolders.SelectionChanged -= new SelectionChangedEventHandler(listBoxFolders_SelectionChanged);
            sliderSeek.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(sliderSeek_ValueChanged);
        }

        private void listBoxFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty entry navigates to the page URI cut at its last '/', so a/b/page.html
            // becomes a/b; any other entry is resolved relative to the current page URI.
            if(folders[listBoxFolders.SelectedIndex]=="")
            {
                string prefix = HtmlPage.Document.DocumentUri.AbsoluteUri.Substring(0, HtmlPage.Document.DocumentUri.AbsoluteUri.LastIndexOf("/"));

                HtmlPage.Window.Navigate(new Uri(prefix));
            }
            else
                HtmlPage.Window.Navigate(new Uri(HtmlPage.Document.DocumentUri, folders[listBoxFolders.SelectedIndex]));
        }

        /// <summary>
        /// Advances to the next track and hands playback to deck B, which the preload step should
        /// already have loaded paused. Past the last track nothing else happens, and
        /// CurrentlyPlaying is left one beyond the list.
        /// </summary>
        private void mediaElementDeckA_MediaEnded(object sender, RoutedEventArgs e)
        {
            CurrentlyPlaying++;

            if (songs.Count > CurrentlyPlaying)
            {
                timer.Stop();
                // Detaching the seek handler keeps the reset to 0 from being treated as a user
                // seek on the new deck.
                sliderSeek.ValueChanged -= sliderSeek_ValueChanged;
                sliderSeek.Value = 0.0;
                sliderSeekBackground.Value = 0.0;
                // SelectionChanged is detached so highlighting the new track does not run
                // button1_Click, which would reload the track onto a deck.
                listBoxSongs.SelectionChanged -= new SelectionChangedEventHandler(listBoxSongs_SelectionChanged);
                listBoxSongs.SelectedItem = listBoxSongs.Items[CurrentlyPlaying];
                listBoxSongs.SelectionChanged += new SelectionChangedEventHandler(listBoxSongs_SelectionChanged);

                PlayingDeckA = false;
                mediaElementDeckB.Position = TimeSpan.FromSeconds(0.0);
                mediaElementDeckB.Play();

                // Called directly because deck B may already be fully downloaded and raise no
                // further progress event; with PlayingDeckA now false, this preloads the following
                // track onto deck A.
                mediaElementDeckB_DownloadProgressChanged(new object(), new RoutedEventArgs());

                sliderSeek.ValueChanged += sliderSeek_ValueChanged;
                timer.Start();
            }
        }

        /// <summary>
        /// Mirror of deck A's handler with the decks swapped; PlayingDeckA goes back to true.
        /// </summary>
        private void mediaElementDeckB_MediaEnded(object sender, RoutedEventArgs e)
        {
            CurrentlyPlaying++;

            if (songs.Count > CurrentlyPlaying)
            {
                timer.Stop();
                sliderSeek.ValueChanged -= sliderSeek_ValueChanged;
                sliderSeek.Value = 0.0;
                sliderSeekBackground.Value = 0.0;
                listBoxSongs.SelectionChanged -= new SelectionChangedEventHandler(listBoxSongs_SelectionChanged);
                listBoxSongs.SelectedItem = listBoxSongs.Items[CurrentlyPlaying];
                listBoxSongs.SelectionChanged += new SelectionChangedEventHandler(listBoxSongs_SelectionChanged);
                PlayingDeckA = true;

                mediaElementDeckA.Position = TimeSpan.FromSeconds(0.0);
                mediaElementDeckA.Play();
                mediaElementDeckA_DownloadProgressChanged(new object(), new RoutedEventArgs());

                sliderSeek.ValueChanged += sliderSeek_ValueChanged;
                timer.Start();
            }
        }

        /// <summary>
        /// Preloads onto the idle deck only when deck A is active, has reached a download progress
        /// of 1.0, and a next track exists. With 3 songs and CurrentlyPlaying 1, song 2 is loaded;
        /// with CurrentlyPlaying 2, nothing is. AutoPlay false keeps it silent until MediaEnded
        /// calls Play.
        /// </summary>
        private void mediaElementDeckA_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            if (mediaElementDeckA.DownloadProgress == 1.0 && PlayingDeckA && songs.Count > CurrentlyPlaying+1)
            {
                mediaElementDeckB.AutoPlay = false;
                mediaElementDeckB.Source = new Uri(songs[CurrentlyPlaying + 1]);
            }
        }
        /// <summary>
        /// Same rule with deck B active, preloading onto deck A.
        /// </summary>
        private void mediaElementDeckB_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            if (mediaElementDeckB.DownloadProgress == 1.0 && PlayingDeckA == false && songs.Count > CurrentlyPlaying+1)
            {
                mediaElementDeckA.AutoPlay = false;
                mediaElementDeckA.Source = new Uri(songs[CurrentlyPlaying + 1]);
            }
        }

        private void listBoxSongs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting the caption to Play and clearing paused makes the click handler treat this as
            // a new start rather than a pause or a resume.
            buttonPlay.Content = "Play";
            paused = false;
            // Next, Previous and clicks on the list all start playback through this call.
            button1_Click(new object(), new RoutedEventArgs());
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // DownloadProgress runs from 0 to 1, so 0.5 shows as 50%.
            textBlockm1.Text = "Deck A Buffer: " + (mediaElementDeckA.DownloadProgress * 100) + "%";
            textBlockm2.Text = "Deck B Buffer: " + (mediaElementDeckB.DownloadProgress * 100) + "%";

            if (PlayingDeckA)
            {
                // Trailing zeros of the fractional seconds are trimmed, so 00:01:05.5000000 shows
                // as 00:01:05.5 and a whole second such as 00:01:00 stays as it is.
                textBlockTime.Text = mediaElementDeckA.Position.ToString(@"hh\:mm\:ss\.FFFFFFF").TrimEnd('.');
                // Only the background slider follows playback; writing sliderSeek here would fire
                // its ValueChanged and seek on every tick.
                sliderSeekBackground.Value = mediaElementDeckA.Position.TotalSeconds;
            }
            else
            {
                textBlockTime.Text = mediaElementDeckB.Position.ToString(@"hh\:mm\:ss\.FFFFFFF").TrimEnd('.');
                sliderSeekBackground.Value = mediaElementDeckB.Position.TotalSeconds;
            }


        }

        /// <summary>
        /// Builds songs and folders from the resources song0, song1, … and folder0, folder1, …,
        /// stopping at the first missing index, so a gap hides every entry after it.
        /// </summary>
        private void GetPlayList()
        {
            string fullPath=HtmlPage.Document.DocumentUri.LocalPath;
            // The local path must contain '&GUID='; otherwise IndexOf returns -1 and Substring
            // throws. The query tail is kept to append to the directory entry.
            string query = fullPath.Substring(fullPath.IndexOf("&GUID="));
            fullPath = fullPath.Substring(0, fullPath.LastIndexOf("/"));
           
            if (!string.IsNullOrEmpty(fullPath) || fullPath!="/")
            {
                folders.Add(fullPath + query);

                // Shown as the directory plus '/..'; the target stored at the same index in
                // folders is that directory with the query appended.
                listBoxFolders.Items.Add(fullPath + "/..");
            }

            int count = 0;
            while (Application.Current.Resources.Contains("song" + count.ToString()))
            {
                // Values are URL-decoded before they are used as Uri strings.
                string currentTrack=System.Windows.Browser.HttpUtility.UrlDecode(Application.Current.Resources["song"+count.ToString()].ToString());
                songs.Add(currentTrack);

                // The display name is the text between the last '/' and '&GUID', so
                // a/b/song.mp3&GUID=7 gives song.mp3; a value without '&GUID' makes Substring
                // throw.
                string parsed = currentTrack.Substring(currentTrack.LastIndexOf("/") + 1);
                parsed = parsed.Substring(0, parsed.IndexOf("&GUID"));

                listBoxSongs.Items.Add(parsed);

                count++;
            }

            count = 0;
            while (Application.Current.Resources.Contains("folder" + count.ToString()))
            {
                string currentTrack = System.Windows.Browser.HttpUtility.UrlDecode(Application.Current.Resources["folder" + count.ToString()].ToString());
                folders.Add(currentTrack);

                string parsed = currentTrack.Substring(currentTrack.LastIndexOf("/") + 1);
                parsed = parsed.Substring(0, parsed.IndexOf("&GUID"));

                listBoxFolders.Items.Add(parsed);

                count++;
            }


            // Pre-selects the first track so Play has a target.
            if (songs.Count > 0)
            {
                listBoxSongs.SelectedItem = listBoxSongs.Items[0];
            }
        }

        /// <summary>
        /// Dispatches on the button caption, which doubles as the player state. Play with paused
        /// set resumes the active deck, Play without it loads the list selection, and Pause pauses
        /// both decks. Exceptions from the media calls are shown in a message box.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (buttonPlay.Content.ToString() == "Play")
                {
                    if (paused == true)
                    {
                        if (PlayingDeckA)
                        {
                            mediaElementDeckA.Play();
                        }
                        else
                        {
                            mediaElementDeckB.Play();
                        }
                        paused = false;
                        buttonPlay.Content = "Pause";
                    }
                    else
                    {
                        // The list selection decides the track; -1, meaning nothing is selected,
                        // skips loading and leaves the caption at Play.
                        CurrentlyPlaying = listBoxSongs.SelectedIndex;

                        if (CurrentlyPlaying >= 0 && songs.Count > CurrentlyPlaying)
                        {
                            DissconnectEvents();
                            timer.Stop();
                            // The track goes onto whichever deck is active, so after a hand-off it
                            // loads on deck B. The idle deck keeps any earlier preload until the
                            // active deck finishes downloading and replaces it.
                            if (PlayingDeckA)
                            {
                                mediaElementDeckA.Pause();
                                mediaElementDeckA.Stop();
                                sliderSeek.Value = 0.0;
                                sliderSeekBackground.Value = 0.0;
                                // AutoPlay true starts playback as soon as the media opens, unlike
                                // the paused preload path.
                                mediaElementDeckA.AutoPlay = true;
                                mediaElementDeckA.Source = new Uri(songs[CurrentlyPlaying]);
                                mediaElementDeckA.Play();
                            }
                            else
                            {
                                mediaElementDeckB.Stop();
                                sliderSeek.Value = 0.0;
                                sliderSeekBackground.Value = 0.0;
                                mediaElementDeckB.AutoPlay = true;
                                mediaElementDeckB.Source = new Uri(songs[CurrentlyPlaying]);
                                mediaElementDeckB.Play();
                            }
                            // Reattached only after Source is set, so the reset and load above run
                            // without any handlers firing.
                            ConnectEvents();
                            timer.Start();
                            buttonPlay.Content = "Pause";
                            paused = false;
                        }
                    }
                }
                else if (buttonPlay.Content.ToString() == "Pause")
                {
                    // Pausing both decks covers whichever one is active.
                    mediaElementDeckA.Pause();
                    mediaElementDeckB.Pause();
                    buttonPlay.Content = "Play";
                    paused = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Only the active deck sets the slider range, so opening a track on the idle deck does not
        /// change it. A 3-minute track sets both Maximum values to 180.
        /// </summary>
        private void mediaElementDeckA_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            if (mediaElementDeckA.CurrentState == System.Windows.Media.MediaElementState.Playing && PlayingDeckA==true)
            {
                sliderSeek.Maximum = mediaElementDeckA.NaturalDuration.TimeSpan.TotalSeconds;
                sliderSeekBackground.Maximum = mediaElementDeckA.NaturalDuration.TimeSpan.TotalSeconds;
            }
        }

        private void mediaElementDeckB_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            if (mediaElementDeckB.CurrentState == System.Windows.Media.MediaElementState.Playing && PlayingDeckA == false)
            {
                sliderSeek.Maximum = mediaElementDeckB.NaturalDuration.TimeSpan.TotalSeconds;
                sliderSeekBackground.Maximum = mediaElementDeckB.NaturalDuration.TimeSpan.TotalSeconds;
            }
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                paused = false;
                // Past the last track the list box setter throws; the empty catch leaves the selection
                // unchanged.
                listBoxSongs.SelectedIndex = listBoxSongs.SelectedIndex + 1;
            }
            catch { }
        }

        private void buttonPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                paused = false;
                // Stops at the first track, since -1 would clear the selection.
                listBoxSongs.SelectedIndex = Math.Max(listBoxSongs.SelectedIndex - 1, 0);
            }
            catch { }
        }

        /// <summary>
        /// Any change to sliderSeek while this handler is attached, including one made in code,
        /// seeks the active deck and resumes it, so the caption switches to Pause even if playback
        /// was paused.
        /// </summary>
        private void sliderSeek_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            paused = false;
            buttonPlay.Content = "Pause";
            if (PlayingDeckA)
            {
                mediaElementDeckA.Pause();
                mediaElementDeckA.Position = TimeSpan.FromSeconds(sliderSeek.Value);
                mediaElementDeckA.Play();
            }
            else
            {
                mediaElementDeckB.Pause();
                mediaElementDeckB.Position = TimeSpan.FromSeconds(sliderSeek.Value);
                mediaElementDeckB.Play();
            }
        }


        /// <summary>
        /// Both decks get the same volume, so a hand-off to the other deck keeps the level.
        /// </summary>
        private void sliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                mediaElementDeckA.Volume = sliderVolume.Value;
                mediaElementDeckB.Volume = sliderVolume.Value;
            }
            catch { }
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Stops both decks; clearing paused makes the next Play reload the selected track from the
        /// start instead of resuming.
        /// </summary>
        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
            mediaElementDeckA.Stop();
            mediaElementDeckB.Stop();
            buttonPlay.Content = "Play";
            paused = false;
        }
    }
}
