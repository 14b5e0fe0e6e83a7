/*
 * Backs a settings page that shows the stored recording settings in its controls and writes each
 * user change straight back into the shared setting config, saving it after every change and
 * sending an analytics event for most of them. Loading fills the controls first and attaches the
 * change handlers last; a language change re-runs the load with no sender and then asks the main
 * window view model to reload the page. Three hot-key boxes share one capture pattern: partial
 * combinations only show a placeholder, a full one changes the Hotkey object and stores it as
 * JSON, Escape restores the current text, and each clear icon unregisters its hotkey. A camera
 * check box opens and tracks a camera window, and the time limit box turns minutes into a
 * millisecond limit, capped by group for users who are not VIP.
 */
using GoogleAnalysis.Shared;
using Newtonsoft.Json;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.Views.Tools;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.EasyPay;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Key = System.Windows.Input.Key;

namespace ScreenRecorderLeClient.Views
{
    public partial class SettingPage : UserControl
    {
        /// <summary>
        /// The open camera window, or null when none is open; the camera check box handlers and the
        /// window's Closed handler keep the two in step.
        /// </summary>
        public Camera.CameraWindow cameraWindow;

        public SettingPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Copies every stored setting into its control, falls back to defaults where nothing is
        /// stored, writes the chosen values back and saves, so the config holds explicit values
        /// after the first load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxLanguage.ItemsSource = LanguageService.Instance.LanguageList;
            // Matches by substring, so a stored Language of zh would select the first entry whose
            // RegionCode contains zh, such as zh-CN.
            var selectedLanguage = LanguageService.Instance.LanguageList.FirstOrDefault(l => l.RegionCode.Contains(LanguageService.Instance.Language));
            // No match falls back to the en entry; the cast on the next uses of SelectedItem needs
            // one of the two lookups to find an entry.
            if (selectedLanguage == null)
                selectedLanguage = LanguageService.Instance.LanguageList.FirstOrDefault(v => v.RegionCode == "en");

            comboBoxLanguage.SelectedItem = selectedLanguage;
            // An empty stored index selects item 2; a stored value must be numeric text, as
            // Convert.ToInt32 parses it.
            comboBoxDefinition.SelectedIndex = String.IsNullOrEmpty(SettingConfigSingletonProvider.GetInstance.DefinitionIndex) ? 2 : Convert.ToInt32(SettingConfigSingletonProvider.GetInstance.DefinitionIndex);
            // Writing the index back stores the default of 2 when nothing was stored, so the save
            // below persists it.
            SettingConfigSingletonProvider.GetInstance.DefinitionIndex = comboBoxDefinition.SelectedIndex.ToString();
            comboBoxFPS.SelectedIndex = string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.FPSIndex) ? 2 : Convert.ToInt32(SettingConfigSingletonProvider.GetInstance.FPSIndex);
            SettingConfigSingletonProvider.GetInstance.FPSIndex = comboBoxFPS.SelectedIndex.ToString();
            // The language is read back from the combo box, so a fallback to en becomes the stored
            // language as well.
            LanguageService.Instance.Language = (comboBoxLanguage.SelectedItem as LanguageModel).RegionCode;
            SettingConfigSingletonProvider.GetInstance.Language = LanguageService.Instance.Language;
            tbFolder.Text = SettingConfigSingletonProvider.GetInstance.DefaultPath;

