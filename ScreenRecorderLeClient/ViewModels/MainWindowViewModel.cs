/*
 * Runs the main recording screen. It fills the mode, audio and format pickers, copies the chosen
 * settings into the static RecordingConfig when a session starts, creates a Recorder, and drives a
 * one-second timer that refreshes the elapsed time and stops the session once a time limit is
 * passed. Session actions arrive from bound commands or global hotkeys and go through
 * DoStartRecord, DoPauseRecord, DoContinueRecord and DoStopRecord. The hotkey handler takes a
 * non-null GetRecorder as a live session, and IsStartHotKey blocks hotkey actions while one of
 * these flows has a dialog open. Non-VIP sessions record into a temp folder and are copied out
 * when they stop.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using GoogleAnalysis.Shared;
using HandyControl.Tools.Extension;
using NetPowAnalysisUnite;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderLeClient.Classes.NetPowHelp;
using ScreenRecorderLeClient.ViewModels.Toast;
using ScreenRecorderLeClient.Views.Tools;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.Core.Utils;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ScreenRecorderPlus.Core.Classes;

namespace ScreenRecorderLeClient.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for the capture mode. InitRecordModeList builds Option 0 as full screen, 1
        /// as region and 2 as audio only, and ToStartRecordConfig reads the option when a session
        /// starts.
        /// </summary>
        private ItemViewModel selectedRecordMode;

        public ObservableCollection<ItemViewModel> RecordModeList { get; set; }

        /// <summary>
        /// Setting this property only raises PropertyChanged. The side effects of a choice, such as
        /// the region picker and the format list, run in DoRecordModeSelectionChanged through the
        /// RecordModeSelectionChanged command. Code that assigns it directly, as InitRecordModeList
        /// does, changes the selection without opening or closing the region picker.
        /// </summary>
        public ItemViewModel SelectedRecordMode
        {
            get
            {
                return selectedRecordMode;
            }
            set
            {
                selectedRecordMode = value;
                RaisePropertyChanged(() => SelectedRecordMode);
            }
        }


        /// <summary>
        /// Latest computer-sound level from the recorder; GetRecorder_AudioSoundWaveChanged writes
        /// it on the UI thread.
        /// </summary>
        private float audioWaveValue;

        public float AudioWaveValue
        {
            get
            {
                return audioWaveValue;
            }
            set
            {
                audioWaveValue = value;
                RaisePropertyChanged(() => AudioWaveValue);
            }
        }

        /// <summary>
        /// Latest microphone level, written on the UI thread by GetRecorder_MicSoundWaveChanged.
        /// </summary>
        private float micWaveValue;

        /// <summary>
        /// DoStartRecord creates a fresh GUID string here for each session. It is sent with both
        /// the startRecording and the stopRecording analytics events so the two can be matched. It
        /// is not cleared at stop, so a stop without a new start sends the last value again.
        /// </summary>
        private string requestId { get; set; }

        public float MicWaveValue
        {
            get
            {
                return micWaveValue;
            }
            set
            {
                micWaveValue = value;
                RaisePropertyChanged(() => MicWaveValue);
            }
        }

        /// <summary>
        /// InitRecordAudioModeList builds four audio choices, Option 0 to 3. Index 1, computer
        /// sound only, is the default and also the fallback when no recording device is found.
        /// </summary>
        public ObservableCollection<ItemViewModel> RecordAudioModeList { get; set; }

        /// <summary>
        /// Every DoStartRecord creates a new one with a 1000 ms interval. It is a
        /// System.Timers.Timer, so Elapsed runs on a thread-pool thread and UpdateOneSecond must
        /// marshal any window work to the dispatcher. Pause stops it, resume starts it again, and
        /// DoStopRecord stops, unhooks and disposes it.
        /// </summary>
        public System.Timers.Timer OneSecondFireTimer;

        private ItemViewModel selectedRecordAudioMode;

        /// <summary>
        /// Assigning this only raises PropertyChanged. The enable flags and gains are set by
        /// DoRecordAudioModeSelectionChanged, so code that assigns the selection directly must set
        /// them itself, as InitRecordAudioModeList does.
        /// </summary>
        public ItemViewModel SelectedRecordAudioMode
        {
            get
            {
                return selectedRecordAudioMode;
            }
            set
            {
                selectedRecordAudioMode = value;
                RaisePropertyChanged(() => SelectedRecordAudioMode);
            }
        }

        /// <summary>
        /// Holds MP4, AVI, FLV and MP3 in that order. MP3 starts hidden and is the only visible
        /// entry in audio-only mode, and index 0 (MP4) is the fallback choice.
        /// </summary>
        public ObservableCollection<ItemViewModel> RecordFormatList { get; set; }

        private ItemViewModel selectedRecordFormat;

        /// <summary>
        /// GetVideoPath turns the DisplayName of this selection into RecordingConfig.RecordFormat
        /// in lower case at start. InitRecordModeList reads it too, so it must be non-null once the
        /// format list is built.
        /// </summary>
        public ItemViewModel SelectedRecordFormat
        {
            get
            {
                return selectedRecordFormat;
            }
            set
            {
                selectedRecordFormat = value;
                RaisePropertyChanged(() => SelectedRecordFormat);
            }
        }

        /// <summary>
        /// This field has no initializer, so it starts at the enum default Visibility.Visible and
        /// the Start button shows before any session. The other three buttons start collapsed.
        /// </summary>
        private Visibility startBtnVisibility;

        /// <summary>
        /// Gets the StartBtnVisibility property.
        /// </summary>

        public Visibility StartBtnVisibility
        {
            get
            {
                return startBtnVisibility;
            }

            set
            {
                startBtnVisibility = value;
                RaisePropertyChanged(() => StartBtnVisibility);

            }
        }

        private Visibility stopBtnVisibility = Visibility.Collapsed;



        /// <summary>
        /// Visible only during a session: DoStartRecord shows it together with Pause, and
        /// InitRecordState hides it again and shows Start.
        /// </summary>
        public Visibility StopBtnVisibility
        {
            get
            {
                return stopBtnVisibility;

            }
            set
            {
                stopBtnVisibility = value;
                RaisePropertyChanged(() => StopBtnVisibility);
            }
        }

        private Visibility pauseBtnVisibility = Visibility.Collapsed;


        /// <summary>
        /// Pause and Continue swap with each other: DoPauseRecord hides Pause and shows Continue,
        /// and DoContinueRecord does the reverse.
        /// </summary>
        public Visibility PauseBtnVisibility
        {
            get
            {
                return pauseBtnVisibility;
            }
            set
            {
                pauseBtnVisibility = value;
                RaisePropertyChanged(() => PauseBtnVisibility);
            }
        }

        private Visibility continueBtnVisibility = Visibility.Collapsed;



        public Visibility ContinueBtnVisibility
        {
            get
            {
                return continueBtnVisibility;
            }
            set
            {
                continueBtnVisibility = value;
                RaisePropertyChanged(() => ContinueBtnVisibility);
            }
        }

        private string recordTimeHour;



        /// <summary>
        /// Two-digit hour text that UpdateRecordTime sets on each tick and InitRecordState clears
        /// to an empty string. The minute and second properties below follow the same pattern.
        /// </summary>
        public string RecordTimeHour
        {
            get
            {
                return recordTimeHour;
            }
            set
            {
                recordTimeHour = value;
                RaisePropertyChanged(() => RecordTimeHour);
            }
        }

        private string recordTimeMinute;


        public string RecordTimeMinute
        {
            get
            {
                return recordTimeMinute;
            }
            set
            {
                recordTimeMinute = value;
                RaisePropertyChanged(() => RecordTimeMinute);
            }
        }

        private string recordTimeSecond;


        public string RecordTimeSecond
        {
            get
            {
                return recordTimeSecond;
            }
            set
            {
                recordTimeSecond = value;
                RaisePropertyChanged(() => RecordTimeSecond);
            }
        }

        private string saveFolder;


        /// <summary>
        /// InitFreeSpace sets this from the configured DefaultPath. Only its root drive is used to
        /// compute the free space and expected time.
        /// </summary>
        public string SaveFolder
        {
            get
            {
                return saveFolder;
            }
            set
            {
                saveFolder = value;
                RaisePropertyChanged(() => SaveFolder);
            }
        }

        private bool isMicEnable;

        /// <summary>
        /// Set together with IsAudioEnable and the two gain values whenever an audio mode is
        /// applied, either by the mode command or by InitRecordAudioModeList.
        /// </summary>
        public bool IsMicEnable
        {
            get
            {
                return isMicEnable;
            }
            set
            {
                isMicEnable = value;
                RaisePropertyChanged(() => IsMicEnable);
            }
        }

        private bool isAudioEnable;

        public bool IsAudioEnable
        {
            get
            {
                return isAudioEnable;
            }
            set
            {
                isAudioEnable = value;
                RaisePropertyChanged(() => IsAudioEnable);
            }
        }

        /// <summary>
        /// Computer-sound gain, starting at 1. GetVideoPath copies it into
        /// RecordingConfig.AudioAmptifyRate at session start. The audio mode sets it to 0 when
        /// computer sound is not recorded and to 1 when it is.
        /// </summary>
        private float audioSettingValue = 1;

        public float AudioSettingValue
        {
            get
            {
                return audioSettingValue;
            }
            set
            {
                audioSettingValue = value;
                RaisePropertyChanged(() => AudioSettingValue);
            }
        }

        /// <summary>
        /// Microphone gain, copied into RecordingConfig.MicAmptifyRate the same way. It is 0 for
        /// modes without the microphone and 1 for modes with it.
        /// </summary>
        private float micSettingValue = 1;

        public float MicSettingValue
        {
            get
            {
                return micSettingValue;
            }
            set
            {
                micSettingValue = value;
                RaisePropertyChanged(() => MicSettingValue);
            }
        }

        private string freeSpace;

        /// <summary>
        /// Display text built in InitFreeSpace: the disk figure for the root drive of SaveFolder
        /// followed by "GB".
        /// </summary>
        public string FreeSpace
        {
            get
            {
                return freeSpace;
            }
            set
            {
                freeSpace = value;
                RaisePropertyChanged(() => FreeSpace);
            }
        }

        private string expectedTime;

        /// <summary>
        /// Display text built from Utils.GetExpectedTime for the save drive, followed by the
        /// localized hour word.
        /// </summary>
        public string ExpectedTime
        {
            get
            {
                return expectedTime;
            }
            set
            {
                expectedTime = value;
                RaisePropertyChanged(() => ExpectedTime);
            }
        }

        /// <summary>
        /// The hotkey handler checks this busy flag before every start, stop, pause and resume.
        /// DoStartRecord sets it and ShowCountdown clears it after the countdown. DoPauseRecord and
        /// DoContinueRecord hold it around their modal popups. DoStopRecord holds it while its
        /// limit and purchase dialogs are open and clears it afterwards or in its catch. A path
        /// that returns early after setting it must clear it, or hotkeys stay ignored.
        /// </summary>
        public bool IsStartHotKey { get; set; }

        public bool IsEndHotKey { get; set; }

        private Visibility isShowToastVisiblity;

        /// <summary>
        /// Shown only while DoStopRecord merges audio-channel segments into one file, and collapsed
        /// once the merge finishes.
        /// </summary>
        public Visibility IsShowToastVisiblity
        {
            get
            {
                return isShowToastVisiblity;
            }
            set
            {
                isShowToastVisiblity = value;
                RaisePropertyChanged(() => IsShowToastVisiblity);
            }
        }

        public float LimitTimes = 1f;

        /// <summary>
        /// Commands bound by the window. LoadedCommand runs ReloadPage, which fills the picker
        /// lists that the constructor creates empty.
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand StartRecordCommand { get; private set; }

        public RelayCommand PauseRecordCommand { get; private set; }

        public RelayCommand ContinueRecordCommand { get; private set; }

        public RelayCommand StopRecordCommand { get; private set; }

        public RelayCommand RecordModeSelectionChanged { get; private set; }

        public RelayCommand RecordAudioModeSelectionChanged { get; private set; }

        public RelayCommand RecordFormatSelectionChanged { get; private set; }

        /// <summary>
        /// The live recorder, or null between sessions. DoStartRecord creates and starts it, and
        /// DoStopRecord disposes it and sets it back to null. The start/stop hotkey chooses between
        /// starting and stopping by testing this for null.
        /// </summary>
        public ScreenRecorderPlus.Core.Record.Recorder GetRecorder { get; set; }

        /// <summary>
        /// Initializes a new instance of the MainWindowViewModel class.
        /// </summary>
        public MainWindowViewModel()
        {
            // The listener is created and hooked here. Its handler receives the id of each hotkey
            // that fires and compares it with the ids stored in the settings.
            Listener = new HotkeyListener();
            Listener.HotkeyReceived += Listener_HotkeyReceived;

            RecordModeList = new ObservableCollection<ItemViewModel>();
            RecordAudioModeList = new ObservableCollection<ItemViewModel>();
            RecordFormatList = new ObservableCollection<ItemViewModel>();

            LoadedCommand = new RelayCommand(Loaded);

            StartRecordCommand = new RelayCommand(StartRecord);

            PauseRecordCommand = new RelayCommand(DoPauseRecord);

            ContinueRecordCommand = new RelayCommand(ContinueRecord);

            StopRecordCommand = new RelayCommand(StopRecord);

            RecordModeSelectionChanged = new RelayCommand(DoRecordModeSelectionChanged);

            RecordAudioModeSelectionChanged = new RelayCommand(DoRecordAudioModeSelectionChanged);

            RecordFormatSelectionChanged = new RelayCommand(DoRecordFormatSelectionChanged);
            // The first-VIP promotion handler is registered only if IsFirstEnterVIP is false at
            // construction. Once the promotion has been shown, a new view model does not listen
            // for the "FirstEnterVIP" message.
            if (!EasyPayHelper.IsFirstEnterVIP)
            {
                Messenger.Default.Register<Window>(this, "FirstEnterVIP", ListentFirstEnterVIP);
            }


            // Hidden until a channel merge runs at stop.
            IsShowToastVisiblity = Visibility.Collapsed;
        }
        /// <summary>
        /// VIP state captured in ToStartRecordConfig when the session starts. DoStopRecord compares
        /// it with the state at stop. A user who became VIP during a non-VIP session still has the
        /// recording in the temp folder, and it has to be copied out.
        /// </summary>
        public bool StartTimeIsVip;
        /// <summary>
        /// Each of the three hotkey checks is its own if, so an id that matched two settings would
        /// run both actions. Start/stop chooses by GetRecorder: null starts a session, and non-null
        /// restores and raises the main window and then stops. Pause/resume acts only on the Paused
        /// and Recording statuses; other statuses do nothing. Start, stop, pause and resume are
        /// skipped while IsStartHotKey is set, so a press cannot begin a second flow while a dialog
        /// of the first is open.
        /// </summary>
        private void Listener_HotkeyReceived(int ID)
        {
            if (ID == SettingConfigSingletonProvider.GetInstance.StartStopHotKey.Id)
            {
                if (GetRecorder == null)
                {
                    try
                    {
                        ShowMainWindowUp();
                        if (!IsStartHotKey)
                        {
                            DoStartRecord("快捷键");
                        }

                    }
                    catch (Exception e)
                    {
                        // A failure while raising the window or starting shows the exception text
                        // and ends the handler. The other hotkey checks below do not run for this
                        // press.
                        MessageBox.Show(e.ToString());
                        return;
                    }
                }
                else
                {
                    // Setting Topmost to true and back to false puts the restored window above the
                    // others without leaving it pinned on top.
                    ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Normal;
                    ViewSingletonProvider.GetInstance.Main.Topmost = true;
                    ViewSingletonProvider.GetInstance.Main.Topmost = false;
                    ShowMainWindowUp();
                    if (!IsStartHotKey)
                    {
                        DoStopRecord("快捷键");
                    }
                }


            }

            // Screenshots are not gated by IsStartHotKey or by recording state, so they work while
            // dialogs are open and between sessions.
            if (ID == SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.Id)
            {
                Utils.DoScreenShots();
            }
            if (ID == SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.Id)
            {
                // A pause/resume press with no live session is ignored.
                if (GetRecorder != null)
                {
                    if (GetRecorder.Status == RecordStatus.Paused)
                    {
                        if (!IsStartHotKey)
                        {
                            DoContinueRecord("快捷键");
                        }
                    }
                    else if (GetRecorder.Status == RecordStatus.Recording)
                    {
                        if (!IsStartHotKey)
                        {
                            DoPauseRecord();
                        }
                    }
                }



            }
        }

        public HotkeyListener Listener { get; set; }

        /// <summary>
        /// The format list must be built first. InitRecordModeList reads
        /// SelectedRecordFormat.DisplayName to pick audio-only mode when the saved format is MP3,
        /// and it would throw on a null selection.
        /// </summary>
        public void ReloadPage()
        {
            InitRecordFormatList();
            InitRecordModeList();
            InitRecordAudioModeList();
            InitFreeSpace();
        }

        /// <summary>
        /// Builds the pickers and creates the floating window once through ShowFloat, then shows or
        /// hides it according to the ShowFloatingWindow setting. ShowFloat shows a newly created
        /// window, so CloseF is what hides it when the setting is off.
        /// </summary>
        private void Loaded()
        {
            ReloadPage();
            ShowFloat();
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            else
            {
                CloseF();
            }

            try
            {
                if (EasyPayHelper.ActiveModel.ActiveOpen)
                {
                    if ("b".Equals(EasyPayHelper.UsetRole))
                    {
                    }
                }
            }
            catch (Exception)
            {

            }
        }



        /// <summary>
        /// Handles non-VIP users only. With the activity switch on, it parses the activity start
        /// and end times. Each is split on '-' into six integers taken as year, month, day, hour,
        /// minute and second, so a string with fewer than six parts or a non-numeric part throws
        /// out of this method. Without the activity, it recomputes PaymentConfig.TimeRemaining from
        /// the age of the new config file.
        /// </summary>
        public void ShowActiveUI(ABActiveModel activeModel)
        {
            if (!EasyPayHelper.IsVip)
            {
                if (EasyPayHelper.ActiveModel.ActiveOpen)
                {
                    string[] startTimeItem = activeModel.StartTime.Split('-');
                    string[] endtimeItem = activeModel.Endtime.Split('-');

                    DateTime StartTime = new DateTime(Int32.Parse(startTimeItem[0]), Int32.Parse(startTimeItem[1]), Int32.Parse(startTimeItem[2]), Int32.Parse(startTimeItem[3]), Int32.Parse(startTimeItem[4]), Int32.Parse(startTimeItem[5]));
                    DateTime Endtime = new DateTime(Int32.Parse(endtimeItem[0]), Int32.Parse(endtimeItem[1]), Int32.Parse(endtimeItem[2]), Int32.Parse(endtimeItem[3]), Int32.Parse(endtimeItem[4]), Int32.Parse(endtimeItem[5]));
                    bool IsStartToend = DateTime.Now >= StartTime;

                }
                else if (!EasyPayHelper.IsVip && PaymentConfig.IsTorlavexService && File.Exists(PaymentConfig.newConfigPath))
                {

                    {
                        // Remaining time is one day minus the file's age. A file created 6 hours
                        // ago gives 24 h − 6 h = 18 h. A file older than a day gives a negative
                        // span, which fails the check below.
                        PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));

                        {
                            if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                            {
                                _ = Task.Run(delegate
                                {
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                    });
                                });
                            }
                        }
                        
                    }

                }
            }
        }
        /// <summary>
        /// The home-page label passed as source ends up inside the start analytics event name. The
        /// hotkey handler passes its own label.
        /// </summary>
        private void StartRecord()
        {
            DoStartRecord("首页");
        }

        /// <summary>
        /// Shows the media library, then the buy-once dialog. A true result for a non-VIP user
        /// reports one use through FunctionNumReduceHttpSend with code "0387", the same code that
        /// DoStartRecord and DoStopRecord send.
        /// </summary>
        public async void CeshiFunct()
        {
            ShowWindowBottom();
            
            bool IsEdit = await HandyControl.Controls.Dialog.Show<BuyOnceControl>("MainWindow").Initialize<BuyOnceViewModel>(delegate (BuyOnceViewModel v)
            {
            }).GetResultAsync<bool>();
            if (IsEdit)
            {
                if (!EasyPayHelper.IsVip)
                {
                    EasyPayHelper.FunctionNumReduceHttpSend("0387");
                }
               
            }

           
        }

        /// <summary>
        /// This is async void, so callers cannot await it and failures are caught here. The catch
        /// shows the error and runs StopRecord, whose finally resets the buttons even when no
        /// recorder was created. Before recording, leftover temp recordings are offered to the
        /// user. Then the settings are written into RecordingConfig, the main window is minimized,
        /// and the countdown runs. The recorder, its event handlers and the one-second timer are
        /// set up last, in that order.
        /// </summary>
        public async void DoStartRecord(string source)
        {
            try
            {
                // Set before the first dialog so hotkeys cannot start or stop anything while it is
                // open. ShowCountdown clears it, and the early returns below clear it themselves.
                IsStartHotKey = true;
                // Any file still in the temp recording folder means an earlier session was never
                // copied out.
                if (PathUtils.GetTempVideoFile().Count() > 0)
                {
                    // The dialog result decides what happens to the leftovers. True keeps them by
                    // copying them to the library, subject to the checks below. False deletes them
                    // all and goes on to record.
                    bool IsCancel = await HandyControl.Controls.Dialog.Show<LimitToastControl>("MainWindow").Initialize<LimitToastViewModel>(delegate (LimitToastViewModel v)
                    {
                        v.LimitType = LimitToastType.limitHaseFile;
                        v.ChanageLimitToastStyle();
                    }).GetResultAsync<bool>();

                    if (IsCancel)
                    {

                        // A non-VIP user with a remaining use count above zero spends one use to
                        // keep the files. A non-VIP user with none matches neither branch: the
                        // files are left in place and the start continues. GetVideoPath, called
                        // with isRemove true for a non-VIP user, then deletes the temp files.
                        if (!EasyPayHelper.IsVip && PathUtils.GetFunctionOnces() > 0)
                        {
                            try
                            {

                                // Temp files are deleted only when every copy succeeded, but the
                                // use is reported either way.
                                bool isSaved = SaveTempFileToMedia();
                                EasyPayHelper.FunctionNumReduceHttpSend("0387");
                                // Files that could not be copied stay, to be offered again.
                                if (isSaved) PathUtils.DeletVideoTempAllFile();

                                // A false result from the limit dialog cancels the start, and true
                                // continues to record. An exception anywhere in this block is
                                // swallowed and the start continues.
                                bool IsConfigLimit = await HandyControl.Controls.Dialog.Show<ConfigRecordLimit>("MainWindow").Initialize<ConfigRecordLimitViweModel>(delegate (ConfigRecordLimitViweModel v)
                                {
                                }).GetResultAsync<bool>();
                                if (!IsConfigLimit)
                                {
                                    // Hotkeys and the floating window take starts again.
                                    IsStartHotKey = false;
                                    return;
                                }
                            }
                            catch (Exception)
                            {


                            }


                        }
                        else if (EasyPayHelper.IsVip)
                        {
                            // A VIP user keeps the leftovers without spending a use and then gets
                            // the same limit dialog.
                            if (SaveTempFileToMedia()) PathUtils.DeletVideoTempAllFile();
                            bool IsConfigLimit = await HandyControl.Controls.Dialog.Show<ConfigRecordLimit>("MainWindow").Initialize<ConfigRecordLimitViweModel>(delegate (ConfigRecordLimitViweModel v)
                            {
                            }).GetResultAsync<bool>();
                            if (!IsConfigLimit)
                            {
                                IsStartHotKey = false;
                                return;
                            }
                        }

                    }
                    else
                    {
                        // The user chose not to keep the leftovers, so they are deleted and the
                        // start goes on.
                        PathUtils.DeletVideoTempAllFile();


                    }



                }

                // From here on, the start either runs to the end or falls into the catch.
                requestId = Guid.NewGuid().ToString();
                // Marks the first run as done and saves the settings before any capture begins.
                SettingConfigSingletonProvider.GetInstance.IsFirst = false;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
                List<KeyValuePair<string, object>> analysisIds = new List<KeyValuePair<string, object>>();
                analysisIds.Add(new KeyValuePair<string, object>("startRecording", requestId));
                //2.0埋点
                NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", analysisIds);
                // Sends two events tagged with the group name from ViewSingletonProvider: one
                // generic, and one whose name carries the source label.
                AnalysisServices.SendNewDataBuriedPoint("录屏-开始录制", ViewSingletonProvider.GetInstance.GroupName);
                AnalysisServices.SendNewDataBuriedPoint($"录屏-{source}-开始录制", ViewSingletonProvider.GetInstance.GroupName);
                // The main window is minimized before the countdown so it is out of the way when
                // capture begins.
                ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Minimized;
                // If the countdown is enabled, this blocks while its dialog is open. It clears
                // IsStartHotKey before returning, and the recorder does not exist until after it.
                ShowCountdown();

                // The buttons switch to the in-session set before the recorder starts. If the
                // start then fails, StopRecord in the catch restores them.
                StartBtnVisibility = Visibility.Collapsed;
                StopBtnVisibility = Visibility.Visible;
                PauseBtnVisibility = Visibility.Visible;

                // Must run before the recorder is created and started. It fills RecordingConfig
                // with the path, format, FPS, quality, region and audio settings, and it clears
                // old non-VIP temp files.
                ToStartRecordConfig(true);
                GetRecorder = new ScreenRecorderPlus.Core.Record.Recorder();
                GetRecorder.Start();
                // Channel-change bookkeeping is reset for the session. ChangeVoiceList decides at
                // stop whether segments get merged.
                GetRecorder.ChangeVoiceChannelTimes = 0;
                GetRecorder.SendPreviousMill = 0;
                GetRecorder.ChangeVoiceList.Clear();
                // Handlers are attached after Start. DoStopRecord detaches the two wave handlers
                // before disposing the recorder.
                GetRecorder.AudioSoundWaveChanged += GetRecorder_AudioSoundWaveChanged;
                GetRecorder.MicSoundWaveChanged += GetRecorder_MicSoundWaveChanged;
                GetRecorder.AudioDeviceChannelChange += Recorder_AudioChannelChanged;
                // A new timer for each session; the previous one was disposed by the last stop.
                OneSecondFireTimer = new System.Timers.Timer(1000);
                OneSecondFireTimer.Elapsed += UpdateOneSecond;
                OneSecondFireTimer.Start();
            }
            catch (Exception e)
            {
                // Shows the full exception text, then runs the stop path. DoStopRecord returns
                // early if GetRecorder is still null, but its finally still restores the idle
                // buttons and the free-space text.
                MessageBox.Show(e.ToString());
                StopRecord();
            }


        }

        /// <summary>
        /// isRemove is passed through to GetVideoPath. When it is true, a non-VIP start deletes all
        /// temp recordings after setting the temp save path.
        /// </summary>
        public void ToStartRecordConfig(bool isRemove)
        {
            ConfigRecordFilePath(false, isRemove);
            // Snapshot of VIP state at start. DoStopRecord uses it to copy out temp files for
            // users who became VIP mid-session.
            StartTimeIsVip = EasyPayHelper.IsVip;
            RecordingConfig.IsCompatibleMode = SettingConfigSingletonProvider.GetInstance.IsCompatibleMode;
            RecordingConfig.IsVip = EasyPayHelper.IsVip;
            // Index "0" gives 60 fps, "1" gives 30, "2" gives 24 and "3" gives 15. Any other value
            // leaves RecordingConfig.FPS at whatever it held before.
            switch (SettingConfigSingletonProvider.GetInstance.FPSIndex)
            {
                case "0":
                    RecordingConfig.FPS = 60;
                    break;
                case "1":
                    RecordingConfig.FPS = 30;
                    break;
                case "2":
                    RecordingConfig.FPS = 24;
                    break;
                case "3":
                    RecordingConfig.FPS = 15;
                    break;


            }

            // Each index from "0" to "4" maps to the same integer quality. Other values leave the
            // previous quality in place.
            switch (SettingConfigSingletonProvider.GetInstance.DefinitionIndex)
            {
                case "0":
                    RecordingConfig.VideoQuality = 0;
                    break;
                case "1":
                    RecordingConfig.VideoQuality = 1;
                    break;
                case "2":
                    RecordingConfig.VideoQuality = 2;
                    break;
                case "3":
                    RecordingConfig.VideoQuality = 3;
                    break;
                case "4":
                    RecordingConfig.VideoQuality = 4;
                    break;

            }
            // Throws if SelectedRecordMode is null, and DoStartRecord's catch handles that by
            // stopping. Mode 2 (audio only) sets only RecordMode and leaves RecordRect as it was.
            // Options 3 and 4 change nothing.
            switch (SelectedRecordMode.Option)
            {
                //全屏

                case 0:
                    RecordingConfig.RecordMode = 0;
                    // Full screen covers only the primary screen, using its width and height with
                    // the origin at 0,0.
                    RecordingConfig.RecordRect = new System.Drawing.Rectangle(0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
                    break;
                case 1:
                    RecordingConfig.RecordMode = 1;
                    // The picker's rectangle is scaled by the DPI ratio, then width and height are
                    // rounded down to even numbers. For a ratio of 1.25 and a 301 by 201 region:
                    // 301 × 1.25 = 376.25 → 376, and 201 × 1.25 = 251.25 → 251 → 250, so a 376 by
                    // 250 region is recorded. X and Y are scaled but not made even.
                    System.Drawing.Rectangle rect = ViewSingletonProvider.GetInstance.RegionPicker.GetRectangle();
                    rect.X = (int)(rect.X * Utils.DpiRatio());
                    rect.Y = (int)(rect.Y * Utils.DpiRatio());
                    rect.Height = (int)(rect.Height * Utils.DpiRatio());
                    rect.Width = (int)(rect.Width * Utils.DpiRatio());
                    rect.Height = rect.Height - (rect.Height % 2);
                    rect.Width = rect.Width - (rect.Width % 2);


                    RecordingConfig.RecordRect = new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height

                        );
                    // Tells the open region picker that recording has begun. InitRecordState calls
                    // EndRecordRegion on it at stop.
                    ViewSingletonProvider.GetInstance.RegionPicker.StartRecordRegion();
                    break;
                case 2:
                    RecordingConfig.RecordMode = 2;
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }


            // Cursor capture and click/scroll display come straight from the saved settings.
            RecordingConfig.IsCapureMouse = ScreenRecorderPlus.Core.Configs.SettingConfigSingletonProvider.GetInstance.RecordCursor;
            RecordingConfig.IsShowMouseClickOrScroll = ScreenRecorderPlus.Core.Configs.SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll;
        }

        /// <summary>
        /// Runs each second on a thread-pool thread: first the time display, then the free-time
        /// limit, then the user's duration limit. Any exception is swallowed so the timer keeps
        /// firing. The last check has no try of its own and relies on this one.
        /// </summary>
        private void UpdateOneSecond(object sender, ElapsedEventArgs e)
        {
            try
            {
                UpdateRecordTime();
                CheckIsOutofFreeTime();
                CheckIsOutofSetttingPirodTime();
            }
            catch (Exception)
            {


            }



        }

        /// <summary>
        /// Elapsed time comes from the recorder's millisecond count; for example, 3,725,000 ms
        /// shows as 01:02:05. TimeSpan.Hours wraps at 24, so a session longer than a day shows only
        /// the hours within the current day. The floating window label is a control, so it is set
        /// through the dispatcher at Render priority.
        /// </summary>
        private void UpdateRecordTime()
        {
            try
            {
                if (GetRecorder != null)
                {
                    TimeSpan time = TimeSpan.FromMilliseconds(GetRecorder.RecordMillisencond);
                    RecordTimeHour = time.Hours.ToString("00");
                    RecordTimeMinute = time.Minutes.ToString("00");
                    RecordTimeSecond = time.Seconds.ToString("00");
                    if (ViewSingletonProvider.GetInstance.Floating != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            ViewSingletonProvider.GetInstance.Floating.lbRecordTime.Content = RecordTimeHour + ":" + RecordTimeMinute + ":" + RecordTimeSecond;

                        }), DispatcherPriority.Render);
                    }
                }
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// 未登录情况下，录制1分钟
        /// </summary>
        private void CheckIsOutofFreeTime()
        {
            try
            {
                // Applies only when no user is signed in (NPUser is null) and the AB trip flag is
                // "b". Nobody else is limited here.
                if (PaymentConfig.NPUser == null && "b".Equals(EasyPayHelper.AbRecordTrip))
                {
                    // flag is in minutes: 1 × 60 × 1000 = 60,000 ms, so the session stops on the
                    // first tick at or past one minute.
                    int flag = 1;
                    if (GetRecorder.RecordMillisencond >= flag * 60 * 1000)
                    {
                        // StopRecord touches the UI and cannot run on the timer thread, so it is
                        // posted to the dispatcher. The main window is then restored and brought
                        // to the foreground through User32.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            StopRecord();
                            var win = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                            User32.ShowWindowAsync(win, User32.SwNormal);
                            User32.SetForegroundWindow(win);


                        }), DispatcherPriority.Render);
                    }
                }

            }
            catch (Exception)
            {

            }




        }

        /// <summary>
        /// A RecordMillisecondLimit of 0 means no user limit. Otherwise the session stops on the
        /// first tick strictly past the limit: with 300,000 ms, a tick that sees 300,400 ms stops
        /// it, and one that reads exactly 300,000 does not. A null GetRecorder throws here, and
        /// UpdateOneSecond absorbs the exception.
        /// </summary>
        private void CheckIsOutofSetttingPirodTime()
        {
            if (RecordingConfig.RecordMillisecondLimit != 0 && GetRecorder.RecordMillisencond > RecordingConfig.RecordMillisecondLimit)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    StopRecord();
                    var win = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    User32.ShowWindowAsync(win, User32.SwNormal);
                    User32.SetForegroundWindow(win);


                }), DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the thread raising the event waits until the UI
        /// thread has stored the level.
        /// </summary>
        private void GetRecorder_MicSoundWaveChanged(float level)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MicWaveValue = level;
            }));
        }

        private void GetRecorder_AudioSoundWaveChanged(float level)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                AudioWaveValue = level;
            }));
        }

        private void Recorder_AudioChannelChanged(string deviceId)
        {
            VoiceChannelTaskAsync();
        }

        public void VoiceChannelTaskAsync()
        {
        }

        /// <summary>
        /// Returns true only when all of these hold: a recorder exists, its status is neither
        /// Nonstart nor Stoped, it has an AudioProvider, and ChannelIsNotListed reports the current
        /// file as not yet in the channel list. Anything else, including an exception, returns
        /// false.
        /// </summary>
        public bool IsVoiceChanage()
        {
            try
            {
                if (GetRecorder != null)
                {
                    if (GetRecorder != null && (GetRecorder != null && (GetRecorder.Status != RecordStatus.Nonstart && GetRecorder.Status != RecordStatus.Stoped)))
                    {
                        if (GetRecorder?.AudioProvider != null)
                        {
                            if (GetRecorder?.ChannelIsNotListed(GetRecorder?.CurrentFilePath) == true)
                            {
                                return true;
                            }


                        }


                    }


                }
            }
            catch (Exception)
            {

            }
            return false;



        }


        /// <summary>
        /// Sends a custom analytics point with both numbers as strings, on a started Task that is
        /// not awaited. The caller does not wait for it, and nothing observes a failure.
        /// </summary>
        public void VoiceFramListense(string eventName, long param1, long param2)
        {
            Task task1 = new Task(async () =>
            {
                NetPowAnalysisHelp.SendCustomPoints(eventName, param1.ToString(), param2.ToString());
            });
            task1.Start();


        }

        /// <summary>
        /// The recorder is paused before the modal prompt opens, and the timer stops so the shown
        /// time freezes while the popup blocks this method. IsStartHotKey is held until the popup
        /// closes. OneSecondFireTimer is used without a null check, so a session must have been
        /// started before this is called.
        /// </summary>
        public void DoPauseRecord()
        {
            IsStartHotKey = true;
            if (ViewSingletonProvider.GetInstance.Floating != null)
            {
                ViewSingletonProvider.GetInstance.Floating.imgPause.Visibility = Visibility.Collapsed;
                ViewSingletonProvider.GetInstance.Floating.imgContinue.Visibility = Visibility.Visible;
            }
            if (GetRecorder != null)
            {
                GetRecorder.Pause();
            }

            PauseBtnVisibility = Visibility.Collapsed;
            ContinueBtnVisibility = Visibility.Visible;
            OneSecondFireTimer.Stop();

            PromptPopup promptPopup = new PromptPopup(LanguageHelper.GetValue("Pause"));
            promptPopup.ShowDialog();
            IsStartHotKey = false;
        }



        private void ContinueRecord()
        {
            DoContinueRecord("首页");
        }

        /// <summary>
        /// Unlike pause, the modal prompt is shown before Continue, so capture resumes only after
        /// the user closes it. Any exception ends the session through StopRecord.
        /// </summary>
        public void DoContinueRecord(string source)
        {
            try
            {
                IsStartHotKey = true;
                if (ViewSingletonProvider.GetInstance.Floating != null)
                {
                    ViewSingletonProvider.GetInstance.Floating.imgPause.Visibility = Visibility.Visible;
                    ViewSingletonProvider.GetInstance.Floating.imgContinue.Visibility = Visibility.Collapsed;
                }

                PauseBtnVisibility = Visibility.Visible;
                ContinueBtnVisibility = Visibility.Collapsed;
                PromptPopup promptPopup = new PromptPopup(LanguageHelper.GetValue("Continue"));
                promptPopup.ShowDialog();
                if (GetRecorder != null)
                {
                    GetRecorder.Continue();
                }

                OneSecondFireTimer.Start();
                IsStartHotKey = false;

            }
            catch (Exception)
            {
                StopRecord();
            }


        }

        /// <summary>
        /// Passes the home-page source label into the stop analytics.
        /// </summary>
        private void StopRecord()
        {
            DoStopRecord("首页");

        }

        /// <summary>
        /// Returns the window to its idle state. Start is shown and the other buttons hidden, the
        /// floating window goes to its home page and is shown if the setting is on, and the elapsed
        /// time is blanked. The progress window, region recording and drawing board are closed or
        /// ended. DoStopRecord runs this from its finally on the main window's dispatcher.
        /// </summary>
        public void InitRecordState()
        {
            StartBtnVisibility = Visibility.Visible;
            StopBtnVisibility = Visibility.Collapsed;
            PauseBtnVisibility = Visibility.Collapsed;
            ContinueBtnVisibility = Visibility.Collapsed;
            ViewSingletonProvider.GetInstance.Floating?.ShowHomePage();

            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            RecordTimeHour = "";
            RecordTimeMinute = "";
            RecordTimeSecond = "";
            ViewSingletonProvider.GetInstance.Progress?.Close();
            ViewSingletonProvider.GetInstance.RegionPicker?.EndRecordRegion();
            ViewSingletonProvider.GetInstance.DrawingBoard?.Close();
        }

        /// <summary>
        /// This is async void, with every step inside try/catch/finally. The finally always resets
        /// the window through InitRecordState, including after the early return when no recorder
        /// exists. The steps run in this order: stop the recorder, report analytics, raise the main
        /// window, merge channel segments, handle non-VIP limits and temp copies, show the media
        /// library, then tear down the timer and recorder. Because the dialogs are awaited, the
        /// timer and recorder stay alive until the user has answered them.
        /// </summary>
        public async void DoStopRecord(string source)
        {
            try
            {
                // Tags later payment flows as coming from screen recording. This is set even when
                // there is no session to stop.
                ViewSingletonProvider.GetInstance.SourcePayment = "screenrecord";

                if (GetRecorder == null)
                {
                    return;
                }
                // The recorder is stopped first, and the duration and channel list read below come
                // from it afterwards.
                GetRecorder.Stop();

                // Analytics run on a separate task so stopping does not wait for them, and their
                // errors are swallowed.
                Task task = new Task(() =>
                {
                    try
                    {
                        List<KeyValuePair<string, object>> analysisIds = new List<KeyValuePair<string, object>>();
                        analysisIds.Add(new KeyValuePair<string, object>("stopRecording", requestId));
                        //2.0埋点
                        NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", analysisIds);

                        AnalysisServices.SendNewDataBuriedPoint("录屏-结束录制", ViewSingletonProvider.GetInstance.GroupName);


                        AnalysisServices.SendNewDataBuriedPoint($"录屏-{source}-结束录制", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    catch (Exception)
                    {

                    }




                });
                task.Start();



                ViewSingletonProvider.GetInstance.Main.Show();
                ViewSingletonProvider.GetInstance.Main.WindowState = WindowState.Normal;
                // A new progress window is stored with the main window as its owner;
                // InitRecordState closes it.
                ViewSingletonProvider.GetInstance.Progress = new ProgressWindow();
                ViewSingletonProvider.GetInstance.Progress.Owner = ViewSingletonProvider.GetInstance.Main;

                // A non-empty ChangeVoiceList means the recording was split into segments. These
                // are merged into one file at a fresh path built with onlyGet, so the session
                // config is left untouched.
                if (GetRecorder.ChangeVoiceList.Count() > 0)
                {
                    IsShowToastVisiblity = Visibility.Visible;

                    // With onlyGet true, the path is RecordingConfig.SavePath plus the current
                    // time as HH-mm-ss and the session's format, for example 14-05-09.mp4, and no
                    // config is changed. For a non-VIP session, SavePath is the temp folder.
                    string videoSavePath = ConfigRecordFilePath(true, false);
                    // The last segment joins the list if it is missing. Its length is the total
                    // milliseconds minus ChangeVoiceChannelTimes, for example 90,000 − 60,000 =
                    // 30,000 ms.
                    if (GetRecorder.ChannelIsNotListed(GetRecorder.CurrentFilePath))
                    {
                        GetRecorder.AddChannelItem(GetRecorder.CurrentFilePath, GetRecorder.RecordMillisencond - GetRecorder.ChangeVoiceChannelTimes);
                    }
                    // The merge is awaited. Segment files are deleted only when it reports
                    // success, so a failed merge keeps them.
                    bool isSuccess = await CameraHelper.CombineVideo(GetRecorder.ChangeVoiceList, videoSavePath);

                    IsShowToastVisiblity = Visibility.Collapsed;

                    if (isSuccess)
                    {
                        PathUtils.DeletVipUserChanneChangeFile(GetRecorder.ChangeVoiceList);
                    }

                }



                // 录屏埋点
                SendVedioInfoDataBuriedPoint();

                // Hotkeys are blocked while the limit and purchase dialogs below are awaited.
                IsStartHotKey = true;
                // flag is in minutes: 2 × 60 × 1000 = 120,000 ms.
                float flag = Convert.ToSingle(2);
                if (!EasyPayHelper.IsVip)
                {
                    // A non-VIP session with no user limit that ran longer than two minutes gets
                    // the limit dialog. A session with a user limit, or one of two minutes or
                    // less, goes straight to the temp copy below.
                    if (RecordingConfig.RecordMillisecondLimit == 0 && GetRecorder.RecordMillisencond > flag * 60 * 1000 && !EasyPayHelper.IsVip)
                    {
                        bool IsConvert = await HandyControl.Controls.Dialog.Show<LimitToastControl>("MainWindow").Initialize<LimitToastViewModel>(delegate (LimitToastViewModel v)
                        {
                            v.LimitType = LimitToastType.LimitDefault;
                            v.ChanageLimitToastStyle();
                        }).GetResultAsync<bool>();

                        // A false answer leads to the buy-once dialog. Buying reports one use with
                        // code "0387". Declining copies the last file in the temp list to the path
                        // from GetFindVideoPath and then deletes it from the temp folder.
                        if (!IsConvert && !EasyPayHelper.IsVip)
                        {

                            ShowWindowBottom();
                            NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗");
                            bool IsEdit = await HandyControl.Controls.Dialog.Show<BuyOnceControl>("MainWindow").Initialize<BuyOnceViewModel>(delegate (BuyOnceViewModel v)
                            {
                            }).GetResultAsync<bool>();
                            if (IsEdit)
                            {
                                if (!EasyPayHelper.IsVip)
                                {

                                    try
                                    {
                                        EasyPayHelper.FunctionNumReduceHttpSend("0387");
                                    }
                                    catch (Exception)
                                    {


                                    }
                                }


                            }
                            else
                            {
                                List<FileInfo> files = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();




                                if (files.Count() > 0)
                                {

                                    FileInfo fileInfo = files.Last();
                                    string currentPath = PathUtils.GetFindVideoPath(fileInfo.Name);

                                    // File.Copy without overwrite throws if the target exists.
                                    // That jumps to the outer catch, which skips the remaining
                                    // steps but still tears down the timer and recorder.
                                    File.Copy(fileInfo.FullName, currentPath);
                                    if (File.Exists(fileInfo.FullName))
                                    {
                                        File.Delete(fileInfo.FullName);
                                        NetPowAnalysisHelp.SendCusctomTorlaVex("NotBuy", "按次弹窗");
                                    }
                                }


                            }
                        }


                    }

                    // Every non-VIP stop reaches this step. The last temp file is copied to a path
                    // built by CreatTempVideoFilePath from its name and the tempSavePath that
                    // GetVideoPath stored, and then all temp files are removed. If the
                    // declined-purchase branch above already moved the only file, the list is
                    // empty and nothing is copied.
                    List<FileInfo> tempFiles = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                    if (tempFiles.Count > 0)
                    {
                        FileInfo fileInfo = tempFiles.Last();
                        string currentPath = EasyPayHelper.CreatTempVideoFilePath(fileInfo.Name, RecordingConfig.tempSavePath);

                        File.Copy(fileInfo.FullName, currentPath);
                        PathUtils.DeletVideoTempAllFile();
                    }

                }
                else
                {
                    // A user who is VIP now but was not at start recorded into the temp folder, so
                    // the file is copied out the same way. Failures here are swallowed so the stop
                    // still completes.
                    if (!StartTimeIsVip)
                    {
                        try
                        {
                            List<FileInfo> tempFiles = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                            if (tempFiles.Count > 0)
                            {
                                FileInfo fileInfo = tempFiles.Last();
                                string currentPath = EasyPayHelper.CreatTempVideoFilePath(fileInfo.Name, RecordingConfig.tempSavePath);

                                File.Copy(fileInfo.FullName, currentPath);
                                PathUtils.DeletVideoTempAllFile();
                            }
                        }
                        catch (Exception)
                        {


                        }

                    }


                }
                IsStartHotKey = false;

                // Checking the media library tab when it is already checked would change nothing,
                // so in that case the file list is reloaded directly.
                if (ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked != true)
                {
                    ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked = true;
                }
                else
                {
                    App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
                }
                // The first file in the filtered list gets the new-file prompt.
                if (App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles.Count > 0)
                {
                    App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles[0].NewFilePrompt();
                }
                // Teardown order: stop and unhook the timer before disposing it, detach the wave
                // handlers, dispose the recorder, then set it to null so the next start/stop
                // hotkey starts a session.
                OneSecondFireTimer.Stop();
                OneSecondFireTimer.Elapsed -= UpdateOneSecond;
                OneSecondFireTimer.Dispose();
                GetRecorder.AudioSoundWaveChanged -= GetRecorder_AudioSoundWaveChanged;
                GetRecorder.MicSoundWaveChanged -= GetRecorder_MicSoundWaveChanged;
                GetRecorder?.Dispose();
                GetRecorder = null;


            }
            catch (Exception)
            {
                // A failure after the dialogs above took the hotkeys must give them back.
                IsStartHotKey = false;
                try
                {
                    // Cleanup runs only if a timer exists. A null GetRecorder here throws into the
                    // inner catch, and the remaining cleanup steps are skipped.
                    if (OneSecondFireTimer != null)
                    {
                        OneSecondFireTimer.Stop();
                        OneSecondFireTimer.Elapsed -= UpdateOneSecond;
                        OneSecondFireTimer.Dispose();
                        GetRecorder.AudioSoundWaveChanged -= GetRecorder_AudioSoundWaveChanged;
                        GetRecorder.MicSoundWaveChanged -= GetRecorder_MicSoundWaveChanged;
                        GetRecorder?.Dispose();
                        GetRecorder = null;
                    }

                }
                catch (Exception)
                {



                }


            }
            finally
            {
                // Invoke runs the reset on the main window's thread and waits for it, so the idle
                // buttons and free-space text are current when the method ends.
                ViewSingletonProvider.GetInstance.Main.Dispatcher.Invoke((Action)(() =>
                {
                    InitRecordState();
                    InitFreeSpace();
                }));

            }
        }

        private void SendRecordOverTorlaVex(string source)
        {
            Task task = new Task(() =>
            {
                try
                {
                    List<KeyValuePair<string, object>> analysisIds = new List<KeyValuePair<string, object>>();
                    analysisIds.Add(new KeyValuePair<string, object>("stopRecording", requestId));
                    //2.0埋点
                    NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", analysisIds);

                    AnalysisServices.SendNewDataBuriedPoint("录屏-结束录制", ViewSingletonProvider.GetInstance.GroupName);
                    AnalysisServices.SendNewDataBuriedPoint($"录屏-{source}-结束录制", ViewSingletonProvider.GetInstance.GroupName);
                }
                catch (Exception)
                {

                }




            });
            task.Start();

        }

        /// <summary>
        /// Reports the duration bucket and the session's settings on a background task. For
        /// example, 150,000 ms is 2.5 minutes: it fails the 1- and 2-minute tests and lands in the
        /// 3-minute bucket. Settings are read from RecordingConfig and the saved settings when the
        /// task runs. Region versus full screen is judged only by whether a RegionPicker window is
        /// held.
        /// </summary>
        private void SendVedioInfoDataBuriedPoint()
        {
            // Taken now: the stop clears GetRecorder before the task may run.
            var recorder = GetRecorder;
            Task task = new Task(() =>
            {
                try
                {
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(recorder.RecordMillisencond);
                    if (timeSpan < TimeSpan.FromMinutes(1.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-1分钟内视频", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else if (timeSpan < TimeSpan.FromMinutes(2.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-2分钟内视频", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else if (timeSpan < TimeSpan.FromMinutes(3.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-3分钟内视频", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else if (timeSpan < TimeSpan.FromMinutes(5.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-5分钟内视频", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else if (timeSpan < TimeSpan.FromMinutes(10.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-10分钟内视频", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else if (timeSpan < TimeSpan.FromMinutes(60.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-1小时内视频", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else if (timeSpan > TimeSpan.FromMinutes(60.0))
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-1小时以上视频", ViewSingletonProvider.GetInstance.GroupName);
                    }

                    AnalysisServices.SendNewDataBuriedPoint("录屏-录制格式-" + RecordingConfig.RecordFormat, ViewSingletonProvider.GetInstance.GroupName);
                    AnalysisServices.SendNewDataBuriedPoint($"录屏-倒计时-{(SettingConfigSingletonProvider.GetInstance.RecordCountDown ? "开" : "关")}", ViewSingletonProvider.GetInstance.GroupName);
                    AnalysisServices.SendNewDataBuriedPoint($"录屏-帧率-{RecordingConfig.FPS}", ViewSingletonProvider.GetInstance.GroupName);
                    AnalysisServices.SendNewDataBuriedPoint($"录屏-鼠标-{(RecordingConfig.IsCapureMouse ? "开" : "关")}", ViewSingletonProvider.GetInstance.GroupName);
                    AnalysisServices.SendNewDataBuriedPoint($"录屏-时长-{(RecordingConfig.RecordMillisecondLimit != 0 ? "自定义" : "关")}", ViewSingletonProvider.GetInstance.GroupName);
                    AnalysisServices.SendNewDataBuriedPoint($"录屏-悬浮窗-{(SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow ? "开" : "关")}", ViewSingletonProvider.GetInstance.GroupName);
                    // AudioModel holds the audio Option, 0 to 3, that GetVideoPath copied in.
                    switch (RecordingConfig.AudioModel)
                    {
                        case 0:
                            AnalysisServices.SendNewDataBuriedPoint("录屏-音频-不录音频", ViewSingletonProvider.GetInstance.GroupName);
                            break;
                        case 1:
                            AnalysisServices.SendNewDataBuriedPoint("录屏-音频-仅电脑声音", ViewSingletonProvider.GetInstance.GroupName);
                            break;
                        case 2:
                            AnalysisServices.SendNewDataBuriedPoint("录屏-音频-仅麦克风声音", ViewSingletonProvider.GetInstance.GroupName);
                            break;
                        case 3:
                            AnalysisServices.SendNewDataBuriedPoint("录屏-音频-电脑和麦克风声音", ViewSingletonProvider.GetInstance.GroupName);
                            break;

                    }
                    // Quality is reported from the saved index "0" to "4"; any other value sends
                    // nothing.
                    switch (SettingConfigSingletonProvider.GetInstance.DefinitionIndex)
                    {
                        case "0":
                            AnalysisServices.SendNewDataBuriedPoint("录屏-画质-原画", ViewSingletonProvider.GetInstance.GroupName);

                            break;
                        case "1":
                            AnalysisServices.SendNewDataBuriedPoint("录屏-画质-超清", ViewSingletonProvider.GetInstance.GroupName);
                            break;
                        case "2":
                            AnalysisServices.SendNewDataBuriedPoint("录屏-画质-高清", ViewSingletonProvider.GetInstance.GroupName);

                            break;
                        case "3":
                            AnalysisServices.SendNewDataBuriedPoint("录屏-画质-标清", ViewSingletonProvider.GetInstance.GroupName);

                            break;
                        case "4":
                            AnalysisServices.SendNewDataBuriedPoint("录屏-画质-一般", ViewSingletonProvider.GetInstance.GroupName);

                            break;

                    }

                    if (ViewSingletonProvider.GetInstance.RegionPicker == null)
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-全屏录制", ViewSingletonProvider.GetInstance.GroupName);
                    }
                    else
                    {
                        AnalysisServices.SendNewDataBuriedPoint("录屏-区域录制", ViewSingletonProvider.GetInstance.GroupName);
                    }
                }
                catch (Exception)
                {



                }



            });
            task.Start();
        }

        /// <summary>
        /// Stops the recorder and closes the progress window by setting its DialogResult on that
        /// window's thread. The result is true when Stop succeeded and false when it threw.
        /// </summary>
        private void StopRecordingAndShowProgressWindow()
        {
            try
            {
                GetRecorder.Stop();
                ViewSingletonProvider.GetInstance.Progress.Dispatcher.Invoke(new Action(() =>
                {
                    ViewSingletonProvider.GetInstance.Progress.DialogResult = true;
                }));
            }
            catch (Exception)
            {
                ViewSingletonProvider.GetInstance.Progress.Dispatcher.Invoke(new Action(() =>
                {
                    ViewSingletonProvider.GetInstance.Progress.DialogResult = false;
                }));
            }
        }

        /// <summary>
        /// Saves the chosen format in lower case, for example "mp4", then closes the popup, saves
        /// the settings and broadcasts VideoFormatChangedEventClass. A null selection does nothing.
        /// InitRecordFormatList compares case-insensitively, so this value and the upper-case value
        /// saved by the list helpers both load back.
        /// </summary>
        private void DoRecordFormatSelectionChanged()
        {
            if (SelectedRecordFormat != null)
            {
                SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName.ToLower();
                ViewSingletonProvider.GetInstance.Main.popupRecordFormat.IsOpen = false;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new VideoFormatChangedEventClass());
            }

        }

        /// <summary>
        /// Each option sets which sources are on and their gains: 0 records neither (both gains 0),
        /// 1 computer only (audio 1, mic 0), 2 microphone only (audio 0, mic 1), and 3 both (both
        /// 1). Options 2 and 3 first check for a recording device. If there is none, a hint is
        /// shown and the selection moves to option 1; assigning the selection does not rerun this
        /// method. The popup is closed in every case.
        /// </summary>
        private void DoRecordAudioModeSelectionChanged()
        {
            if (SelectedRecordAudioMode == null)
            {
                return;
            }
            switch (SelectedRecordAudioMode.Option)
            {
                case 0:
                    IsAudioEnable = false;
                    IsMicEnable = false;
                    MicSettingValue = 0;
                    AudioSettingValue = 0;
                    break;
                case 1:
                    IsAudioEnable = true;
                    IsMicEnable = false;
                    MicSettingValue = 0;
                    AudioSettingValue = 1;
                    break;
                case 2:
                    if (!AudioHelper.HasAudioEquipment())
                    {
                        MesgBox.ShowDialog(LanguageHelper.GetValue("Hint6"), ViewSingletonProvider.GetInstance.Main);
                        SelectedRecordAudioMode = RecordAudioModeList[1];
                    }
                    else
                    {
                        IsAudioEnable = false;
                        IsMicEnable = true;
                        MicSettingValue = 1;
                        AudioSettingValue = 0;
                    }
                    break;
                case 3:
                    if (!AudioHelper.HasAudioEquipment())
                    {
                        MesgBox.ShowDialog(LanguageHelper.GetValue("Hint6"), ViewSingletonProvider.GetInstance.Main);
                        SelectedRecordAudioMode = RecordAudioModeList[1];
                    }
                    else
                    {
                        IsAudioEnable = true;
                        IsMicEnable = true;
                        MicSettingValue = 1;
                        AudioSettingValue = 1;
                    }
                    break;
            }
            ViewSingletonProvider.GetInstance.Main.popupRecordAudioMode.IsOpen = false;
        }

        /// <summary>
        /// Mode 0 closes any region picker and shows the video formats. Mode 1 opens a new region
        /// picker window. Mode 2 closes the picker, unchecks the camera option on the settings page
        /// and switches the format list to MP3 only. Option 3 does nothing. The popup's Visibility
        /// is set to Visible and then Hidden before IsOpen is set to false.
        /// </summary>
        private void DoRecordModeSelectionChanged()
        {
            if (SelectedRecordMode == null)
            {
                return;
            }
            switch (SelectedRecordMode.Option)
            {
                case 0:
                    ViewSingletonProvider.GetInstance.RegionPicker?.Close();
                    ViewSingletonProvider.GetInstance.RegionPicker = null;
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Visible;
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Hidden;
                    ShowRecordFormatListVideo();
                    break;
                case 1:
                    ViewSingletonProvider.GetInstance.RegionPicker = new RegionPickerWindow();
                    ViewSingletonProvider.GetInstance.RegionPicker.Show();
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Visible;
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Hidden;
                    ShowRecordFormatListVideo();
                    break;
                case 2:
                    ViewSingletonProvider.GetInstance.RegionPicker?.Close();
                    ViewSingletonProvider.GetInstance.RegionPicker = null;
                    ViewSingletonProvider.GetInstance.Main.popupRecordMode.Visibility = Visibility.Hidden;
                    ViewSingletonProvider.GetInstance.Main.settingPage.cbCamera.IsChecked = false;
                    ShowRecordFormatListAudio();
                    break;
                case 3:
                    break;

            }
            ViewSingletonProvider.GetInstance.Main.popupRecordMode.IsOpen = false;
        }

        /// <summary>
        /// Only options 0 to 2 are created. The selection follows the current format: MP3 selects
        /// audio only, and anything else selects full screen. This assignment does not run
        /// DoRecordModeSelectionChanged, so no region picker is opened.
        /// </summary>
        private void InitRecordModeList()
        {
            RecordModeList.Clear();
            RecordModeList.Add(new ItemViewModel()
            {
                Option = 0,
                DisplayName = LanguageHelper.GetValue("Full"),
                DisplayIconStr = "/Resources/Images/ic_full_screen.svg"
            });
            RecordModeList.Add(new ItemViewModel()
            {
                Option = 1,
                DisplayName = LanguageHelper.GetValue("Region"),
                DisplayIconStr = "/Resources/Images/ic_area.svg"
            });
            RecordModeList.Add(new ItemViewModel()
            {
                Option = 2,
                DisplayName = LanguageHelper.GetValue("OnlyAudio"),
                DisplayIconStr = "/Resources/Images/ic_recordAudio.svg"
            });
            if (SelectedRecordFormat.DisplayName == "MP3")
            {
                SelectedRecordMode = RecordModeList[2];
            }
            else
            {
                SelectedRecordMode = RecordModeList[0];
            }
        }

        /// <summary>
        /// Hides MP3 and shows the rest. If MP3 was selected, the selection moves to index 0 (MP4),
        /// which is saved and broadcast.
        /// </summary>
        private void ShowRecordFormatListVideo()
        {
            foreach (var item in RecordFormatList)
            {
                if (item.DisplayName == "MP3")
                {
                    item.Visible = false;
                    if (SelectedRecordFormat == item)
                    {
                        SelectedRecordFormat = RecordFormatList[0];
                        SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName;
                        SettingConfigSingletonProvider.GetInstance.SaveConfig();
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new VideoFormatChangedEventClass());
                    }
                }
                else
                {
                    item.Visible = true;
                }
            }
        }

        /// <summary>
        /// The reverse: only MP3 stays visible, and it becomes the selection, saved and broadcast,
        /// unless it already was.
        /// </summary>
        private void ShowRecordFormatListAudio()
        {
            foreach (var item in RecordFormatList)
            {
                if (item.DisplayName == "MP3")
                {
                    item.Visible = true;
                    if (SelectedRecordFormat != item)
                    {
                        SelectedRecordFormat = item;
                        SettingConfigSingletonProvider.GetInstance.VideoFormat = SelectedRecordFormat.DisplayName;
                        SettingConfigSingletonProvider.GetInstance.SaveConfig();
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new VideoFormatChangedEventClass());
                    }
                }
                else
                {
                    item.Visible = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the four audio choices and selects index 1 (computer sound only). The enable
        /// flags and gains are set here to match option 1, because assigning the selection does not
        /// run DoRecordAudioModeSelectionChanged.
        /// </summary>
        private void InitRecordAudioModeList()
        {
            RecordAudioModeList.Clear();
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 0,
                DisplayName = LanguageHelper.GetValue("NoAudio"),
                DisplayIconStr = "/Resources/Images/ic_mute.svg"
            });
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 1,
                DisplayName = LanguageHelper.GetValue("OnlySpeaker"),
                DisplayIconStr = "/Resources/Images/ic_computer.svg"
            });
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 2,
                DisplayName = LanguageHelper.GetValue("OnlyMicrophone"),
                DisplayIconStr = "/Resources/Images/ic_microphone.svg"
            });
            RecordAudioModeList.Add(new ItemViewModel()
            {
                Option = 3,
                DisplayName = LanguageHelper.GetValue("AllAudio"),
                DisplayIconStr = "/Resources/Images/ic_voice.svg"
            });
            SelectedRecordAudioMode = RecordAudioModeList[1];
            IsAudioEnable = true;
            IsMicEnable = false;
            MicSettingValue = 0;
            AudioSettingValue = 1;
        }

        /// <summary>
        /// Rebuilds the four formats with MP3 hidden, then selects the saved format by
        /// case-insensitive name. An empty setting keeps the current selection. A name with no
        /// match gives null, which is replaced by MP4 at index 0. A saved MP3 switches the list
        /// into the audio-only view.
        /// </summary>
        private void InitRecordFormatList()
        {
            RecordFormatList.Clear();
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "MP4"
            });
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "AVI"
            });
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "FLV"
            });
            RecordFormatList.Add(new ItemViewModel()
            {
                DisplayName = "MP3",
                Visible = false
            });
            if (!String.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.VideoFormat))
            {
                SelectedRecordFormat = RecordFormatList.FirstOrDefault(x => x.DisplayName.ToLower() == SettingConfigSingletonProvider.GetInstance.VideoFormat.ToLower());
            }
            if (SelectedRecordFormat == null)
            {
                SelectedRecordFormat = RecordFormatList[0];
            }
            if (SelectedRecordFormat.DisplayName == "MP3")
            {
                ShowRecordFormatListAudio();
            }

            // Listeners are told about the format every time the list is rebuilt, even when it did
            // not change.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new VideoFormatChangedEventClass());
        }

        /// <summary>
        /// Only the drive root matters: a DefaultPath of D:\Videos gives D:\, and that drive's free
        /// space and expected recording time are shown.
        /// </summary>
        public void InitFreeSpace()
        {
            SaveFolder = SettingConfigSingletonProvider.GetInstance.DefaultPath;
            FreeSpace = Utils.GetHardDiskSpace(Path.GetPathRoot(SaveFolder)) + "GB";
            ExpectedTime = Utils.GetExpectedTime(Path.GetPathRoot(SaveFolder)) + LanguageHelper.GetValue("Hour");
        }

        /// <summary>
        /// Floating must already exist; ShowFloat in Loaded creates it. The countdown window is
        /// modal, so when it is enabled this call returns only after it closes. IsStartHotKey is
        /// cleared either way.
        /// </summary>
        private void ShowCountdown()
        {
            ViewSingletonProvider.GetInstance.Floating.ShowControl();
            if (SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow)
            {
                ShowF();
            }
            if (SettingConfigSingletonProvider.GetInstance.RecordCountDown)
            {
                CountDownWindow countDown = new CountDownWindow();
                countDown.ShowDialog();
            }
            IsStartHotKey = false;
        }

        /// <summary>
        /// Creates the floating window at most once per ViewSingletonProvider instance; later calls
        /// return at once.
        /// </summary>
        private void ShowFloat()
        {
            if (ViewSingletonProvider.GetInstance.Floating != null)
            {
                return;
            }

            ViewSingletonProvider.GetInstance.Floating = new FloatingWindow();
            ViewSingletonProvider.GetInstance.Floating.ShowHomePage();
            ViewSingletonProvider.GetInstance.Floating.Show();
        }

        /// <summary>
        /// Shows the floating window only while a FloatingWindow is still among the application's
        /// windows. A hidden window is still listed and a closed one is not, so a closed window is
        /// never shown again.
        /// </summary>
        public void ShowF()
        {
            if (Application.Current.Windows.OfType<FloatingWindow>().Count() == 0)
            {
                return;
            }


            ViewSingletonProvider.GetInstance.Floating.Show();
        }

        /// <summary>
        /// Hides rather than closes, so ShowF can show it again later.
        /// </summary>
        public void CloseF()
        {
            if (Application.Current.Windows.OfType<FloatingWindow>().Count() == 0)
            {
                return;
            }
            ViewSingletonProvider.GetInstance.Floating.Hide();
        }

        /// <summary>
        /// Copies every temp recording into today's folder under DefaultPath. A file that already
        /// exists there is skipped, not overwritten. A failure can leave a partial copy set, and
        /// gives false so the caller keeps the temp files.
        /// </summary>
        public bool SaveTempFileToMedia()
        {
            try
            {
                List<FileInfo> files = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                if (files.Count() > 0)
                {

                    foreach (var item in files)
                    {
                        // The dated folder is recomputed for each file from the current clock, so
                        // a copy that runs past midnight lands in the next day's folder.
                        string videoDateDirSavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));

                        if (!Directory.Exists(videoDateDirSavePath))
                        {
                            Directory.CreateDirectory(videoDateDirSavePath);
                        }
                        string path = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"), item.Name);


                        if (!File.Exists(path))
                        {
                            File.Copy(item.FullName, path);

                        }

                    }

                    // The library is reloaded once after the copies. An empty temp list returns
                    // true without reloading.
                    App.Locator.MediaLibraryPageViewModel.ReloadUI();



                }


            }
            catch (Exception)
            {

                return false;
            }
            return true;

        }

        /// <summary>
        /// Brings the media library forward and refreshes it the same way DoStopRecord does, adds a
        /// ReloadUI call, and swallows any error.
        /// </summary>
        public void ShowWindowBottom()
        {
            try
            {
                if (ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked != true)
                {
                    ViewSingletonProvider.GetInstance.Main.tbtnMediaLib.IsChecked = true;
                }
                else
                {
                    App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
                }
                if (App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles.Count > 0)
                {
                    App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles[0].NewFilePrompt();
                }
                App.Locator.MediaLibraryPageViewModel.ReloadUI();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// For a non-VIP user who has not yet seen it, shows the promotion only while the new
        /// config file is under a day old, using the same one-day arithmetic as ShowActiveUI. The
        /// call hops through Task.Run back onto the UI thread. The window is modal and owned by the
        /// window passed in, and IsFirstEnterVIP is set only after it closes.
        /// </summary>
        public void ListentFirstEnterVIP(Window superWindow)
        {
            if (!EasyPayHelper.IsVip)
            {
                if (!EasyPayHelper.IsFirstEnterVIP)
                {
                    if (File.Exists(PaymentConfig.newConfigPath))
                    {
                        PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));
                        if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                        {
                            _ = Task.Run(delegate
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    PromotionOfPopups promotion = new PromotionOfPopups();
                                    promotion.Owner = superWindow;
                                    promotion.ShowDialog();
                                    EasyPayHelper.IsFirstEnterVIP = true;
                                });
                            });
                        }
                       
                    }
                }

            }
        }



        public void ShowMainWindowUp()
        {
            Win32Helper.SetWindowUp(Application.Current.MainWindow);
        }

        public void ChangeChanneToStop()
        {
            int count = GetRecorder.ChangeVoiceList.Count();
        }

        /// <summary>
        /// 配置保存文件参数
        /// </summary>
        public string ConfigRecordFilePath(bool onlyGet, bool isRemove)
        {
            // A pass-through to GetVideoPath. Callers starting a session ignore the returned
            // string, which is empty in that case.
            return GetVideoPath(onlyGet, isRemove);


        }

        /// <summary>
        /// 获取视频路径
        /// </summary>
        /// <param name="onlyGet"></param>
        /// <returns></returns>
        public string GetVideoPath(bool onlyGet, bool isRemove)
        {

            // Today's folder, DefaultPath\ScreenRecorderLeClient\ScreenRecorderFiles\yyyyMMdd, is
            // created on every call in both modes.
            string videoDateDirSavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));

            if (!Directory.Exists(videoDateDirSavePath))
            {
                Directory.CreateDirectory(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd")));
            }

            // onlyGet returns a file path built from the current SavePath, the time and the
            // format, and changes nothing else. DoStopRecord uses it for the merged file.
            if (onlyGet)
            {
                return Path.Combine(RecordingConfig.SavePath, DateTime.Now.ToString("HH-mm-ss") + "." + RecordingConfig.RecordFormat);
            }

            // The rest copies the session settings into RecordingConfig: the gains, the audio
            // Option, the lower-case format, a time-based file name and the dated folder as
            // SavePath.
            RecordingConfig.AudioAmptifyRate = AudioSettingValue;
            RecordingConfig.MicAmptifyRate = MicSettingValue;
            RecordingConfig.AudioModel = SelectedRecordAudioMode.Option;

            RecordingConfig.RecordFormat = SelectedRecordFormat.DisplayName.ToLower();
            // The file name is the start time, for example 09-30-05, so two starts in the same
            // second get the same name.
            RecordingConfig.SaveFileName = DateTime.Now.ToString("HH-mm-ss");
            RecordingConfig.SavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));


            //是否是VIP设置存储文件路径
            if (!EasyPayHelper.IsVip)
            {
                //备份存储文件夹
                string VideoTempPathDir = Path.Combine(PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp"), DateTime.Now.ToString("yyyyMMdd"));
                if (!Directory.Exists(VideoTempPathDir))
                {
                    Directory.CreateDirectory(VideoTempPathDir);
                }



                //录屏结束后，备份文件转存指定文件夹
                RecordingConfig.tempSavePath = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));

                // Non-VIP recordings go into the dated temp folder. tempSavePath keeps the library
                // folder that DoStopRecord copies the last temp file into.
                RecordingConfig.SavePath = VideoTempPathDir;

                // A fresh start with isRemove true empties the temp folder, which also deletes any
                // leftovers the start-up check did not save.
                if (isRemove)
                {
                    //录制新开始清除旧的数据
                    PathUtils.DeletVideoTempAllFile();
                }
            }


            // The non-onlyGet path returns an empty string; its results are carried in
            // RecordingConfig instead.
            return "";
        }

    }
}
