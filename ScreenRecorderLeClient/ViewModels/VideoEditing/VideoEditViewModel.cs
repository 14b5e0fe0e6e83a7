/*
 * Drives a video trimming window. It holds the playback state, the input and output file paths,
 * and three observable lists of cut points, cut intervals and remaining intervals, and the
 * constructor binds each action to a RelayCommand. Cut and delete call
 * NetPowAnalysisHelp.SendCusctomTorlaVex with an action name, pause playback, then set a flag
 * property whose change notification is the only signal they raise. Undo and redo go through the
 * shared TransactionManager.Instance. ViewEditWindow must be assigned before export, finish, quick
 * jump or position recalculation run, because they read its mask, slider and dialog result
 * directly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.Classes.NetPowHelp;
using ScreenRecorderLeClient.Views;
using ScreenRecorderLeClient.Views.Tools;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    public class VideoEditViewModel : ViewModelBase
    {
        Uri _mySource;
        /// <summary>
        /// Backing field for ViewEditWindow. Unlike the other properties, setting it raises no
        /// change notification, so nothing bound to it hears about a new window.
        /// </summary>
        VideoEditingWindow viewEditWindow;
        public Uri MySource
        {
            get { return _mySource; }
            set
            {
                _mySource = value;
                RaisePropertyChanged(() => MySource);
            }
        }

        public VideoEditingWindow ViewEditWindow
        {
            get { return viewEditWindow; }
            set
            {
                viewEditWindow = value;
            }
        }

        VideoState _videoState;

        /// <summary>
        /// The setter also raises IsPlayOrPause, because that property is computed from VideoState
        /// and has no backing field, so its bindings would otherwise go stale.
        /// </summary>
        public VideoState VideoState
        {
            get { return _videoState; }
            set { _videoState = value; 
                RaisePropertyChanged(() => VideoState);
                RaisePropertyChanged(()=>IsPlayOrPause); }
        }

        /// <summary>
        /// Starts Collapsed and stays that way until it is set from outside, since nothing in this
        /// class assigns it.
        /// </summary>
        Visibility _isExporting = Visibility.Collapsed;
        public Visibility IsExporting
        {
            get { return _isExporting; }
            set { _isExporting = value;
                RaisePropertyChanged(() => IsExporting);
            }
        }

        string _inPutPath;

        public string InPutPath
        {
            get { return _inPutPath; }
            set { _inPutPath = value; RaisePropertyChanged(() => InPutPath);  }
        }


        string _outPutPath;

        public string OutPutPath
        {
            get { return _outPutPath; }
            set { _outPutPath = value; RaisePropertyChanged(() => OutPutPath); }
        }


        /// <summary>
        /// The three lists are created once and have private setters, so bindings keep the same
        /// instances and edits change only their contents. ReCalculatePointXPosition reads all
        /// three.
        /// </summary>
        public ObservableCollection<VideoCutPositionRecord> VideoClipPositionRecord { get; private set; } = new ObservableCollection<VideoCutPositionRecord>();
        public ObservableCollection<VideoCutIntervalRecord> VideoCutIntervalRecord { get; private set; } = new ObservableCollection<VideoCutIntervalRecord>();

        public ObservableCollection<VideoRemainIntervalRecord> VideoRemainIntervalRecord { get; private set; } = new ObservableCollection<VideoRemainIntervalRecord>();

        /// <summary>
        /// Starts at 1, the normal rate. The constructor fills SpeedRatioChange with the selectable
        /// rates.
        /// </summary>
        double _speedRatio = 1;
        public double SpeedRatio
        {
            get { return _speedRatio; }
            set { _speedRatio = value; 
                RaisePropertyChanged("SpeedRatio"); }
        }

        double[] _speedRatioChange;
        public double[] SpeedRatioChange
        {
            get { return _speedRatioChange; }
            set 
            {
                _speedRatioChange = value;
                RaisePropertyChanged("SpeedRatioChange");
            }
        }

        /// <summary>
        /// Returns true for Play and false for Pause or Stop. Any other VideoState value falls
        /// through and also returns true.
        /// </summary>
        public bool IsPlayOrPause
        {
            get 
            {
                if (VideoState == VideoState.Play)
                {
                    return true;
                }
                else if (VideoState == VideoState.Pause||VideoState==VideoState.Stop) 
                {
                    return false;
                }
                return true;
            }
        }
        bool _isScrubbingEnabled;
        public bool IsScrubbingEnabled
        {
            get { return _isScrubbingEnabled; }
            set { _isScrubbingEnabled = value;
                RaisePropertyChanged(() => IsScrubbingEnabled);
            }
        }
               
        public RelayCommand PlayVideoCommand { get; private set; }
        public RelayCommand PauseVideoCommand { get; private set; }
        public RelayCommand StopVideoCommand { get; private set; }
        public RelayCommand CutVideoPartCommand { get; private set; }
        public RelayCommand DeleteVideoPartCommand { get; private set; }
        public RelayCommand UndoVideoEditCommand { get; private set; }
        public RelayCommand RedoVideoEditCommand { get; private set; }
        public RelayCommand ExportVideoEditCommand { get; private set; }
        public RelayCommand FinishVideoEditCommand { get; private set; }
        public RelayCommand OpenExportVideoCommand { get; private set; }
        public RelayCommand OpenExportVideoFolderCommand { get; private set; }
        public RelayCommand<KeyEventArgs> PreviewKeyDownCommandToPlayVideo { get; private set; }
        public RelayCommand<KeyEventArgs> PreviewKeyDownCommandToEditVideo { get; private set; }
        public RelayCommand<VideoCutPositionRecord> CutPointXQuickJumpCommand { get; private set; }
        public RelayCommand ReCalculatePointXPositionCommand { get; private set; }
        public VideoEditViewModel()
        {
            // Offers half, normal, one-and-a-half and double speed as choices for SpeedRatio.
            SpeedRatioChange = new double[] { 0.5,1.0,1.5,2.0 };
            PlayVideoCommand = new RelayCommand(PlayVideo);
            PauseVideoCommand = new RelayCommand(PauseVideo);
            StopVideoCommand = new RelayCommand(StopVideo);
            CutVideoPartCommand = new RelayCommand(CutVideoPart);
            DeleteVideoPartCommand = new RelayCommand(DeleteVideoPart);
            UndoVideoEditCommand = new RelayCommand(UndoVideoEdit);
            RedoVideoEditCommand = new RelayCommand(RedoVideoEdit);
            ExportVideoEditCommand = new RelayCommand(ExportVideoEdit);
            FinishVideoEditCommand = new RelayCommand(FinishVideoEdit);
            OpenExportVideoCommand = new RelayCommand(OpenExportVideo);
            OpenExportVideoFolderCommand = new RelayCommand(OpenExportVideoFolder);
            PreviewKeyDownCommandToPlayVideo = new RelayCommand<KeyEventArgs>(PreviewKeyDownToPlayVideo);
            PreviewKeyDownCommandToEditVideo = new RelayCommand<KeyEventArgs>(PreviewKeyDownToEditVideo);
            ReCalculatePointXPositionCommand = new RelayCommand(ReCalculatePointXPosition);
            CutPointXQuickJumpCommand = new RelayCommand<VideoCutPositionRecord>(CutPointXQuickJump);
        }

        public void PlayVideo()
        {
            VideoState = VideoState.Play;
        }
        public void PauseVideo()
        {
            VideoState = VideoState.Pause;
        }
        public void StopVideo()
        {
            VideoState = VideoState.Stop;
        }
       
        /// <summary>
        /// Clears VideoRemainIntervalRecord before raising IsCutVideo, so whatever reacts to the
        /// flag starts from an empty remain list. The setter notifies on every assignment, so
        /// setting true again still raises the event even when the flag is already true.
        /// </summary>
        public void CutVideoPart()
        {
            //截取视频
            NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "Cut");
            CommandWithVideoPause();
            //每次点击操作之前，清除保留片段
            VideoRemainIntervalRecord.Clear();
            //指示订阅此命令的控件进行截取操作.
            IsCutVideo = true;
        }
        
        /// <summary>
        /// Follows the same pattern as CutVideoPart but leaves VideoRemainIntervalRecord untouched.
        /// </summary>
        public void DeleteVideoPart()
        {
            //删除视频
            NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "Delete");
            CommandWithVideoPause();
            //指示订阅此命令的控件进行删除操作.
            IsDeleteVideo = true;
        }

        /// <summary>
        /// Undoes the last transaction first, then empties the remain list and pauses.
        /// RedoVideoEdit follows the same order with Redo.
        /// </summary>
        public void UndoVideoEdit()
        {
            NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "Undo");
            TransactionManager.Instance.Undo();
            VideoRemainIntervalRecord.Clear();
            CommandWithVideoPause();
        }

        public void RedoVideoEdit()
        {
            NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "Redo");
            TransactionManager.Instance.Redo();
            VideoRemainIntervalRecord.Clear();
            CommandWithVideoPause();
        }

        /// <summary>
        /// Nothing in this class sets IsCutVideo, IsDeleteVideo, IsExportVideo or IsFinishVideoEdit
        /// back to false.
        /// </summary>
        public bool IsCutVideo
        {
            get { return _isCutVideo; }
            set
            {
                _isCutVideo = value;
                RaisePropertyChanged(() => IsCutVideo);
            }
        }
        bool _isCutVideo;
        bool _isDeleteVideo;
        public bool IsDeleteVideo
        {
            get { return _isDeleteVideo; }
            set
            {
                _isDeleteVideo = value;
                RaisePropertyChanged(() => IsDeleteVideo);
            }
        }

        /// <summary>
        /// 导出视频编辑
        /// </summary>
        public void ExportVideoEdit()
        {
            // Pauses playback and sets IsExportVideo even when the edit view is hidden. The folder
            // dialog opens only while IsShowVideoEditView is true.
            CommandWithVideoPause();
            IsExportVideo = true;

            try
            {
                if (IsShowVideoEditView)
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "Complet");
                    // The dialog is owned by ViewEditWindow, and the window's bdMask stays visible
                    // for exactly as long as ShowDialog blocks. A true result hides the edit view,
                    // and any other result leaves it shown.
                    PreviewVideoExportFolderWindow folderWindow = new PreviewVideoExportFolderWindow() { Owner = ViewEditWindow };
                    ViewEditWindow.bdMask.Visibility = Visibility.Visible;
                    folderWindow.ShowDialog();
                    ViewEditWindow.bdMask.Visibility = Visibility.Collapsed;
                    if (folderWindow.DialogResult == true)
                    {
                        IsShowVideoEditView = false;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 完成视频编辑
        /// </summary>
        public void FinishVideoEdit()
        {
            // Follows the same dialog flow as ExportVideoEdit, but a true result also sets the
            // edit window's DialogResult. When the edit view is hidden, the window is given a true
            // DialogResult and closed only if no cut points were recorded. With cut points and a
            // hidden view, only the flag is set.
            CommandWithVideoPause();
            IsFinishVideoEdit = true;
            try
            {
                if (IsShowVideoEditView)
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("VideoCutComplet", "Complet");
                    PreviewVideoExportFolderWindow folderWindow = new PreviewVideoExportFolderWindow() { Owner =ViewEditWindow };
                    ViewEditWindow.bdMask.Visibility = Visibility.Visible;
                    folderWindow.ShowDialog();
                    ViewEditWindow.bdMask.Visibility = Visibility.Collapsed;
                    if (folderWindow.DialogResult == true)
                    {
                        IsShowVideoEditView = false;
                        viewEditWindow.DialogResult = true;
                    }
                }
                else if (VideoClipPositionRecord.Count() == 0)
                {
                    ViewEditWindow.DialogResult = true;
                    ViewEditWindow.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region 截取状态 删除状态 导出状态 完成状态
        public bool IsExportVideo
        {
            get { return _isExportVideo; }
            set
            {
                _isExportVideo = value;
                RaisePropertyChanged(() => IsExportVideo);
            }
        }
        bool _isExportVideo;
        bool _isFinishVideoEdit;

        public bool IsFinishVideoEdit
        {
            get { return _isFinishVideoEdit; }
            set { _isFinishVideoEdit = value;
                RaisePropertyChanged(() => IsFinishVideoEdit);
            }
        }
        #endregion

        bool _isShowVideoEditView;
        public bool IsShowVideoEditView
        {
            get { return _isShowVideoEditView; }
            set 
            {
                _isShowVideoEditView = value;
                RaisePropertyChanged(() => IsShowVideoEditView);
            }
        }
        /// <summary>
        /// 预览视频
        /// </summary>
        public void OpenExportVideo()
        {
            // Opens the output file when it exists on disk and otherwise falls back to the input
            // path. Both branches hand the path straight to Process.Start.
            if (File.Exists(OutPutPath))
            {
                Process.Start(OutPutPath);
            }
            else
            {
                Process.Start(InPutPath);
            }
        }
        public void OpenExportVideoFolder()
        {
            // File.Exists returns false for null, so a null OutPutPath takes the InPutPath branch.
            // Either branch asks Explorer to open the folder with the file selected, and any
            // exception from starting it is swallowed.
            if (File.Exists(OutPutPath) && OutPutPath != null)
            {
                try
                {
                    System.Diagnostics.Process.Start("Explorer.exe", string.Format(" /select, \"{0}\"", OutPutPath));
                }
                catch (Exception)
                {
                }

            }
            else
            {
                try
                {
                    System.Diagnostics.Process.Start("Explorer.exe", string.Format(" /select, \"{0}\"", InPutPath));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// 播放的预览键盘
        /// </summary>
        /// <param name="e"></param>
        public void PreviewKeyDownToPlayVideo(KeyEventArgs e)
        {
            // Toggles on any key and never reads e. Play becomes Pause, while Pause, Stop or any
            // other state becomes Play.
            if (this.VideoState == VideoState.Play)
            {
                this.VideoState = VideoState.Pause;
            }
            else
            {
                this.VideoState = VideoState.Play;
            }
        }


        public void PreviewKeyDownToEditVideo(KeyEventArgs e)
        {
            // With either Ctrl key held, C, D, E, Z and R map to cut, delete, export, undo and
            // redo. The event is marked handled for every key pressed with Ctrl, mapped or not.
            // Delete and Return work without Ctrl and leave Handled unset.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.C:
                        CutVideoPart();
                        break;
                    case Key.D:
                        DeleteVideoPart();
                        break;
                    case Key.E:
                        ExportVideoEdit();
                        break;
                    case Key.Z:
                        UndoVideoEdit();
                        break;
                    case Key.R:
                        RedoVideoEdit();
                        break;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                DeleteVideoPart();
            }
            else if (e.Key == Key.Return)
            {
                FinishVideoEdit();
            }
        }
        /// <summary>
        /// Moves the slider to the recorded CutValue and then pauses playback. A null record fails
        /// at the first line.
        /// </summary>
        public void CutPointXQuickJump(VideoCutPositionRecord pos)
        {
            viewEditWindow.SliderBar.Value = pos.CutValue;
            CommandWithVideoPause();
        }

        /// <summary>
        /// Reads SliderBar's current range and ActualWidth, so positions computed before the slider
        /// has been laid out use whatever width it reports at that moment. The null checks pass for
        /// the property lists, which are never reassigned; empty lists are simply skipped.
        /// </summary>
        public void ReCalculatePointXPosition()
        {
            //获取视频裁切集合
            var cutPoints = VideoClipPositionRecord;
            //获取剪辑片段集合
            var cutIntervals = VideoCutIntervalRecord;
            //获取剩余片段集合
            var remainIntervals = VideoRemainIntervalRecord;
            //当左边的点不为空，滑动条的比例为1:1,表示此时用户已经增加了剪切点时
            if (cutPoints != null && cutPoints.Count > 0)
            {
                foreach (var point in cutPoints)
                {
                    // Maps a slider value to a pixel offset by dividing it by the slider range and
                    // multiplying by the rendered width. For example, with Minimum 0, Maximum 200,
                    // ActualWidth 800 and CutValue 50, CutPosX is 50 / 200 * 800 = 200. The value
                    // is not offset by Minimum, and equal Maximum and Minimum give a zero divisor,
                    // which in double arithmetic yields infinity or NaN instead of an exception.
                    point.CutPosX = (point.CutValue / (viewEditWindow.SliderBar.Maximum - viewEditWindow.SliderBar.Minimum)) * viewEditWindow.SliderBar.ActualWidth;
                }
            }
            if (cutIntervals != null && cutIntervals.Count > 0)//当剪辑片断不为空，滑动条的比例为1:1,表示此时用户已经增加了剪切片段时
            {
                foreach (var ci in cutIntervals)
                {
                    ci.StartCutPosition.CutPosX = (ci.StartCutPosition.CutValue / (viewEditWindow.SliderBar.Maximum - viewEditWindow.SliderBar.Minimum)) * viewEditWindow.SliderBar.ActualWidth;
                    ci.EndCutPosition.CutPosX = (ci.EndCutPosition.CutValue / (viewEditWindow.SliderBar.Maximum - viewEditWindow.SliderBar.Minimum)) * viewEditWindow.SliderBar.ActualWidth;
                    // Both endpoints are moved before UpdateCutInterval runs, so the interval
                    // works from its new positions.
                    ci.UpdateCutInterval();
                }
            }
            if (remainIntervals != null && remainIntervals.Count > 0)
            {
                foreach (var r in remainIntervals)
                {
                    r.StartRemainPosition.CutPosX = (r.StartRemainPosition.CutValue / (viewEditWindow.SliderBar.Maximum - viewEditWindow.SliderBar.Minimum)) * viewEditWindow.SliderBar.ActualWidth;
                    r.EndRemainPosition.CutPosX = (r.EndRemainPosition.CutValue / (viewEditWindow.SliderBar.Maximum - viewEditWindow.SliderBar.Minimum)) * viewEditWindow.SliderBar.ActualWidth;
                    // Uses the same order as for cut intervals: both remain endpoints are moved
                    // before UpdateRemainInterval runs.
                    r.UpdateRemainInterval();
                }
            }
        }

        /// <summary>
        /// 将视频状态设置为暂停
        /// </summary>
        public void CommandWithVideoPause()
        {
            //如果不为暂停状态改为暂停状态
            if (VideoState != VideoState.Pause)
            {
                // Assigns only when the state differs, because the VideoState setter raises
                // notifications on every assignment. Both Play and Stop become Pause.
                VideoState = VideoState.Pause;
            }
        }
    }
}
