/*
 * Plays the editor's video under the control of bound view-model properties and reports its length
 * and position in milliseconds. Changes to State run ApplyState, which calls Play, Pause or Stop
 * and starts or stops a 100 ms timer. While the video plays, the timer copies Position into
 * Current with the ticking flag set. Any other change of Current, and each new Seek value, moves
 * Position. MediaOpened fills in Duration and reapplies State, and MediaEnded puts State back to
 * Stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    /// <summary>
    /// The editor's player. The locator creates it, so it binds itself to the editor's view model
    /// (MySource, VideoState, SpeedRatio,
    /// IsScrubbingEnabled) and offers its times in milliseconds for the timeline:
    /// Duration once the file is open, Current while playing, and Seek to jump.
    /// </summary>
    public class OverrideMediaElement : MediaElement
    {
        /// <summary>
        /// Defaults to Stop, so nothing plays until the view model asks for Play.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(VideoState), typeof(OverrideMediaElement),
                new PropertyMetadata(VideoState.Stop, (d, e) => ((OverrideMediaElement)d).ApplyState()));

        /// <summary>
        /// Copied into SpeedRatio, so 2.0 plays at double speed.
        /// </summary>
        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register("Speed", typeof(double), typeof(OverrideMediaElement),
                new PropertyMetadata(1.0, (d, e) => ((OverrideMediaElement)d).SpeedRatio = (double)e.NewValue));

        /// <summary>
        /// Stays 100 until an opened file reports a length.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double), typeof(OverrideMediaElement), new PropertyMetadata(100.0));

        /// <summary>
        /// Two-way by default, so the timer's writes reach the timeline.
        /// </summary>
        public static readonly DependencyProperty CurrentProperty =
            DependencyProperty.Register("Current", typeof(double), typeof(OverrideMediaElement),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((OverrideMediaElement)d).OnCurrentChanged()));

        /// <summary>
        /// The callback runs only when the value changes, so writing the same time twice jumps
        /// once.
        /// </summary>
        public static readonly DependencyProperty SeekProperty =
            DependencyProperty.Register("Seek", typeof(double), typeof(OverrideMediaElement),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((OverrideMediaElement)d).GoTo((double)e.NewValue)));

        /// <summary>
        /// The timeline therefore moves in steps of up to 100 ms.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        /// <summary>
        /// Set while the timer copies the position into Current, so that copy is not taken for a
        /// jump.
        /// </summary>
        private bool ticking;

        public OverrideMediaElement()
        {
            // Manual is needed for Play, Pause and Stop to take effect; Close frees the file on
            // unload.
            LoadedBehavior = MediaState.Manual;
            UnloadedBehavior = MediaState.Close;
            SetBinding(SourceProperty, "MySource");
            SetBinding(StateProperty, "VideoState");
            SetBinding(SpeedProperty, "SpeedRatio");
            SetBinding(ScrubbingEnabledProperty, "IsScrubbingEnabled");
            MediaOpened += (s, e) =>
            {
                // Media without a known length (no TimeSpan) keeps the previous Duration.
                if (NaturalDuration.HasTimeSpan)
                {
                    Duration = NaturalDuration.TimeSpan.TotalMilliseconds;
                }
                // Reapplies the bound state so the new file plays or stays stopped as VideoState
                // says.
                ApplyState();
            };
            // SetCurrentValue keeps the binding to VideoState instead of replacing it.
            MediaEnded += (s, e) => SetCurrentValue(StateProperty, VideoState.Stop);
            // The timer would keep a closed editor's player alive.
            Unloaded += (s, e) => timer.Stop();
            timer.Tick += (s, e) =>
            {
                // Raised only around this write, so OnCurrentChanged skips the seek for timer
                // updates.
                ticking = true;
                Current = Position.TotalMilliseconds;
                ticking = false;
            };
        }

        public VideoState State
        {
            get { return (VideoState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public double Current
        {
            get { return (double)GetValue(CurrentProperty); }
            set { SetValue(CurrentProperty, value); }
        }

        public double Seek
        {
            get { return (double)GetValue(SeekProperty); }
            set { SetValue(SeekProperty, value); }
        }

        private void ApplyState()
        {
            switch (State)
            {
                case VideoState.Play:
                    Play();
                    timer.Start();
                    break;
                case VideoState.Pause:
                    Pause();
                    timer.Stop();
                    break;
                default:
                    Stop();
                    timer.Stop();
                    break;
            }
        }

        /// <summary>
        /// A change while ticking is false comes from the timeline, e.g. a drag to 5000 that moves
        /// Position to 5 s.
        /// </summary>
        private void OnCurrentChanged()
        {
            if (!ticking)
            {
                GoTo(Current);
            }
        }

        private void GoTo(double milliseconds)
        {
            Position = TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
