/*
 * Implements a timeline control for the video editor. Pressing and dragging moves a preview
 * slider; on release the main slider takes that position, which is turned into the interval
 * between the nearest cut points on either side. View models drive the control through bound lists
 * of cut points, deleted intervals and highlighted remaining intervals. Bool properties act as
 * one-shot commands: setting one to true runs cut, delete, single-segment export or final export,
 * and the control sets it back to false. Positions are kept both as pixel X offsets within
 * ActualWidth and as values between Minimum and Maximum, and the export code reads those values as
 * milliseconds. Final export subtracts the deleted intervals from the whole range and then either
 * exports one range through CameraHelper or stream-copies several pieces with FFmpeg and
 * concatenates them.
 */
namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CommonServiceLocator;
    using ScreenRecorderLeClient.Classes.NetPowHelp;
    using ScreenRecorderLeClient.ViewModels.VideoEditing;
    using ScreenRecorderLeClient.Views.Tools;
    using ScreenRecorderPlus.Core.Configs;
    using ScreenRecorderPlus.Core.Helpers;
    using ScreenRecorderPlus.Core.Utils;
    /// <summary>
    /// OverrideSlider.xaml 的交互逻辑
    /// </summary>
    public partial class OverrideSlider : UserControl
    {
        /// <summary>
        /// Changing Value, from a binding or from code, runs OnValueChanged. That method first
        /// moves ValueSetter past any deleted interval the position falls in, and then raises
        /// ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(OverrideSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((OverrideSlider)d).OnValueChanged()));

        /// <summary>
        /// ValueSetter is the position this control pushes back to its binding, both after a mouse
        /// release and when SkipDeleteVideoInterval jumps over a deleted interval. Two-way binding
        /// is requested through both the options flag and the initializer, which set the same
        /// setting.
        /// </summary>
        public static readonly DependencyProperty ValueSetterProperty =
            DependencyProperty.Register(
                "ValueSetter",
                typeof(double),
                typeof(OverrideSlider),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    BindsTwoWayByDefault = true
                });

        /// <summary>
        /// Minimum and Maximum bound the value range used to map between pixels and values, and the
        /// synthetic interval ends at the left and right edges take them as their CutValue.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                "Maximum",
                typeof(double),
                typeof(OverrideSlider),
                new PropertyMetadata(100.0));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                "Minimum",
                typeof(double),
                typeof(OverrideSlider),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register(
                "TickFrequency",
                typeof(double),
                typeof(OverrideSlider),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Cut points are counted through a non-generic IList cast, so CutAreaRecord treats a bound
        /// sequence that is not an IList as having no cut points.
        /// </summary>
        public static readonly DependencyProperty VideoCutPointCollectionProperty =
           DependencyProperty.Register(
               "VideoCutPointCollection",
               typeof(IEnumerable<VideoCutPositionRecord>),
               typeof(OverrideSlider),
               new PropertyMetadata(null));

        /// <summary>
        /// The registered name must match the CLR wrapper VideoDeleteAreaCollection for XAML
        /// bindings by that name to resolve.
        /// </summary>
        public static readonly DependencyProperty VideoDeleteAreaCollectionProperty =
           DependencyProperty.Register(
               "VideoDeleteAreaCollection",
               typeof(IEnumerable<VideoCutIntervalRecord>),
               typeof(OverrideSlider),
               new PropertyMetadata(null));

        /// <summary>
        /// ShowRemainInterval clears and refills this list in place, so it only shows anything when
        /// the bound object is a mutable IList. The property itself is never reassigned here.
        /// </summary>
        public static readonly DependencyProperty VideoHighlightAreaCollectionProperty =
           DependencyProperty.Register(
               "VideoHighlightAreaCollection",
               typeof(IEnumerable<VideoRemainIntervalRecord>),
               typeof(OverrideSlider),
               new PropertyMetadata(null));

        /// <summary>
        /// CutCommand works as a one-shot trigger: setting it to true runs CutVideo, and the
        /// finally block sets it back to false whether or not the cut throws. The two-way binding
        /// then sees false, so a later true is a real change again. The reset re-enters this
        /// callback with false, which does nothing.
        /// </summary>
        public static readonly DependencyProperty CutCommandProperty =
            DependencyProperty.Register(
                "CutCommand",
                typeof(bool),
                typeof(OverrideSlider),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) =>
                    {
                        if (d is OverrideSlider self)
                        {
                            try
                            {
                                if ((bool)e.NewValue)
                                {
                                    self.CutVideo();
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                self.CutCommand = false;
                            }
                        }

                    }));

        /// <summary>
        /// Uses the same one-shot pattern as CutCommand, running DeleteVideo.
        /// </summary>
        public static readonly DependencyProperty DeleteCommandProperty =
           DependencyProperty.Register(
               "DeleteCommand",
               typeof(bool),
               typeof(OverrideSlider),
               new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   (d, e) =>
                   {
                       if (d is OverrideSlider self)
                       {
                           try
                           {
                               if ((bool)e.NewValue)
                               {
                                   self.DeleteVideo();
                               }
                           }
                           catch (Exception)
                           {
                               throw;
                           }
                           finally
                           {
                               self.DeleteCommand = false;
                           }
                       }

                   }));

        /// <summary>
        /// Uses the same one-shot pattern, running ExportVideoPart. Its bool result is discarded,
        /// so a refused or failed export shows up only through its message boxes and
        /// IsShowVideoEditView.
        /// </summary>
        public static readonly DependencyProperty ExportCommandProperty =
           DependencyProperty.Register(
               "ExportCommand",
               typeof(bool),
               typeof(OverrideSlider),
               new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   (d, e) =>
                   {
                       if (d is OverrideSlider self)
                       {
                           try
                           {
                               if ((bool)e.NewValue)
                               {
                                   self.ExportVideoPart();
                               }
                           }
                           catch (Exception)
                           {
                               throw;
                           }
                           finally
                           {
                               self.ExportCommand = false;
                           }
                       }

                   }));

        /// <summary>
        /// Uses the same one-shot pattern, running FinishedExportVideo.
        /// </summary>
        public static readonly DependencyProperty FinishedExportCommandProperty =
           DependencyProperty.Register(
               nameof(FinishedExportCommand),
               typeof(bool),
               typeof(OverrideSlider),
               new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   (d, e) =>
                   {
                       if (d is OverrideSlider self)
                       {
                           try
                           {
                               if ((bool)e.NewValue)
                               {
                                   self.FinishedExportVideo();
                               }
                           }
                           catch (Exception ex)
                           {
                               // The caller receives a plain Exception with the same message in
                               // place of the original exception object.
                               throw new Exception(ex.Message);
                           }
                           finally
                           {
                               self.FinishedExportCommand = false;
                           }
                       }

                   }));

        /// <summary>
        /// Raised after every change of Value, once any jump over a deleted interval has been
        /// applied.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// These hold the nearest cut points left and right of the current position, filled by
        /// CutAreaRecord. They are only updated when cut points exist, so otherwise they keep
        /// earlier values.
        /// </summary>
        public VideoCutPositionRecord startCutPoint = null;
        public VideoCutPositionRecord endCutPoint = null;
        /// <summary>
        /// Holds the interval around the current position; CutAreaRecord rebuilds it, and the cut,
        /// delete, export and highlight code read it.
        /// </summary>
        public VideoCutIntervalRecord cutPointArea = null;
        /// <summary>
        /// Only the X of _cutPoint is ever set, from the main slider's value. _cutValue keeps that
        /// value for the transactions and for the on-cut-point check in ExportVideoPart.
        /// </summary>
        Point _cutPoint = new Point();
        double _cutValue = 0;

        public OverrideSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Press state read by VideoSliderSetter_ValueChanged: 0 when no press is active, then 1 or
        /// 2 while the button is down.
        /// </summary>
        int pressChangeCount = 0;
        /// <summary>
        /// Presses that start on a Border are ignored, base handler included. Any other press
        /// captures the mouse, so moves and the release still arrive here after the pointer leaves
        /// the control, and shows the preview slider at the pressed position.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            Border border = e.OriginalSource as Border;
            if (border != null)
            {
                return;
            }
            pressChangeCount = 1;
            this.CaptureMouse();
            ShowVideoSliderSetter();
            SetVideoSliderSetterValue(e.GetPosition(this));
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Dragging updates the preview slider only while it is visible, that is, between a press
        /// and its release.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (VideoSliderSetterIsShow())
            {
                SetVideoSliderSetterValue(e.GetPosition(this));
            }
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// A release commits the preview position. The main slider takes the preview value,
        /// ValueSetter is pushed to its binding, the highlighted remaining interval is rebuilt and
        /// playback is set to paused. Releases on a Border are ignored, as presses are.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            Border border = e.OriginalSource as Border;
            if (border != null)
            {
                return;
            }
            pressChangeCount = 0;
            this.ReleaseMouseCapture();
            HideVideoSliderSetter();
            // The main slider must be set first, because ShowRemainInterval reads
            // videoSlider.Value to find the position.
            this.videoSlider.Value = this.videoSliderSetter.Value;
            NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "SeleCutPoints");
            this.ValueSetter = this.videoSliderSetter.Value;
            ShowRemainInterval();
            ServiceLocator.Current.GetInstance<VideoEditViewModel>().VideoState = VideoState.Pause;
            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// The preview slider's visibility is carried by its Opacity alone: 0.5 means shown and 0.0
        /// means hidden, and VideoSliderSetterIsShow tests for exactly 0.5.
        /// </summary>
        private void ShowVideoSliderSetter()
        {
            this.videoSliderSetter.Opacity = 0.5;
        }

        private void HideVideoSliderSetter()
        {
            this.videoSliderSetter.Opacity = 0.0;
        }

        private bool VideoSliderSetterIsShow()
        {
            return this.videoSliderSetter.Opacity == 0.5;
        }

        private void SetVideoSliderSetterValue(Point point)
        {
            // Maps a pixel X to a value by its fraction of the width. Example: X 100 on a
            // 400-pixel control with Minimum 0 and Maximum 60000 gives 100 / 400 * 60000 = 15000.
            this.videoSliderSetter.Value = point.X / this.ActualWidth * (this.Maximum - this.Minimum);
        }

        /// <summary>
        /// 光标选择点X位置
        /// </summary>
        private void CalculatePointXPosition()
        {
              this._cutValue = videoSlider.Value;
              // Inverse of SetVideoSliderSetterValue. Example: value 15000 with Minimum 0, Maximum
              // 60000 and width 400 gives 15000 / 60000 * 400 = 100.
              this._cutPoint.X = videoSlider.Value / (this.Maximum - this.Minimum) * this.ActualWidth;
        }

        /// <summary>
        /// //点的前面点、后面点的数据集合
        /// </summary>
        /// <param name="point"></param>
        private void CutAreaRecord(Point point)
        {
            // Finds the interval containing point.X from the nearest cut point strictly to the
            // left and strictly to the right. A side with no cut point gets a synthetic point at X
            // 0 with Minimum, or at ActualWidth with Maximum. Example: cut points at X 80 and 200
            // give 80 to 200 for point.X 100, and 200 to the right edge for point.X 250. A cut
            // point exactly at point.X belongs to neither side.
            if (this.VideoCutPointCollection as IList != null && (this.VideoCutPointCollection as IList).Count > 0)
            {
                var tempLeftCutPosList = this.VideoCutPointCollection.Where(p => p.CutPosX < point.X);//左侧的点集合
                var tempRightCutPosList = this.VideoCutPointCollection.Where(p => p.CutPosX > point.X);//右侧点的集合
                if (tempLeftCutPosList.Count() == 0)
                {
                    this.startCutPoint = new VideoCutPositionRecord() { CutPosX = 0, CutValue = this.Minimum };
                }
                else
                {
                    double LeftPosX = tempLeftCutPosList.Max(p => p.CutPosX);
                    // Picks the record whose X equals the maximum; when several records share that
                    // X, the first one wins.
                    this.startCutPoint = tempLeftCutPosList.FirstOrDefault(p => p.CutPosX == LeftPosX);
                }
                if (tempRightCutPosList.Count() == 0)
                {
                    this.endCutPoint = new VideoCutPositionRecord() { CutPosX = this.ActualWidth, CutValue = this.Maximum };
                }
                else
                {
                    double RightPosX = tempRightCutPosList.Min(p => p.CutPosX);
                    this.endCutPoint = tempRightCutPosList.FirstOrDefault(p => p.CutPosX == RightPosX);
                }
                this.cutPointArea = new VideoCutIntervalRecord() { StartCutPosition = startCutPoint, EndCutPosition = endCutPoint };
            }
            else
            {
                // Without cut points, the interval is the whole range, built from fresh records
                // each time.
                this.cutPointArea = new VideoCutIntervalRecord() { StartCutPosition = new VideoCutPositionRecord() { CutPosX = 0, CutValue = Minimum }, EndCutPosition = new VideoCutPositionRecord() { CutPosX = this.ActualWidth, CutValue = this.Maximum } };
            }
        }

        /// <summary>
        /// 跳转段赋值
        /// </summary>
        private void SkipDeleteVideoInterval()
        {
            // If the main slider's X lies inside a deleted interval, ends included, ValueSetter is
            // moved to that interval's end value, so the position jumps past the deleted part.
            this.CalculatePointXPosition();
            if (this.VideoDeleteAreaCollection as IList != null)
            {
                if ((this.VideoDeleteAreaCollection as IList).Count == 1)
                {
                    var deleteArea = VideoDeleteAreaCollection.FirstOrDefault(p => p.StartCutPosition.CutPosX <= _cutPoint.X && p.EndCutPosition.CutPosX >= _cutPoint.X);
                    if (deleteArea != null)
                    {
                        // With exactly one deleted interval, the end is written twice, first as
                        // one less. A dependency property raises no change for a set to its
                        // current value, so this makes the last write a real change even when
                        // ValueSetter already holds the end.
                        ValueSetter = deleteArea.EndCutPosition.CutValue - 1;
                        ValueSetter = deleteArea.EndCutPosition.CutValue;
                    }
                }
                else if ((this.VideoDeleteAreaCollection as IList).Count > 1)
                {
                    // With several deleted intervals, the first one in list order that contains
                    // the position is used, and the end is written once.
                    var deleteArea = VideoDeleteAreaCollection.FirstOrDefault(p => p.StartCutPosition.CutPosX <= _cutPoint.X && p.EndCutPosition.CutPosX >= _cutPoint.X);
                    if (deleteArea != null)
                    {
                        ValueSetter = deleteArea.EndCutPosition.CutValue;
                    }
                }
            }
        }

        /// <summary>
        /// 计算裁剪剩余的集合
        /// </summary>
        public void ShowRemainInterval()
        {
            // Rebuilds the highlight for the interval around the main slider's position. The list
            // ends up empty when that interval is in the delete list; otherwise it holds one
            // remaining interval with the same start and end records.
            CalculatePointXPosition();
            CutAreaRecord(_cutPoint);
            if (VideoHighlightAreaCollection as IList != null)
            {
                (VideoHighlightAreaCollection as IList).Clear();
                if (VideoDeleteAreaCollection as IList != null && (VideoDeleteAreaCollection as IList).Count > 0)
                {
                    // Matches with ==, against the cutPointArea object that CutAreaRecord has just
                    // built.
                    var tempDeleteArea = VideoDeleteAreaCollection.FirstOrDefault(p => p == cutPointArea);
                    if (tempDeleteArea != null)
                    {
                        (VideoHighlightAreaCollection as IList).Clear();
                        return;
                    }
                    (VideoHighlightAreaCollection as IList).Add(new VideoRemainIntervalRecord() { StartRemainPosition = cutPointArea.StartCutPosition, EndRemainPosition = cutPointArea.EndCutPosition });

                }
                else
                {
                    (VideoHighlightAreaCollection as IList).Add(new VideoRemainIntervalRecord() { StartRemainPosition = cutPointArea.StartCutPosition, EndRemainPosition = cutPointArea.EndCutPosition });

                }
            }
        }

        /// <summary>
        /// Reverts every second value change of the preview slider while a press is active. Trace:
        /// the press sets the count to 1, and its first change raises it to 2. The next change
        /// resets it to 0, restores the old value and ends at 1, and the change after that raises
        /// it to 2 again. The restoring set re-enters this handler while the count is 0 and so does
        /// nothing; release sets the count to 0.
        /// </summary>
        private void VideoSliderSetter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (pressChangeCount > 0)
            {
                if (pressChangeCount == 2)
                {
                    pressChangeCount = 0;
                    this.videoSliderSetter.Value = e.OldValue;
                }
                pressChangeCount++;
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double ValueSetter
        {
            get { return (double)GetValue(ValueSetterProperty); }
            set { SetValue(ValueSetterProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public IEnumerable<VideoCutPositionRecord> VideoCutPointCollection
        {
            get { return (IEnumerable<VideoCutPositionRecord>)GetValue(VideoCutPointCollectionProperty); }
            set { SetValue(VideoCutPointCollectionProperty, value); }
        }

        public IEnumerable<VideoCutIntervalRecord> VideoDeleteAreaCollection
        {
            get { return (IEnumerable<VideoCutIntervalRecord>)GetValue(VideoDeleteAreaCollectionProperty); }
            set { SetValue(VideoDeleteAreaCollectionProperty, value); }
        }

        public IEnumerable<VideoRemainIntervalRecord> VideoHighlightAreaCollection
        {
            get { return (IEnumerable<VideoRemainIntervalRecord>)GetValue(VideoHighlightAreaCollectionProperty); }
            set { SetValue(VideoHighlightAreaCollectionProperty, value); }
        }

        public bool CutCommand
        {
            get { return (bool)GetValue(CutCommandProperty); }
            set { SetValue(CutCommandProperty, value); }
        }

        public bool DeleteCommand
        {
            get { return (bool)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public bool ExportCommand
        {
            get { return (bool)GetValue(ExportCommandProperty); }
            set { SetValue(ExportCommandProperty, value); }
        }

        public bool FinishedExportCommand
        {
            get { return (bool)GetValue(FinishedExportCommandProperty); }
            set { SetValue(FinishedExportCommandProperty, value); }
        }

        private void OnValueChanged()
        {
            // ValueChanged handlers therefore see ValueSetter already moved off any deleted
            // interval.
            SkipDeleteVideoInterval();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CutVideo()
        {
            // Cut and delete both locate the interval around the current position and wrap the
            // pixel point, the value and the interval in a transaction pushed onto the shared
            // TransactionManager. Neither method edits the bound lists directly.
            CalculatePointXPosition();
            CutAreaRecord(_cutPoint);
            var transaction = new CutTransaction(this, _cutPoint, _cutValue, cutPointArea);
            TransactionManager.Instance.PushTransaction(transaction);
        }

        private void DeleteVideo()
        {
            CalculatePointXPosition();
            CutAreaRecord(_cutPoint);
            var transaction = new DeleteTransaction(this, _cutPoint, _cutValue, cutPointArea);
            TransactionManager.Instance.PushTransaction(transaction);
        }

        /// <summary>
        /// 导出区间视频片段
        /// </summary>
        private bool ExportVideoPart()  
        {
            // Exports only the interval around the current position. Each of three refusals shows
            // a message and returns false: no cut points yet, the interval is in the delete list,
            // or the position sits exactly on a cut point.
            this.CalculatePointXPosition();
            this.CutAreaRecord(_cutPoint);
            if (this.startCutPoint != null && this.endCutPoint != null)
            {
                // When both neighbours are set, the interval is rebuilt from copies of their X and
                // value, so it shares no records with the cut point list. The == lookup in the
                // delete list below compares against these new objects.
                cutPointArea = new VideoCutIntervalRecord() { StartCutPosition = new VideoCutPositionRecord() { CutPosX = startCutPoint.CutPosX, CutValue = startCutPoint.CutValue }, EndCutPosition = new VideoCutPositionRecord() { CutPosX = endCutPoint.CutPosX, CutValue = endCutPoint.CutValue } };
            }
            try
            {
                // This refusal applies only when the collection is an IList. A null collection
                // skips it, and the later FirstOrDefault call then throws ArgumentNullException,
                // which the catch rethrows as a plain Exception.
                if (this.VideoCutPointCollection as IList != null && (this.VideoCutPointCollection as IList).Count == 0)
                {
                    MessageBox.Show("请先裁剪视频，再选择要导出的视频片段");
                    return false;
                }
                if (this.VideoDeleteAreaCollection as IList != null && (this.VideoDeleteAreaCollection as IList).Count > 0)
                {
                    var tempDeleteArea = VideoDeleteAreaCollection.FirstOrDefault(p => p == cutPointArea);
                    if (tempDeleteArea != null)
                    {
                        MessageBox.Show("已经删除此片段，无法导出该区间视频片段");
                        return false;
                    }
                }
                // Compares X and value with exact floating-point equality, so only a position
                // placed right on a cut point is refused.
                var tempVideoCutPosPoint = VideoCutPointCollection.FirstOrDefault(p => p.CutPosX == _cutPoint.X && p.CutValue == _cutValue);
                if (tempVideoCutPosPoint != null)
                {
                    MessageBox.Show("请选择要导出的视频片段");
                    return false;
                }
                string filePath = this.CreateExportFilePath();
                ServiceLocator.Current.GetInstance<VideoEditViewModel>().OutPutPath = filePath;
                string inputPath = ServiceLocator.Current.GetInstance<VideoEditViewModel>().InPutPath;
                // CutValue is read as milliseconds, and duration is the segment's
                // length, not its end. Example: start 12000 and end 45000 give a start of 00:00:12
                // and a length of 00:00:33.
                TimeSpan startTime = TimeSpan.FromMilliseconds(cutPointArea.StartCutPosition.CutValue);
                TimeSpan duration = TimeSpan.FromMilliseconds(cutPointArea.EndCutPosition.CutValue - cutPointArea.StartCutPosition.CutValue);
                bool isFinallyExportSuccess = CameraHelper.ExportVideo(inputPath, startTime, duration, filePath);
                // The edit view's visibility flag is set to the export result, whether it
                // succeeded or failed.
                ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsShowVideoEditView = isFinallyExportSuccess;
                if (!isFinallyExportSuccess)
                {
                    MessageBox.Show("视频片段未导出成功，请重试");
                    return false;
                }
                return isFinallyExportSuccess;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private void FinishedExportVideo()
        {
            try
            {
                // The cast here is to the generic IList<T>, unlike the rest of the control. With
                // no cut points, the edit view is hidden and nothing is exported.
                if (this.VideoCutPointCollection as IList<VideoCutPositionRecord> != null && (this.VideoCutPointCollection as IList<VideoCutPositionRecord>).Count == 0)
                {
                    ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsShowVideoEditView = false;
                    return;
                }
                if (this.VideoDeleteAreaCollection as IList<VideoCutIntervalRecord> != null && (this.VideoDeleteAreaCollection as IList<VideoCutIntervalRecord>).Count > 0)
                {
                    // With deleted intervals, the kept ranges start as one range from Minimum to
                    // Maximum. The deletions are subtracted in ascending start order, and whatever
                    // remains is exported into a new file.
                    var SortedDeleteRange = (this.VideoDeleteAreaCollection as IList<VideoCutIntervalRecord>).OrderBy(p => p.StartCutPosition.CutValue).ToList();
                    List<VideoCutIntervalRecord> TotallyVideoRange = new List<VideoCutIntervalRecord> { new VideoCutIntervalRecord() { StartCutPosition = new VideoCutPositionRecord() { CutPosX = 0, CutValue = this.Minimum }, EndCutPosition = new VideoCutPositionRecord() { CutPosX = this.ActualWidth, CutValue = this.Maximum } } };
                    UpdateExportVideoList(TotallyVideoRange, SortedDeleteRange);
                    bool isFinallyExportSuccess = VideoFinallyExportProcess(TotallyVideoRange);
                    ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsShowVideoEditView = isFinallyExportSuccess;
                    return;
                }
                else
                {
                    
                    // Without deleted intervals, the AskMergeVideo dialog is shown modally over
                    // the edit window with its mask visible. Only a true result closes the edit
                    // window, with DialogResult true.
                    AskMergeVideo mergeVideo = new AskMergeVideo() { Owner = ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow };
                    ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.bdMask.Visibility = Visibility.Visible;
                    mergeVideo.ShowDialog();
                    ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.bdMask.Visibility = Visibility.Hidden;
                    if (mergeVideo.DialogResult == true)
                    {
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.DialogResult = true;
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().ViewEditWindow.Close();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 对于排序后的区间目标区间进行排序后，修改成要导出的视频数组
        /// </summary>
        /// <param name="TotallyVideoRange">表示视频不能再拆分的时间数组段</param>
        /// <param name="SortedDeleteRange">表示将删除的视频区间</param>
        public void UpdateExportVideoList(List<VideoCutIntervalRecord> TotallyVideoRange, IList<VideoCutIntervalRecord> SortedDeleteRange)
        {
            // Subtracts each deletion from the kept range that fully contains it, replacing that
            // range in place so the list stays in time order. Example: kept 0 to 60000 with
            // deletions 0 to 10000, 20000 to 30000 and 50000 to 60000 first gives 10000 to 60000.
            // It then gives 10000 to 20000 plus 30000 to 60000, and finally 10000 to 20000 plus
            // 30000 to 50000.
            for (int i = 0; i < SortedDeleteRange.Count; i++)
            {
                VideoCutIntervalRecord delRange = SortedDeleteRange[i];
                // Each deletion must lie inside one kept range, bounds included; if no range
                // contains it, TRange is null and the next line throws NullReferenceException. A
                // deletion that overlaps an earlier one falls into this case once the earlier one
                // has been cut out.
                VideoCutIntervalRecord TRange = TotallyVideoRange.FirstOrDefault(p => delRange.StartCutPosition.CutValue >= p.StartCutPosition.CutValue && delRange.EndCutPosition.CutValue <= p.EndCutPosition.CutValue);
                if (TRange.StartCutPosition.CutValue == delRange.StartCutPosition.CutValue)
                {

                    VideoCutIntervalRecord nRange = new VideoCutIntervalRecord() { StartCutPosition = delRange.EndCutPosition, EndCutPosition = TRange.EndCutPosition };
                    int TRangeIndex = TotallyVideoRange.IndexOf(TRange);
                    TotallyVideoRange.RemoveAt(TRangeIndex);
                    // A deletion covering its whole kept range leaves a zero-length remainder. The
                    // range is dropped and the loop stops, so any later deletions are not applied.
                    if (nRange.StartCutPosition.CutValue == nRange.EndCutPosition.CutValue)
                    {
                        break;
                    }
                    TotallyVideoRange.Insert(TRangeIndex, nRange);
                }
                else if (TRange.EndCutPosition.CutValue == delRange.EndCutPosition.CutValue)
                {
                    // A deletion that ends where the range ends keeps only the part before it.
                    VideoCutIntervalRecord nRange = new VideoCutIntervalRecord() { StartCutPosition = TRange.StartCutPosition, EndCutPosition = delRange.StartCutPosition };
                    int TRangeIndex = TotallyVideoRange.IndexOf(TRange);
                    TotallyVideoRange.RemoveAt(TRangeIndex);
                    TotallyVideoRange.Insert(TRangeIndex, nRange);
                }
                else
                {
                    //创建一条前段VideoCutIntervalRecord后段的VideoCutIntervalRecord记录
                    //删除掉之前的VideoCutIntervalRecord记录
                    VideoCutIntervalRecord FrontRange = new VideoCutIntervalRecord() { StartCutPosition = TRange.StartCutPosition, EndCutPosition = delRange.StartCutPosition };
                    VideoCutIntervalRecord AfterwardsRange = new VideoCutIntervalRecord() { StartCutPosition = delRange.EndCutPosition, EndCutPosition = TRange.EndCutPosition };
                    int TRangeIndex = TotallyVideoRange.IndexOf(TRange);
                    TotallyVideoRange.RemoveAt(TRangeIndex);
                    // The front part goes in at the old index and the rear part right after it,
                    // which keeps the ranges in time order.
                    TotallyVideoRange.Insert(TRangeIndex, FrontRange);
                    TotallyVideoRange.Insert(TRangeIndex + 1, AfterwardsRange);
                }

            }
        }

        /// <summary>
        /// 创建输出文件
        /// </summary>
        /// <returns></returns>
        public string CreateExportFilePath()
        {
            // As a side effect, writes the chosen format and the save folder into the static
            // RecordingConfig. The folder is DefaultPath, then ScreenRecorderLeClient,
            // ScreenRecorderFiles and a yyyyMMdd folder, created when missing. The file name is
            // the current time as HH-mm-ss plus the lower-cased format name, such as 14-05-09.mp4,
            // so two exports in the same second get the same path.
            RecordingConfig.RecordFormat = ServiceLocator.Current.GetInstance<MainWindowViewModel>().SelectedRecordFormat.DisplayName.ToLower();
            RecordingConfig.SavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));
            if (!Directory.Exists(RecordingConfig.SavePath))
            {
                Directory.CreateDirectory(RecordingConfig.SavePath);
            }
            return Path.Combine(RecordingConfig.SavePath, DateTime.Now.ToString("HH-mm-ss") + "." + RecordingConfig.RecordFormat);
        }

        /// <summary>
        /// 编码视频过程
        /// </summary>
        /// <param name="TotallyVideoRange"></param>
        /// <returns></returns>
        public bool VideoFinallyExportProcess(List<VideoCutIntervalRecord> TotallyVideoRange)
        {
            // Builds a new output path, publishes it as the view model's OutPutPath, and runs the
            // export synchronously on the calling thread.
            string outputPath = this.CreateExportFilePath();
            ServiceLocator.Current.GetInstance<VideoEditViewModel>().OutPutPath = outputPath;
            string inputPath = ServiceLocator.Current.GetInstance<VideoEditViewModel>().InPutPath;
            return VideoFinallyExport(inputPath, TotallyVideoRange, outputPath);
        }

        /// <summary>
        /// 异步视频编码过程
        /// </summary>
        /// <param name="InputPath"></param>
        /// <param name="TotallyVideoRange"></param>
        /// <param name="OutPutPath"></param>
        /// <returns></returns>
        public Task<bool> FinallyCombineVideo(string InputPath, List<VideoCutIntervalRecord> TotallyVideoRange, string OutPutPath)
        {
            // Runs VideoFinallyExport on a thread-pool thread and turns any exception into false.
            return Task.Run(async () =>
            {
                try
                {
                    return VideoFinallyExport(InputPath, TotallyVideoRange, OutPutPath);
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// 导出视频片段处理
        /// </summary>
        /// <param name="TotallyVideoRange"></param>
        /// <returns></returns>
       public bool VideoFinallyExport(string inputPath, List<VideoCutIntervalRecord> TotallyVideoRange, string outputPath)
        {
            try
            {
                // Several ranges are cut one by one into temporary .ts files and then joined. One
                // range is exported directly, and an empty list returns false. Any exception also
                // returns false.
                if (TotallyVideoRange.Count() > 1)
                {
                    string[] fileRanges = new string[TotallyVideoRange.Count()];
                    // Temp is a subfolder of the output file's directory, which is the dated save
                    // folder when called through VideoFinallyExportProcess.
                    string TempfilePath = Path.Combine(Directory.GetParent(outputPath).FullName, "Temp");
                    if (!Directory.Exists(TempfilePath))
                    {
                        Directory.CreateDirectory(TempfilePath);
                    }

                    //计算每段开始时间
                    TimeSpan[] startTimes = string.Join(",", TotallyVideoRange.Select(p => TimeSpan.FromMilliseconds(p.StartCutPosition.CutValue).ToString(@"hh\:mm\:ss\.fff"))).Split(',').Select(p => TimeSpan.ParseExact(p, @"hh\:mm\:ss\.fff", System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    //计算每段剪切时间
                    TimeSpan[] durations = string.Join(",", TotallyVideoRange.Select(p => TimeSpan.FromMilliseconds(p.EndCutPosition.CutValue - p.StartCutPosition.CutValue).ToString(@"hh\:mm\:ss\.fff"))).Split(',').Select(p => TimeSpan.ParseExact(p, @"hh\:mm\:ss\.fff", System.Globalization.CultureInfo.InvariantCulture)).ToArray();

                    // Start times and durations above went through an hh:mm:ss.fff format and
                    // back, which keeps millisecond precision. The hh pattern carries only the
                    // hours part, so values are expected to stay below 24 hours. Example: start
                    // 90500 and end 125250 give 00:01:30.500 and a duration of 00:00:34.750.
                    for (int i = 0; i < TotallyVideoRange.Count(); i++)
                    {
                        // Temporary names are the index, the input's extension and .ts, for
                        // example 0.mp4.ts for the first range of an .mp4 input.
                        fileRanges[i] = Path.Combine(TempfilePath, i.ToString() + Path.GetExtension(inputPath) + ".ts");
                        // Each range is cut with -ss and -t placed after -i and copied without
                        // re-encoding; TimeSpan's default ToString gives values such as
                        // 00:01:30.5000000. A failed cut returns false at once.
                        if (!FFmpegUtil.FFmpegCombineVideo("-i \"" + inputPath + "\" -ss " + startTimes[i].ToString() + " -t " + durations[i].ToString() + " -c:v copy -c:a copy \"" + fileRanges[i] + "\" -y "))
                        {
                            return false;
                        }
                    }
                    string concatStr = string.Join("|", fileRanges);
                    // The pieces are joined in list order through FFmpeg's concat protocol, which
                    // takes the file list joined by '|'. aac_adtstoasc converts the AAC audio
                    // headers for the output container, and +faststart moves the index to the
                    // front of the file.
                    bool isFinallyExportSuccess = FFmpegUtil.FFmpegCombineVideo(" -i \"concat:" + concatStr + "\" -c copy -bsf:a aac_adtstoasc -movflags +faststart \"" + outputPath + "\" -y ");
                    // Temporary files are deleted whether or not the join succeeded, and the Temp
                    // folder is removed only when nothing else is left in it.
                    for (int i = 0; i < fileRanges.Count(); i++)
                    {
                        File.Delete(fileRanges[i]);
                    }
                    if (Directory.Exists(TempfilePath) && !Directory.EnumerateFileSystemEntries(TempfilePath).Any())
                    {
                        Directory.Delete(TempfilePath);
                    }
                    if (!isFinallyExportSuccess)
                    {
                        // Only a join failure shows a message here; a failed piece returned false
                        // earlier without one.
                        MessageBox.Show("视频未导出成功，请重试");
                        return false;
                    }
                    return isFinallyExportSuccess;
                }
                else if (TotallyVideoRange.Count() == 1)
                {
                    // With exactly one range, a range starting at Minimum is tried first, then one
                    // ending at Maximum, then the first. All three lookups can only yield that
                    // single range, and every branch exports it the same way through CameraHelper.
                    var tempStartInterval = TotallyVideoRange.FirstOrDefault(p => p.StartCutPosition.CutValue == Minimum);
                    var tempEndInterval = TotallyVideoRange.FirstOrDefault(p => p.EndCutPosition.CutValue == Maximum);
                    if (tempStartInterval != null)
                    {
                        TimeSpan startTime = TimeSpan.FromMilliseconds(tempStartInterval.StartCutPosition.CutValue);
                        TimeSpan duration = TimeSpan.FromMilliseconds(tempStartInterval.EndCutPosition.CutValue - tempStartInterval.StartCutPosition.CutValue);
                        var isFinallyExportSuccess = CameraHelper.ExportVideo(inputPath, startTime, duration, outputPath);
                        // Unlike the multi-range path, this path also sets the edit view's
                        // visibility flag to the export result.
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsShowVideoEditView = isFinallyExportSuccess;
                        return isFinallyExportSuccess;
                    }
                    else if (tempEndInterval != null)
                    {
                        TimeSpan startTime = TimeSpan.FromMilliseconds(tempEndInterval.StartCutPosition.CutValue);
                        TimeSpan duration = TimeSpan.FromMilliseconds(tempEndInterval.EndCutPosition.CutValue - tempEndInterval.StartCutPosition.CutValue);
                        var isFinallyExportSuccess = CameraHelper.ExportVideo(inputPath, startTime, duration, outputPath);
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsShowVideoEditView = isFinallyExportSuccess;
                        return isFinallyExportSuccess;
                    }
                    else
                    {
                        TimeSpan startTime = TimeSpan.FromMilliseconds(TotallyVideoRange.First().StartCutPosition.CutValue);
                        TimeSpan duration = TimeSpan.FromMilliseconds(TotallyVideoRange.First().EndCutPosition.CutValue - TotallyVideoRange.First().StartCutPosition.CutValue);
                        var isFinallyExportSuccess = CameraHelper.ExportVideo(inputPath, startTime, duration, outputPath);
                        ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsShowVideoEditView = isFinallyExportSuccess;
                        return isFinallyExportSuccess;
                    }
                }
               // Reached only with an empty range list.
               return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