            tbStartStopHotKey.Text = SettingConfigSingletonProvider.GetInstance.StartStopHotKey.ToString();
            tbPauseContinueHotKey.Text = SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.ToString();
            tbScreenshotHotKey.Text = SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.ToString();
            cbCountDown.IsChecked = SettingConfigSingletonProvider.GetInstance.RecordCountDown;
            cbFloatingWindow.IsChecked = SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow;
            cbCursorClickAndScroll.IsChecked = SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll;
            cbCursor.IsChecked = SettingConfigSingletonProvider.GetInstance.RecordCursor;
            cbCompatible.IsChecked = SettingConfigSingletonProvider.GetInstance.IsCompatibleMode;
            // The clear icon shows only while the box holds a real hotkey, judged by comparing
            // with the localized None text that the clear icons also write.
            imgClose.Visibility = tbStartStopHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
            imgClose1.Visibility = tbPauseContinueHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
            imgClose2.Visibility = tbScreenshotHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            // Handlers are attached only after the stored values are shown. Setting SelectedIndex
            // or IsChecked above would otherwise fire them and send analytics and saves for values
            // the user never changed.
            // The language change re-runs this without a sender; attaching again would double every
            // handler, the language one included, at each change.
            if (sender == null) return;
            comboBoxFPS.SelectionChanged += comboBoxFPS_SelectionChanged;
            comboBoxDefinition.SelectionChanged += comboBoxDefinition_SelectionChanged;
            comboBoxLanguage.SelectionChanged += comboBoxLanguage_SelectionChanged;
            cbCountDown.Checked += cbCountDown_Checked;
            cbCountDown.Unchecked += cbCountDown_Unchecked;
            cbFloatingWindow.Checked += cbFloatingWindow_Checked;
            cbFloatingWindow.Unchecked += cbFloatingWindow_Unchecked;
            cbCursorClickAndScroll.Checked += cbCursorClickAndScroll_Checked;
            cbCursorClickAndScroll.Unchecked += cbCursorClickAndScroll_Unchecked;
            cbCursor.Checked += cbCursor_Checked;
            cbCursor.Unchecked += cbCursor_Unchecked;
            cbCompatible.Checked += CbCompatible_Checked;
            cbCompatible.Unchecked += CbCompatible_Unchecked;
        }

        /// <summary>
        /// Leaving compatible mode needs DXGI support; without it the box is re-checked, which
        /// raises Checked, so CbCompatible_Checked sends its event again and saves IsCompatibleMode
        /// as true.
        /// </summary>
        private void CbCompatible_Unchecked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-兼容模式", ViewSingletonProvider.GetInstance.GroupName);
            if(!DxgiHelper.IsSupportDxgi())
            {
                MesgBox.ShowDialog(LanguageHelper.GetValue("NotSupportDxgi"), ViewSingletonProvider.GetInstance.Main);
                cbCompatible.IsChecked = true;
                return;
            }
            SettingConfigSingletonProvider.GetInstance.IsCompatibleMode = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void CbCompatible_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-兼容模式", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.IsCompatibleMode = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// The index is stored as text, the form UserControl_Loaded parses back with
        /// Convert.ToInt32.
        /// </summary>
        private void comboBoxDefinition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择画质", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.DefinitionIndex = comboBoxDefinition.SelectedIndex.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void comboBoxFPS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择帧率", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.FPSIndex = comboBoxFPS.SelectedIndex.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCountDown_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-倒计时设置", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.RecordCountDown = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Only the checked side sends an analytics event; the unchecked side just stores and
        /// saves, as do the other unchecked handlers below.
        /// </summary>
        private void cbCountDown_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.RecordCountDown = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbFloatingWindow_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-悬浮球设置", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow = true;
            // The floating window is shown before the save, and the unchecked handler closes it
            // the same way.
            App.Locator.MainWindowViewModel.ShowF();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbFloatingWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.ShowFloatingWindow = false;
            App.Locator.MainWindowViewModel.CloseF();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Opens the camera window only when a device is found; otherwise the box is reset after
        /// the message.
        /// </summary>
        private void cbCamera_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择摄像头", ViewSingletonProvider.GetInstance.GroupName);
            if (!CameraHelper.CheckCameraDevice())
            {
                MesgBox.ShowDialog("未检测到摄像头设备", ViewSingletonProvider.GetInstance.Main);
                // Unchecking here raises cbCamera_Unchecked, which finds no window and does
                // nothing.
                cbCamera.IsChecked = false;
                return;
            }

            CameraHelper.ShowCamera();
            // Kept so unchecking closes it; closing it by hand unchecks the box.
            cameraWindow = new Camera.CameraWindow();
            // The field is cleared before CameaClose, so the Unchecked event it raises does not
            // call Close on the window that is already closing.
            cameraWindow.Closed += (s, a) => { cameraWindow = null; CameaClose(); };
            cameraWindow.Show();

        }

        /// <summary>
        /// Unchecks the camera box; this raises Unchecked only if the box was checked.
        /// </summary>
        public void CameaClose()
        {
            cbCamera.IsChecked = false;
        }

        /// <summary>
        /// Closing the window raises its Closed handler, which nulls the field and unchecks the box
        /// again; the box is already unchecked, so no second event follows.
        /// </summary>
        private void cbCamera_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cameraWindow != null)
            {
                cameraWindow.Close();
                cameraWindow = null;
            }
        }

        private void cbCursor_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择鼠标", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.RecordCursor = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursor_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.RecordCursor = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursorClickAndScroll_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择鼠标", ViewSingletonProvider.GetInstance.GroupName);
            SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void cbCursorClickAndScroll_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingConfigSingletonProvider.GetInstance.RecordCursorClickAndScroll = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Stores the new language, then redisplays the page's values through the load path and has
        /// the main window rebuild its page.
        /// </summary>
        private void comboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LanguageService.Instance.Language = (comboBoxLanguage.SelectedItem as LanguageModel).RegionCode;
            SettingConfigSingletonProvider.GetInstance.Language = LanguageService.Instance.Language;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            // With a null sender the load skips attaching handlers, which are already attached;
            // values equal to the current ones raise no change events.
            UserControl_Loaded(null, null);
            App.Locator.MainWindowViewModel.ReloadPage();
        }

        /// <summary>
        /// Only the text is restored; the hotkey object and its registration stay as they were.
        /// </summary>
        private void CancelEditing(TextBox textBox, Hotkey hotkey)
        {
            textBox.Text = hotkey.ToString();
        }

        /// <summary>
        /// Accepts a key press as a complete hotkey: for Ctrl held and then S, the first event
        /// (LeftCtrl) fails and the second (S with Control) passes; any press with the Windows key
        /// held fails.
        /// </summary>
        private bool IsValid(KeyEventArgs E)
        {
            return E.Key != Key.None &&
                   !E.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Windows) &&
                   //ctrl、shift、alt、win+... 四个命令键单独都不生效
                   E.Key != Key.LeftCtrl && E.Key != Key.RightCtrl &&
                   E.Key != Key.LeftAlt && E.Key != Key.RightAlt &&
                   E.Key != Key.LeftShift && E.Key != Key.RightShift;
        }

        /// <summary>
        /// Converts the WPF key to its virtual-key code, which the Windows Forms Keys values use,
        /// and forwards it to the overload below.
        /// </summary>
        private void HotkeyEdited(Hotkey hotkey, TextBox textBox, Key newKey, Modifiers newModifiers)
        {
            HotkeyEdited(hotkey, textBox, (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(newKey), newModifiers);
        }

        private void HotkeyEdited(Hotkey hotkey, TextBox textBox, System.Windows.Forms.Keys newKey, Modifiers newModifiers)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-快捷键设置", ViewSingletonProvider.GetInstance.GroupName);
            hotkey.Change(newKey, newModifiers);
            // Picks the JSON field by the text box name; any box other than the start/stop and
            // pause/resume ones stores into the screenshots field.
            if (textBox.Name == nameof(tbStartStopHotKey))
                SettingConfigSingletonProvider.GetInstance.HotKeyJson = JsonConvert.SerializeObject(new HotkeyModel(hotkey.Key, hotkey.Modifiers, true));
            else if (textBox.Name == nameof(tbPauseContinueHotKey))
                SettingConfigSingletonProvider.GetInstance.HotkeyJsonPauseResume = JsonConvert.SerializeObject(new HotkeyModel(hotkey.Key, hotkey.Modifiers, true));
            else
                SettingConfigSingletonProvider.GetInstance.HotkeyJsonScreenshots = JsonConvert.SerializeObject(new HotkeyModel(hotkey.Key, hotkey.Modifiers, true));
            // The box shows the hotkey after Change, so it reflects the key and modifiers the
            // Hotkey object now holds.
            textBox.Text = hotkey.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Captures a new start/stop hotkey from key presses in its box; every press is marked
        /// handled.
        /// </summary>
        private void StartStopHotKeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeat while a key is held is ignored, so holding a combination does not change
            // and save the hotkey again and again.
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Escape:
                    CancelEditing(tbStartStopHotKey, SettingConfigSingletonProvider.GetInstance.StartStopHotKey);
                    break;
                // While Alt is held (and for F10), WPF reports Key.System and puts the real key in
                // SystemKey. Alt alone only shows a placeholder. Any other key is saved with the
                // modifiers actually held.
                case Key.System:   //alt组合系统键（alt—tab切屏没有捕捉到）......
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                    {
                        tbStartStopHotKey.Text = "Alt + ...";
                    }
                    else
                    {
                        HotkeyEdited(SettingConfigSingletonProvider.GetInstance.StartStopHotKey, tbStartStopHotKey, e.SystemKey, e.KeyboardDevice.Modifiers);
                    }
                    break;
                default:
                    if (IsValid(e))
                        HotkeyEdited(SettingConfigSingletonProvider.GetInstance.StartStopHotKey, tbStartStopHotKey, e.Key, e.KeyboardDevice.Modifiers);
                    else
                    {
                        // Builds a placeholder from the held modifiers in the fixed order Ctrl,
                        // Alt, Shift: Ctrl and Shift held shows Ctrl + Shift + ..., whichever was
                        // pressed first.
                        ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                        tbStartStopHotKey.Text = "";
                        if (modifiers.HasFlag(ModifierKeys.Control))
                            tbStartStopHotKey.Text += "Ctrl + ";
                        if (modifiers.HasFlag(ModifierKeys.Alt))
                            tbStartStopHotKey.Text += "Alt + ";
                        if (modifiers.HasFlag(ModifierKeys.Shift))
                            tbStartStopHotKey.Text += "Shift + ";
                        tbStartStopHotKey.Text += "...";
                    }
                    break;
            }
            // After Escape on a cleared hotkey the text returns to the hotkey's own text, and the
            // icon follows whatever the box now shows.
            imgClose.Visibility = tbStartStopHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Clears the start/stop hotkey: the box shows None, the hotkey is unregistered and its
        /// stored JSON is emptied.
        /// </summary>
        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbStartStopHotKey.Text = LanguageHelper.GetValue("None");
            imgClose.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.StartStopHotKey.Unregister();
            // An empty string is what marks this hotkey as unset in the saved config.
            SettingConfigSingletonProvider.GetInstance.HotKeyJson = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Same capture steps as StartStopHotKeyDown, applied to the pause/resume hotkey, its box
        /// and imgClose1.
        /// </summary>
        private void PauseContinueHotKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Escape:
                    CancelEditing(tbPauseContinueHotKey, SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey);
                    break;
                case Key.System:
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                    {
                        tbPauseContinueHotKey.Text = "Alt + ...";
                    }
                    else
                    {
                        HotkeyEdited(SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey, tbPauseContinueHotKey, e.SystemKey, e.KeyboardDevice.Modifiers);
                    }
                    break;
                default:
                    if (IsValid(e))
                        HotkeyEdited(SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey, tbPauseContinueHotKey, e.Key, e.KeyboardDevice.Modifiers);
                    else
                    {
                        ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                        tbPauseContinueHotKey.Text = "";
                        if (modifiers.HasFlag(ModifierKeys.Control))
                            tbPauseContinueHotKey.Text += "Ctrl + ";
                        if (modifiers.HasFlag(ModifierKeys.Alt))
                            tbPauseContinueHotKey.Text += "Alt + ";
                        if (modifiers.HasFlag(ModifierKeys.Shift))
                            tbPauseContinueHotKey.Text += "Shift + ";
                        tbPauseContinueHotKey.Text += "...";
                    }
                    break;
            }
            imgClose1.Visibility = tbPauseContinueHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Same clearing steps as imgClose_MouseLeftButtonDown, for the pause/resume hotkey and its
        /// JSON field.
        /// </summary>
        private void imgClose1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbPauseContinueHotKey.Text = LanguageHelper.GetValue("None");
            imgClose1.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.PauseResumeHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotkeyJsonPauseResume = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Same capture steps as StartStopHotKeyDown, applied to the screenshots hotkey, its box
        /// and imgClose2.
        /// </summary>
        private void ScreenshotHotKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Escape:
                    CancelEditing(tbScreenshotHotKey, SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey);
                    break;
                case Key.System:
                    if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                    {
                        tbScreenshotHotKey.Text = "Alt + ...";
                    }
                    else
                    {
                        HotkeyEdited(SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey, tbScreenshotHotKey, e.SystemKey, e.KeyboardDevice.Modifiers);
                    }
                    break;
                default:
                    if (IsValid(e))
                        HotkeyEdited(SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey, tbScreenshotHotKey, e.Key, e.KeyboardDevice.Modifiers);
                    else
                    {
                        ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
                        tbScreenshotHotKey.Text = "";
                        if (modifiers.HasFlag(ModifierKeys.Control))
                            tbScreenshotHotKey.Text += "Ctrl + ";
                        if (modifiers.HasFlag(ModifierKeys.Alt))
                            tbScreenshotHotKey.Text += "Alt + ";
                        if (modifiers.HasFlag(ModifierKeys.Shift))
                            tbScreenshotHotKey.Text += "Shift + ";
                        tbScreenshotHotKey.Text += "...";
                    }
                    break;
            }
            imgClose2.Visibility = tbScreenshotHotKey.Text == LanguageHelper.GetValue("None") ? Visibility.Collapsed : Visibility.Visible;

        }

        /// <summary>
        /// Same clearing steps as imgClose_MouseLeftButtonDown, for the screenshots hotkey and its
        /// JSON field.
        /// </summary>
        private void imgClose2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tbScreenshotHotKey.Text = LanguageHelper.GetValue("None");
            imgClose2.Visibility = Visibility.Collapsed;
            SettingConfigSingletonProvider.GetInstance.ScreenshotsHotKey.Unregister();
            SettingConfigSingletonProvider.GetInstance.HotkeyJsonScreenshots = "";
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// Lets the user pick the recording folder, stores it, saves and then refreshes the free
        /// space shown by the main window view model.
        /// </summary>
        private void ChangeFolder(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择存储位置", ViewSingletonProvider.GetInstance.GroupName);
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog result is not read; cancelling a new dialog leaves SelectedPath empty,
            // which the next check catches.
            folderDialog.ShowDialog();
            if (string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                return;
            tbFolder.Text = folderDialog.SelectedPath;
            SettingConfigSingletonProvider.GetInstance.DefaultPath = tbFolder.Text;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            App.Locator.MainWindowViewModel.InitFreeSpace();
        }

        /// <summary>
        /// Setting the text to 0 raises tbTimeLimit_TextChanged, which already sets the limit to 0;
        /// the assignment after it repeats that value.
        /// </summary>
        private void cbTimeLimit_Unchecked(object sender, RoutedEventArgs e) 
        {
            tbTimeLimit.Text = "0";
            RecordingConfig.RecordMillisecondLimit = 0;
        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit, so typing only adds digits to the box.
        /// </summary>
        private void tbTimeLimit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        /// <summary>
        /// Turns the minutes typed in the box into a millisecond recording limit, sending an
        /// analytics event on every text change.
        /// </summary>
        private void tbTimeLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面-选择时长", ViewSingletonProvider.GetInstance.GroupName);
            int canNotVip;
            // The cap in minutes for users who are not VIP depends on the group: 5 for b or an
            // empty name, 2 for a, 0 for any other.
            switch (ViewSingletonProvider.GetInstance.GroupName)
            {
                case "b":
                case "":
                    canNotVip = 5;
                    break;
                case "a":
                    canNotVip = 2;
                    break;
                default:
                    canNotVip = 0;
                    break;
            }

            int minutes;
            // Over the cap, the text is reset to the cap, which raises this handler again: with
            // group a, typing 10 becomes 2, and both the nested and the outer run set 120000 ms.
            if (!string.IsNullOrWhiteSpace(tbTimeLimit.Text) && int.TryParse(tbTimeLimit.Text, out minutes) && minutes > canNotVip && !EasyPayHelper.IsVip)
                tbTimeLimit.Text = canNotVip.ToString();

            // Empty text, or a number beyond the int range in minutes or in milliseconds, makes
            // Convert.ToInt32 or the checked product throw. The field and the limit then both
            // reset to 0.
            try
            {
                // The product overflows above 35791 minutes: 35791 * 60000 = 2147460000 fits in an
                // int, while 35792 gives 2147520000 and throws.
                RecordingConfig.RecordMillisecondLimit = checked(Convert.ToInt32(tbTimeLimit.Text) * 60 * 1000);
            }
            catch (Exception)
            {
                // Resetting the text raises this handler again; 0 parses and the limit is stored
                // as 0.
                tbTimeLimit.Text = "0";
                RecordingConfig.RecordMillisecondLimit = 0;
            }
        }
    }
}
