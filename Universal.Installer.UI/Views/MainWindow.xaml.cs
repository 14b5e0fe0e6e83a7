/*
 * Runs the Burn engine's install and uninstall flow from one WPF window. RegisteredEvents hooks
 * the engine callbacks, and detection fills IsInstalled, Operation and ProductCode, which
 * DetectComplete uses to block repeat installs or downgrades, relabel upgrades, or choose a silent
 * or full uninstall. Loaded stores the window handle and, unless the command is Uninstall, starts
 * an install; each Plan leads to PlanComplete, which calls Apply with that handle, after which
 * ExecuteProgress moves the bars and ApplyComplete ends the run. Engine callbacks reach the UI
 * through Dispatcher.Invoke, and the optional SEM lookup writes tracking files under roaming
 * AppData.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace Universal.Installer.UI.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native handle passed to Engine.Apply; it stays zero until SetWindowHandle runs on
        /// Loaded.
        /// </summary>
        private IntPtr hwnd;
        /// <summary>
        /// Operation and ProductCode hold the values from the last DetectRelatedBundle event; if
        /// none fires they keep their default values.
        /// </summary>
        private RelatedOperation Operation { get; set; }
        private string ProductCode { get; set; }
        private bool IsInstalled { get; set; }
        private CustomBootstrapper Bootstrapper { get; set; }

        private string m_savePath = "";

        public MainWindow(CustomBootstrapper customBootstrapper)
        {
            this.Bootstrapper = customBootstrapper;
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (InstallConfig.IsSendSEM)
            {
                initData();
            }
            tbInstallPath.Text = InitFolder();
            // The handle must be set before StartInstall, because its Plan ends in PlanComplete
            // calling Apply with hwnd.
            SetWindowHandle();

            // Any action other than Uninstall starts installing at once, still subject to the
            // agreement checkbox.
            if (LaunchAction.Uninstall != Bootstrapper.Command.Action)
            {
                StartInstall();
            }
        }

        public void initData()
        {
            var tempFolder = Environment.GetEnvironmentVariable("TMP");
            string name = "ScreenRecorderPlusInstaller";

            //检测临时文件夹信息是否存在，若不存在，则创建该路径
            this.m_savePath = tempFolder + "\\" + name;
            if (!Directory.Exists(this.m_savePath))
            {
                Directory.CreateDirectory(this.m_savePath);
            }

            RequestAndSaveBD_VID();
        }

        private void RequestAndSaveBD_VID()
        {
            string path = Process.GetCurrentProcess().MainModule.FileName; //带exe名称
            string lastPath = System.Windows.Forms.Application.StartupPath; //不带exe名称
            string fileName = InstallConfig.ExeName; //软件中主程序exe名称
            // Example: running C:\Downloads\setup_x.exe from C:\Downloads leaves "\setup_x.exe",
            // and removing backslashes gives "setup_x.exe"; if the path does not contain the
            // startup folder, the configured ExeName is kept.
            if (path.Contains(lastPath))
            {
                fileName = path.Replace(lastPath, "");
                fileName = fileName.Replace("\\", "");
            }
            //截取文件路径，对应服务器请求的文件放置区域名称
            
            if (string.IsNullOrEmpty(fileName)) return;
            // The app reads the downloaded exe name from the same folder as source.vid.
            string dataDir = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RecorderInstallerFolder)).FullName;
            File.WriteAllText(Path.Combine(dataDir, "DownExeName.txt"), fileName);
            // The downloaded file name is the lookup key for SEM data; null means the reply held
            // no usable data.
            var jsonDict = SendBDSEM.PostClient.GetSEMInfo(fileName);
            if (jsonDict != null)
            { 
                // Only a reply whose orginUrl is a string is kept: the URL goes to
                // TrackManager.BD_Url, and the whole data dictionary is serialized into
                // source.vid, replacing any earlier file.
                if (jsonDict.ContainsKey("orginUrl") && jsonDict["orginUrl"] is string)
                {
                    string url = jsonDict["orginUrl"] as string;
                    SendBDSEM.TrackManager.BD_Url = url;
                    string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RecorderInstallerFolder);
                    if (!Directory.Exists(savePath))  //软件内的内部数据存储路径
                        Directory.CreateDirectory(savePath);
                    savePath = Path.Combine(savePath, "source.vid");
                    var serializer = new JavaScriptSerializer();
                    File.WriteAllText(savePath, serializer.Serialize(jsonDict));
                }
            }
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            // Closing tries to launch the desktop shortcut only after a finished install, when the
            // installed panel is showing; a missing shortcut is ignored.
            if (Visibility.Visible == gdInstalled.Visibility)
            {
                try
                {
                    Process.Start(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory), "全能录屏大师.lnk"));
                }
                catch (Exception) { }
            }
            this.Close();
            // Stopping the dispatcher ends Dispatcher.Run in the bootstrapper, which then quits
            // the engine.
            Dispatcher.InvokeShutdown();
        }

        private void Min(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private string InitFolder()
        {
            // Example: a system directory of C:\Windows\system32 gives C:, and on a 64-bit OS the
            // result is C:\Program Files (x86)\ plus SoftName.
            string path = System.Environment.SystemDirectory.Substring(0, 2);
            path = path + (Environment.Is64BitOperatingSystem ? @"\Program Files (x86)" : @"\Program Files");
            return path + @"\" + InstallConfig.SoftName;
        }

        private void GoOnUninstall(object sender, RoutedEventArgs e)
        {
            gdFeedback.Visibility = Visibility.Hidden;
            gdUninstalling.Visibility = Visibility.Visible;
            // This Plan leads to PlanComplete, which applies the uninstall.
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);

            //删除所有数据
            if (cbDeletePersonalData.IsChecked == true)
            {
                try
                {
                    Directory.Delete(InstallConfig.ConfigPath, true);
                }
                catch (Exception) { }
            }

            // Each checked reason is appended with "; " after it; the third option also adds the
            // feedback and contact text.
            string reason = "";
            if (cb1.IsChecked == true)
                reason += cb1.Content?.ToString() + "; ";
            if (cb2.IsChecked == true)
                reason += cb2.Content?.ToString() + "; ";
            if (cb3.IsChecked == true)
            {
                reason += cb3.Content?.ToString() + "; ";
                reason += "意见反馈:" + tbFeedback.Text + "; ";
                reason += "联系方式:" + tbPhoneNum.Text + "; ";
            }
        }

        private void GiveChange(object sender, RoutedEventArgs e)
        {
            // Behaves like Close, including the shortcut launch when the installed panel is
            // visible.
            Close(null, null);
        }

        private void Uninstall(object sender, RoutedEventArgs e)
        {
            gdFeedback.Visibility = Visibility.Visible;
            gdUninstall.Visibility = Visibility.Hidden;
        }

        private void Install(object sender, RoutedEventArgs e)
        {
            StartInstall();
        }

        public void StartInstall()
        {
            // Nothing is planned until the agreement box is checked; the user gets a message and
            // the install panel stays.
            if (tbUserAgreement.IsChecked != true)
            {
                System.Windows.MessageBox.Show("请阅读并同意《用户协议》");
                return;
            }
            // The chosen folder must reach the engine before Plan so the packages install to it.
            SetBurnVariable("InstallFolder", tbInstallPath.Text);
            gdInstall.Visibility = Visibility.Hidden;
            gdInstalling.Visibility = Visibility.Visible;
            tbInstalling.Text = string.Format(InstallConfig.Installing, "0");
            this.Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        private void ShowCustomInstallPath(object sender, MouseButtonEventArgs e)
        {
            wpCustomInstall.Visibility = Visibility.Hidden;
            bdCustomInstall.Visibility = Visibility.Visible;
        }

        private void SelectInstallPath(object sender, MouseButtonEventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog()
            {
                SelectedPath = tbInstallPath.Text
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The product folder is appended to the pick, e.g. D:\Apps becomes D:\Apps\ plus
                // SoftName.
                tbInstallPath.Text = Path.Combine(dialog.SelectedPath, InstallConfig.SoftName);
            }
        }

        private void DragMove(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Window.DragMove throws InvalidOperationException unless the left button is down;
                // that case is swallowed.
                this.DragMove();
            }
            catch (Exception) { }
        }

        public void SetBurnVariable(string variableName, string value)
        {
            // Overwrites any earlier value; Run uses this for the uninstaller path and
            // StartInstall for InstallFolder.
            this.Bootstrapper.Engine.StringVariables[variableName] = value;
        }

        public void RegisteredEvents()
        {
            // Must run before Engine.Detect, as Run does, or the detect events fire with no
            // handlers.
            this.Bootstrapper.DetectBegin += Bootstrapper_DetectBegin;
            this.Bootstrapper.DetectRelatedBundle += Bootstrapper_DetectRelatedBundle;
            this.Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;
            this.Bootstrapper.DetectPackageComplete += Bootstrapper_DetectPackageComplete;
            this.Bootstrapper.PlanBegin += this.Bootstrapper_PlanBegin;
            this.Bootstrapper.PlanComplete += this.Bootstrapper_PlanComplete;
            this.Bootstrapper.ApplyBegin += this.Bootstrapper_ApplyBegin;
            this.Bootstrapper.ExecuteProgress += this.Bootstrapper_ExecuteProgress;
            this.Bootstrapper.ApplyComplete += this.Bootstrapper_ApplyComplete;
        }
        private void Bootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // True when this bundle is already registered on the machine; read later in
            // DetectComplete.
            IsInstalled = e.Installed;
        }

        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // With several related bundles, the last one detected wins.
            Operation = e.Operation;
            this.ProductCode = e.ProductCode;
        }

        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (LaunchAction.Install == Bootstrapper.Command.Action)
            {
                Dispatcher.Invoke(() =>
                {
                    this.Show();
                    gdInstall.Visibility = Visibility.Hidden;
                });
                if (Operation == RelatedOperation.MajorUpgrade)
                {
                    Dispatcher.Invoke(() =>
                    {
                        btnInstall.Content = "立即升级";
                    });
                }
                // A related bundle reported as Downgrade or None, or an already installed bundle
                // with such an Operation, shows the message and closes; MajorUpgrade passes and
                // keeps the relabelled button.
                if (!string.IsNullOrEmpty(this.ProductCode) || IsInstalled)
                {

                    if (Operation == RelatedOperation.Downgrade || Operation == RelatedOperation.None)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            System.Windows.MessageBox.Show("已安装当前产品，请不要进行重复安装或降级操作。");
                            Close(null, null);
                        });
                    }
                }
            }

            if (LaunchAction.Uninstall == Bootstrapper.Command.Action)
            {
                // Any display other than Full skips the panel: the uninstall is planned at once
                // and the window hidden; a full-UI uninstall shows the uninstall panel and waits
                // for the user.
                if (Display.Full != Bootstrapper.Command.Display)
                {
                    Dispatcher.Invoke(() =>
                    {
                        this.Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
                        this.Hide();
                    });
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        gdUninstall.Visibility = Visibility.Visible;
                        gdInstall.Visibility = Visibility.Hidden;
                    });
                }
            }
        }

        private void Bootstrapper_PlanBegin(object sender, PlanBeginEventArgs e)
        {

        }

        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Every completed plan goes straight to Apply with the stored handle, whatever its
            // status.
            this.Bootstrapper.Engine.Apply(this.hwnd);
        }

        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {

        }

        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // Install updates the install bar and text, e.g. 45 fills the placeholder to read 45%;
            // every other action moves only the uninstall bar.
            if (LaunchAction.Install == Bootstrapper.Command.Action)
                Dispatcher.Invoke(() =>
                {
                    pbInstalling.Value = e.OverallPercentage;
                    tbInstalling.Text = string.Format(InstallConfig.Installing, e.OverallPercentage);
                });
            else
                Dispatcher.Invoke(() =>
                {
                    pbUninstalling.Value = e.OverallPercentage;
                });

        }

        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {

        }

        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // An async lambda given to Invoke runs as fire-and-forget: Invoke returns at the first
            // await, so the engine callback ends before tracking finishes and the rest continues
            // on the UI thread.
            Dispatcher.Invoke(async () =>
            {
                // A non-full uninstall stops the dispatcher here with no closing panel; a full one
                // falls through to the uninstalled panel.
                if (LaunchAction.Uninstall == Bootstrapper.Command.Action)
                {
                    if (Display.Full != Bootstrapper.Command.Display)
                    {
                        Dispatcher.InvokeShutdown();
                    }
                }

                if (LaunchAction.Install == Bootstrapper.Command.Action)
                {
                    // A failed or cancelled apply (a negative status) installed nothing: no success
                    // is tracked and there is no shortcut to launch.
                    if (e.Status >= 0)
                    {
                        if(InstallConfig.IsSendSEM == true)
                        await SendBDSEM.TrackManager.TrackInstallerInstalledSuccess();
                        Process.Start(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "全能录屏大师.lnk"));
                    }
                    // The install path ends the message loop whether or not the install succeeded.
                    Dispatcher.InvokeShutdown();
                    this.Close();
                }
                else
                {
                    // Reached for every action other than Install, so a full uninstall ends on the
                    // uninstalled panel.
                    gdUninstalled.Visibility = Visibility.Visible;
                }
                // Hides the remaining panels so only the result panel stays visible.
                gdUninstall.Visibility = Visibility.Hidden;
                gdFeedback.Visibility = Visibility.Hidden;
                gdUninstalling.Visibility = Visibility.Hidden;

                gdInstall.Visibility = Visibility.Hidden;
                gdInstalling.Visibility = Visibility.Hidden;
            });
        }

        public void SetWindowHandle()
        {
            // WindowInteropHelper yields a real handle only once the window has a native window,
            // which is why this runs from Loaded.
            this.hwnd = new WindowInteropHelper(this).Handle;
        }



        private void OpenUserAgreemen(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The agreement URL is handed to the shell to open; any failure to start it is
                // ignored.
                Process.Start(new ProcessStartInfo(InstallConfig.UserAgreemen));
            }
            catch (Exception)
            {

            }
        }

        private void OpenNow(object sender, RoutedEventArgs e)
        {
            // Closing from the installed panel also launches the desktop shortcut.
            Close(null, null);

        }

        /// <summary>
        /// A relative name, combined with the roaming AppData folder for both files.
        /// </summary>
        private static string RecorderInstallerFolder = "RecorderInstaller"; //the folder the app reads source.vid and DownExeName.txt from
    }
}
