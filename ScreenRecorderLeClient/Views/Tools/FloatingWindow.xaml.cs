/*
 * Runs a small always-on-top floating toolbar for recording control that docks against the right
 * edge of the virtual screen. It has two panels: a home panel and a recording-control panel.
 * ShowHomePage and ShowControl switch between them and set the window size. Mouse-move and
 * mouse-leave handlers widen the window or shrink it to a 30-unit strip at the edge, and save its
 * position in the shared settings singleton. Three seconds after loading, the window snaps to the
 * edge if it is already near it. Button handlers pass start, pause, continue and stop to the main
 * view model, and open the drawing board or the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ScreenRecorderLeClient;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.ViewModels.Tools;
using System.Linq;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Constants;
using ScreenRecorderPlus.Core.Utils;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Clipboard = System.Windows.Clipboard;
using Cursors = System.Windows.Input.Cursors;
using Application = System.Windows.Application;
using GalaSoft.MvvmLight.Messaging;

namespace ScreenRecorderLeClient.Views.Tools
{
    public partial class FloatingWindow : Window
    {
        /// <summary>
        /// Set on every left-button press. The next MouseLeave on either panel clears it and
        /// returns early, so that leave neither collapses the panel nor saves the position.
        /// </summary>
        private bool isMouseDown { get; set; }
       
        /// <summary>
        /// Hooks the panel and window events, places the window from the saved settings, and
        /// subscribes to video-format change messages.
        /// </summary>
        public FloatingWindow()
        {
            InitializeComponent();

            this.BdControls.MouseMove += OnMouseMove;
            this.BdControls.MouseLeave += OnMouseLeave;

            this.BdHomePage.MouseMove += this.BdHomePage_MouseMove;
            this.BdHomePage.MouseLeave += this.BdHomePage_MouseLeave;

            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.Loaded += FloatingWindow_Loaded;

            // Move Right
            Left = string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft) ? (SystemInformation.VirtualScreen.Width - Utils.DpiRatio() * Width - 10 )/ Utils.DpiRatio() : Convert.ToDouble(SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft);
            // A blank saved value falls back to a computed default, as Left does just above. Top =
            // (screen height − ratio × 200) / ratio, so 1080 px at ratio 1.5 gives (1080 − 300) /
            // 1.5 = 520. The division turns device pixels into WPF units. The default Left
            // likewise places the window's right edge 10 px inside the screen.
            Top = string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.FloatingWindowTop) ? ( SystemInformation.VirtualScreen.Height - Utils.DpiRatio() * 200 ) / Utils.DpiRatio() : Convert.ToDouble(SettingConfigSingletonProvider.GetInstance.FloatingWindowTop);
            
            // Top Most
            Topmost = true;
            // Sets the pen icons for the current format before any message arrives; the handler
            // ignores its argument, so null is allowed.
            ChangedPenAbilibty(null);

            Messenger.Default.Register<VideoFormatChangedEventClass>(this, ChangedPenAbilibty);
        }

        #region Media format changed event
        /// <summary>
        /// Shows the greyed pen instead of the active one when the configured format is "MP3". The
        /// format is read from settings, not from the message.
        /// </summary>
        private void ChangedPenAbilibty(VideoFormatChangedEventClass v)
        {
            if (SettingConfigSingletonProvider.GetInstance.VideoFormat == "MP3")
            {
                imgPen.Visibility = Visibility.Hidden;
                imgPenDisable.Visibility = Visibility.Visible;
            }
            else
            {
                imgPen.Visibility = Visibility.Visible;
                imgPenDisable.Visibility = Visibility.Hidden;
            }
        }
        #endregion


        #region Home Page Mouse Action

        /// <summary>
        /// Collapses the home controls and saves the position. If the right edge is within 1 px of
        /// the screen edge, the window first docks as a 30-unit strip; otherwise it returns to the
        /// 76-unit icon.
        /// </summary>
        private void BdHomePage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isMouseDown)
            {
                isMouseDown = false;
                return;
            }

            this.bdHomeControl.Visibility = System.Windows.Visibility.Collapsed;
            if (Utils.DpiRatio() * (Left + this.ActualWidth) + 1 >= SystemInformation.VirtualScreen.Width)
            {
                // Steps Left one unit at a time until its pixel position passes screen width − 30.
                // At ratio 1 on a 1920 px screen this stops at Left = 1891.
                while (Utils.DpiRatio() * Left <= SystemInformation.VirtualScreen.Width - 30)
                {
                    Left += 1;
                }

                this.Width = 30;
            }
            else
            {
                this.Width = 76;
            }

            SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft = Left.ToString();
            SettingConfigSingletonProvider.GetInstance.FloatingWindowTop = Top.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Expands to 322 units to show the home controls, then pulls the window left so it fits on
        /// screen.
        /// </summary>
        private void BdHomePage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.bdHomeControl.Visibility = System.Windows.Visibility.Visible;
            this.Width = 322;
            // Moves left while Left in pixels is more than 10 px past screen width − ratio ×
            // ActualWidth. With ratio 1, width 1920 and ActualWidth 322, it stops at Left = 1608.
            while (Utils.DpiRatio() * Left > SystemInformation.VirtualScreen.Width - Utils.DpiRatio() * this.ActualWidth + 10)
            {
                Left += -1;
            }
        }

        public void ShowHomePage()
        {
            // Does nothing when no FloatingWindow is open in the application.
            if (Application.Current.Windows.OfType<FloatingWindow>().Count() == 0)
            {
                return;
            }

            this.lbRecordTime.Content = "";
            this.BdHomePage.Visibility = Visibility.Visible;
            this.BdControls.Visibility = Visibility.Collapsed;
            this.Width = 76;
            this.Height = 76;
        }

        public void ShowControl()
        {
            if (Application.Current.Windows.OfType<FloatingWindow>().Count() == 0)
            {
                return;
            }

            this.lbRecordTime.Content = "";
            this.BdHomePage.Visibility = Visibility.Collapsed;
            this.BdControls.Visibility = Visibility.Visible;
            this.Width = 334;
            this.Height = 76;
        }
        #endregion


        #region Main Window Mouse Events.
        /// <summary>
        /// Sets WS_EX_TOOLWINDOW on the native handle, which keeps the window out of the taskbar
        /// and Alt+Tab. It then starts the delayed edge snap.
        /// </summary>
        private void FloatingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            int exstyle = (int)User32.GetWindowLong(helper.Handle, User32.GWL_EXSTYLE);
            exstyle |= User32.WS_EX_TOOLWINDOW;
            User32.SetWindowLong(helper.Handle, User32.GWL_EXSTYLE, (IntPtr)exstyle);

            Task task = new Task(() => {

                // 三秒后自动贴边
                Thread.Sleep(3000);
                // The wait runs on a worker thread, and WPF properties may only be touched on the
                // window's own thread, so the snap is marshalled through the Dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    // Uses an 11 px margin, wider than the 1 px used by the mouse-leave handlers,
                    // so a window close to the edge also snaps at startup.
                    if (Utils.DpiRatio() * (Left + this.ActualWidth)  + 11 >= SystemInformation.VirtualScreen.Width)
                    {
                        while (Utils.DpiRatio() * Left <= SystemInformation.VirtualScreen.Width - 30)
                        {
                            Left += 1;
                        }

                        this.Width = 30;
                    }
                });
            });

            task.Start();          
        }

        
        /// <summary>
        /// Does the same as BdHomePage_MouseMove, but for the recording-control panel.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.bdControl.Visibility = System.Windows.Visibility.Visible;
            this.Width = 322;
            while (Utils.DpiRatio() * Left > SystemInformation.VirtualScreen.Width - Utils.DpiRatio() * this.ActualWidth + 10)
            {
                Left += -1;
            }
        }
        
        /// <summary>
        /// Does the same as BdHomePage_MouseLeave, but for the recording-control panel: it honours
        /// the shared isMouseDown flag, docks or shrinks the window, and saves its position.
        /// </summary>
        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isMouseDown)
            {
                isMouseDown = false;
                return;
            }

            this.bdControl.Visibility = System.Windows.Visibility.Collapsed;
            
        
            if (Utils.DpiRatio() * (Left + this.ActualWidth) + 1 >= SystemInformation.VirtualScreen.Width)
            {
                while (Utils.DpiRatio() * Left <= SystemInformation.VirtualScreen.Width - 30)
                {
                    Left += 1;
                }

                this.Width = 30;
            }
            else
            {
                this.Width = 76;
            }
            
            SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft = Left.ToString();
            SettingConfigSingletonProvider.GetInstance.FloatingWindowTop = Top.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }
        
        /// <summary>
        /// DragMove returns only after the button is released. The flag is set before the call so
        /// the MouseLeave raised by dragging does not collapse the window.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            isMouseDown = true;
            if (this.IsMouseOver)
            {
                this.DragMove();
            }
        }
        

        /// <summary>
        /// Each record button does nothing while IsStartHotKey is set on the main view model.
        /// </summary>
        private void imgStop_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.Locator.MainWindowViewModel.IsStartHotKey) return;
            App.Locator.MainWindowViewModel.DoStopRecord("悬浮窗");
        }

        private void imgPause_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The icons swap only when the call goes through, so they keep showing the recording
            // state.
            if (App.Locator.MainWindowViewModel.IsStartHotKey) return;
            this.imgPause.Visibility = Visibility.Collapsed;
            this.imgContinue.Visibility = Visibility.Visible;
            App.Locator.MainWindowViewModel.DoPauseRecord();
        }

        private void imgContinue_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.Locator.MainWindowViewModel.IsStartHotKey) return;
            this.imgPause.Visibility = Visibility.Visible;
            this.imgContinue.Visibility = Visibility.Collapsed;
            App.Locator.MainWindowViewModel.DoContinueRecord("悬浮窗");
        }

        /// <summary>
        /// Sends an analytics event, then opens a single top-most drawing board. The board is kept
        /// in ViewSingletonProvider so Window_Closing can close it.
        /// </summary>
        private void imgPen_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗页面-画笔", ViewSingletonProvider.GetInstance.GroupName);
            if (!Application.Current.Windows.OfType<DrawingBoard>().Any())
            {
                ViewSingletonProvider.GetInstance.DrawingBoard = new DrawingBoard();
                ViewSingletonProvider.GetInstance.DrawingBoard.ShowInTaskbar = false;
                ViewSingletonProvider.GetInstance.DrawingBoard.Topmost = true;
                ViewSingletonProvider.GetInstance.DrawingBoard.Show();
                // The pressed pen shows until it is clicked.
                this.imgPen.Visibility = Visibility.Hidden;
            }
        }
        private void imgPenPressed_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.imgPen.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Shows and restores the main window through Win32 and brings it to the foreground. Any
        /// exception is caught and discarded.
        /// </summary>
        private void imgHome_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-悬浮窗页面-主页", ViewSingletonProvider.GetInstance.GroupName);

            try
            {
                ViewSingletonProvider.GetInstance.Main.Show();
                IntPtr vHandle = new WindowInteropHelper(ViewSingletonProvider.GetInstance.Main).Handle;
                User32.ShowWindowAsync(vHandle, User32.SwNormal);
                User32.SetForegroundWindow(vHandle);
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Closes the drawing board whenever a reference to one is held.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ViewSingletonProvider.GetInstance.DrawingBoard != null)
            {
                ViewSingletonProvider.GetInstance.DrawingBoard.Close();
            }
        }

        private void imgStart_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.Locator.MainWindowViewModel.IsStartHotKey) return;
            App.Locator.MainWindowViewModel.DoStartRecord("悬浮窗");
        }
        #endregion
    }
    /// <summary>
    /// Carries no data; it serves only as the Messenger message type that triggers
    /// ChangedPenAbilibty.
    /// </summary>
    public class VideoFormatChangedEventClass
    {
    }
}
