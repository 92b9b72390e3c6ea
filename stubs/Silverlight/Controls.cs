// Stand-in for Silverlight's controls (System.Windows.Controls), with a plain media device that makes no sound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class StackPanel : FrameworkElement
    {
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }
        public event RoutedEventHandler Click;

        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
        public override string ToString() => Content?.ToString();
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public override string ToString() => Text;
    }

    public class Slider : FrameworkElement
    {
        private double value;

        public double Maximum { get; set; }
        /// <summary>
        /// ValueChanged passes empty arguments in this stub, while Silverlight's
        /// RoutedPropertyChangedEventArgs carry OldValue and NewValue.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return value; }
            // The stub stores any value, even above Maximum or below zero, while Silverlight's
            // Slider keeps Value between Minimum and Maximum.
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }

        public override string ToString() => Value + " of " + Maximum;
    }

    /// <summary>
    /// These arguments are empty in this stub, while Silverlight's SelectionChangedEventArgs carry
    /// AddedItems and RemovedItems.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : FrameworkElement
    {
        private int selectedIndex = -1;

        public List<object> Items { get; } = new List<object>();
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>An index outside -1..Count-1 throws; -1 clears the selection.</summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count)
                    throw new ArgumentOutOfRangeException(nameof(value));
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex < 0 ? null : Items[selectedIndex]; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        public override string ToString() => string.Join(", ", Items.Select((item, i) => (i == selectedIndex ? "*" : "") + item));
    }

    /// <summary>
    /// Fetches its source over HTTP and takes the duration from the PCM WAV header; the position is
    /// the wall clock while playing. Its events come from the dispatcher, never from the setter or
    /// method that caused them.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private static readonly HttpClient http = new HttpClient();
        private Uri source;
        private TimeSpan position;
        private DateTime started;
        private bool playRequested;
        private int opens, runs;

        public bool AutoPlay { get; set; } = true;
        public double Volume { get; set; } = 0.5;
        public double DownloadProgress { get; private set; }
        public Duration NaturalDuration { get; private set; }
        public MediaElementState CurrentState { get; private set; }
        public event RoutedEventHandler CurrentStateChanged, DownloadProgressChanged, MediaEnded;

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                int open = ++opens;
                DownloadProgress = 0;
                position = TimeSpan.Zero;
                playRequested = false;
                SetState(MediaElementState.Opening);
                dispatcher.BeginInvoke(() => Open(open));
            }
        }

        public TimeSpan Position
        {
            get { return CurrentState == MediaElementState.Playing ? DateTime.UtcNow - started : position; }
            set
            {
                position = value;
                started = DateTime.UtcNow - value;
            }
        }

        public void Play()
        {
            if (CurrentState == MediaElementState.Opening)
                playRequested = true;
            else if (CurrentState == MediaElementState.Stopped || CurrentState == MediaElementState.Paused)
                SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            if (CurrentState != MediaElementState.Playing)
                return;
            position = Position;
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            position = TimeSpan.Zero;
            if (CurrentState == MediaElementState.Playing || CurrentState == MediaElementState.Paused)
                SetState(MediaElementState.Stopped);
        }

        public override string ToString() => CurrentState + " " + Position + " of " + NaturalDuration.TimeSpan + " volume " + Volume + " " + Source;

        private void Open(int open)
        {
            if (open != opens)
                return;
            try
            {
                byte[] wav = http.GetByteArrayAsync(source).Result;
                int chunk = 12;
                while (Encoding.ASCII.GetString(wav, chunk, 4) != "data")
                    chunk += 8 + BitConverter.ToInt32(wav, chunk + 4);
                // Data bytes over the byte rate of the fmt chunk, which follows the RIFF header.
                NaturalDuration = new Duration(TimeSpan.FromSeconds((double)BitConverter.ToInt32(wav, chunk + 4) / BitConverter.ToInt32(wav, 28)));
            }
            catch (Exception)
            {
                // A failed download or header read only moves the stub to Closed, while
                // Silverlight also raises a MediaFailed event, which this stub lacks.
                SetState(MediaElementState.Closed);
                return;
            }
            DownloadProgress = 1.0;
            // DownloadProgress goes straight from 0 to 1 with a single DownloadProgressChanged,
            // while Silverlight raises that event repeatedly as a download proceeds.
            Raise(() => DownloadProgressChanged);
            SetState(AutoPlay || playRequested ? MediaElementState.Playing : MediaElementState.Stopped);
        }

        private void SetState(MediaElementState state)
        {
            if (CurrentState == state)
                return;
            CurrentState = state;
            if (state == MediaElementState.Playing)
            {
                started = DateTime.UtcNow - position;
                int run = ++runs;
                dispatcher.BeginInvoke(() => WatchEnd(run));
            }
            Raise(() => CurrentStateChanged);
        }

        private void WatchEnd(int run)
        {
            if (run != runs || CurrentState != MediaElementState.Playing)
                return;
            TimeSpan left = NaturalDuration.TimeSpan - Position;
            if (left > TimeSpan.Zero)
            {
                dispatcher.Post(() => WatchEnd(run), DateTime.UtcNow + left);
                return;
            }
            Pause();
            position = NaturalDuration.TimeSpan;
            Raise(() => MediaEnded);
        }

        private void Raise(Func<RoutedEventHandler> handler) => dispatcher.BeginInvoke(() => handler()?.Invoke(this, new RoutedEventArgs()));
    }
}

namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Playing,
        Paused,
        Stopped
    }
}
