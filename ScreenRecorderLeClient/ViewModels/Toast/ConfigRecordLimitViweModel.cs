/*
 * Backs a two-button dialog that reports the user's choice through IDialogResultable: OpenCommand
 * closes with Result true, and IknowCommand closes with Result false.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using ScreenRecorderLeClient.Core;
using System;
using System.Windows;

namespace ScreenRecorderLeClient.ViewModels.Toast
{
    public class ConfigRecordLimitViweModel : ViewModelBase, IDialogResultable<bool>
    {
        public bool Result { get; set; }
        /// <summary>
        /// Set by the dialog host; both actions set Result first so the host reads the final value,
        /// then call this without a null check.
        /// </summary>
        public Action CloseAction { get; set; }

        public RelayCommand OpenCommand { get; set; }
        public RelayCommand IknowCommand { get; set; }

        public ConfigRecordLimitViweModel()
        {
            OpenCommand = new RelayCommand(OpenVipAction);
            IknowCommand = new RelayCommand(InkonwAction);
        }

        public void OpenVipAction()
        {
            Result = true;
            CloseAction();
        }

        public void InkonwAction()
        {
            Result = false;
            CloseAction();
        }

    }
}
