/*
 * Handles the video editor window's title-bar buttons and links the window with the shared
 * VideoEditViewModel. On load, the window hands itself to the view model from DataContext and
 * stores the slider's full width, from 0 to ActualWidth, as the first kept interval. Each resize
 * asks the view model to recompute pixel positions. Closing first decides whether the edit is
 * finished; if it is not, the window is dimmed with a mask and AskMergeVideo asks the user before
 * the window closes with DialogResult true.
 */
using System.Windows;
using CommonServiceLocator;
using ScreenRecorderLeClient.ViewModels.VideoEditing;
using ScreenRecorderLeClient.Views.Tools;

namespace ScreenRecorderLeClient.Views
{
    /// <summary>
    /// VideoEditingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VideoEditingWindow
    {
        public VideoEditingWindow()
        {
            InitializeComponent();
        }

        #region 关闭窗口的一般逻辑方法

        /// <summary>
        /// 最小化窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化与恢复窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between the two states: Normal becomes Maximized and Maximized becomes
            // Normal; any other state, such as Minimized, also becomes Maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty record list means no cut points were set, so the edit counts as finished;
            // if the list is null, the comparison is false and the flag is left as it was.
            if (ServiceLocator.Current.GetInstance<VideoEditViewModel>().VideoClipPositionRecord?.Count == 0) 
                ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsFinishVideoEdit = true;
           
            if (!ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsFinishVideoEdit)
            {
                // Owner keeps the dialog above this window; ShowDialog blocks until the dialog
                // closes, so the mask covers the editor only while the question is open.
                AskMergeVideo askMergeVideo = new AskMergeVideo { Owner = this };
                bdMask.Visibility = Visibility.Visible;
                askMergeVideo.ShowDialog();
                bdMask.Visibility = Visibility.Hidden;
                // DialogResult is a nullable bool, so a dialog closed without either button gives
                // null and is treated the same as continuing to edit.
                if (askMergeVideo.DialogResult == true)
                {
                    // Setting DialogResult requires that this window was itself opened with
                    // ShowDialog; WPF throws InvalidOperationException otherwise.
                    DialogResult = true;
                    Close();
                }
            }
            else
            {
                // With a finished edit, the window closes at once without asking.
                DialogResult = true;
                Close();
            }
        }
        #endregion

        #region 实现滑块点的位置手动计算
        /// <summary>
        /// 将当前编辑窗口交给视图模型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Win_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as VideoEditViewModel).ViewEditWindow = this;
        }

        /// <summary>
        /// 编辑开始时记录整段视频的保留区间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderBar_Loaded(object sender, RoutedEventArgs e)
        {
            //获取进度条轨道的总长度
            double sliderBarWidth = SliderBar.ActualWidth;
            //创建当前视频所在的区间
#pragma warning disable IDE0017
            VideoRemainIntervalRecord currentVideoRemainInterval = new VideoRemainIntervalRecord
            {
                StartRemainPosition = new VideoCutPositionRecord { CutPosX = 0 },
                EndRemainPosition = new VideoCutPositionRecord { CutPosX = sliderBarWidth },
            };
#pragma warning restore IDE0017
            //将空录像的区间进行保留，后续好进行比对
            ServiceLocator.Current.GetInstance<VideoEditViewModel>().VideoRemainIntervalRecord.Add(currentVideoRemainInterval);
        }

        /// <summary>
        /// 当窗口大小发生该表的情况下，进度条的计算方式也许要进行端口大小的计算
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Win_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Cut points are stored as pixel X positions along a slider whose width follows the
            // window, so each resize needs them recalculated.
            ServiceLocator.Current.GetInstance<VideoEditViewModel>().ReCalculatePointXPosition();
        }
        #endregion
    }
}
