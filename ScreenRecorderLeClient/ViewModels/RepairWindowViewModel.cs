/*
 * Lets the user pick an intact recording as a reference and runs untrunc.exe with it and a broken
 * file to rebuild the broken one. The constructor builds the list of usable recordings, and
 * choosing one enables RepairCommand. RepairVedio passes the selection and
 * FileItemViewModel.RepairVideoPath to RunRepairProgram. That method blocks until the tool exits,
 * then looks for its output file and either selects it in Explorer or shows a failure message.
 * DialogResult is set to true at the end whatever the outcome.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderLeClient.FFMPEG;
using ScreenRecorderLeClient.ViewModels.MediaLibrary;
using ScreenRecorderLeClient.Views.Tools;
using ScreenRecorderPlus.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace ScreenRecorderLeClient.ViewModels
{
    public class RepairWindowViewModel : ViewModelBase
    {
        private List<FileItemViewModel> validVideoItems;
        public List<FileItemViewModel> ValidVideoItems
        {
            get
            {
                return validVideoItems;
            }
            set
            {
                validVideoItems = value;
                RaisePropertyChanged(() => ValidVideoItems);
            }
        }

        private bool? dialogResult;

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        private FileItemViewModel selectedVedio;
        public FileItemViewModel SelectedVedio
        {
            get
            {
                return selectedVedio;
            }
            set
            {
                selectedVedio = value;
                RaisePropertyChanged(() => SelectedVedio);
                // CanExecute reads SelectedVedio, so the command must be re-queried on every
                // selection change, or the repair button keeps its old enabled state.
                RepairCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand RepairCommand { get; set; }

        public RepairWindowViewModel()
        {
            // An item with a file name but no display name has not been loaded yet. Load runs
            // first so that IsBroken holds a real value before the filter reads it.
            ValidVideoItems = App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles.ToList().Where(v => {
                if (!string.IsNullOrEmpty(v.ThisFile.Name) && string.IsNullOrEmpty(v.DisplayName))
                {
                    v.Load();
                }
                return !v.IsBroken; }).ToList();
            // RepairVedio checks for null again, because Execute can be called without consulting
            // CanExecute.
            this.RepairCommand = new RelayCommand(RepairVedio, () => SelectedVedio != null);
        }

        public void RepairVedio() {
            if (SelectedVedio != null)
            {
                // Only the reference comes from the selection. The broken file's path comes from
                // the static FileItemViewModel.RepairVideoPath.
                string validVedio = SelectedVedio.ThisFile.FullName;
                RunRepairProgram(FileItemViewModel.RepairVideoPath, validVedio);
            }
        }
        private void RunRepairProgram(string brokenVedio, string validVedio)
        {
            var info = new ProcessStartInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG", "untrunc.exe"));
            info.UseShellExecute = false;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            info.Verb = "runas";
            info.RedirectStandardOutput = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardError = true;
            Process processer = new Process();
            processer.ErrorDataReceived += new DataReceivedEventHandler(FormatInfo);
            processer.OutputDataReceived += new DataReceivedEventHandler(FormatInfo);
            // The reference goes first and the broken file second. Each path is quoted so that
            // paths with spaces stay one argument.
            info.Arguments = $"\"{validVedio}\" \"{brokenVedio}\" ";
            processer.StartInfo = info;
            processer.Start();
            // Both outputs are read asynchronously and echoed by FormatInfo, so a full pipe never
            // holds the tool up. WaitForExit then blocks the caller until the tool ends.
            processer.BeginErrorReadLine();
            processer.BeginOutputReadLine();
            processer.WaitForExit();
            processer.Close();
            processer.Dispose();

            FileInfo brokenFile = new FileInfo(brokenVedio);
            // The search includes subfolders and takes the first match. For example, a broken
            // clip.mp4 matches any file whose path contains "clip.mp4" and whose name ends in
            // "fixed" before an extension.
            FileInfo fixedFile = brokenFile.Directory.EnumerateFiles("*fixed.*", SearchOption.AllDirectories).ToList().FirstOrDefault(v =>
            {
                return v.FullName.Contains(brokenFile.Name);
            });
            if (fixedFile != null)
            {
                // The /select switch opens the folder with the repaired file highlighted.
                Process.Start("Explorer.exe", $" /select, \"{fixedFile.FullName}\"");
            }
            else
            {
                MesgBox.ShowDialog(LanguageHelper.GetValue("RepairFail"), Application.Current.MainWindow);
            }
            DialogResult = true;
        }

        private void FormatInfo(object sender, DataReceivedEventArgs e)
        {
            // Called on a background thread for each output line. Data is null once a stream ends,
            // which prints an empty line.
            Console.WriteLine(e.Data);
        }
    }
}
