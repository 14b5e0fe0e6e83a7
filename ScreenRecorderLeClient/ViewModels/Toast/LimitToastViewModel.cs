/*
 * Drives a yes/no dialog shown around recording limits. The public LimitType field picks one of
 * three cases: login before recording, a leftover unsaved recording, or the VIP-only save limit.
 * ChanageLimitToastStyle fills the title, detail and button texts for that case and sends an
 * analytics event. OpenCommand and IknowCommand decide Result for the case, sometimes after
 * opening login or VIP windows, and then call CloseAction. A string message with the token
 * "CloseSaveVideoLimit" can also close the dialog from outside. In the VIP-limit case the left
 * button takes two clicks, tracked by IsClickSave.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderLeClient.Classes.NetPowHelp;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Windows;


namespace ScreenRecorderLeClient.ViewModels.Toast
{
    public class LimitToastViewModel : ViewModelBase, HandyControl.Tools.Extension.IDialogResultable<bool>
    {
        /// <summary>
        /// This is a public field, not a property, so setting it raises no notification and does
        /// not refresh the texts; ChanageLimitToastStyle has to be called again after it changes.
        /// </summary>
        public LimitToastType LimitType;
        private string title;
        private string leftBtnStr;
        private string rightBtnStr;
        private string detailText;

        private bool isClickSave;

        /// <summary>
        /// The dialog host reads this as the outcome through IDialogResultable&lt;bool&gt;; every
        /// path that calls CloseAction sets it first.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Every closing path calls this without a null check, so it must be assigned before any
        /// command runs or any close message arrives.
        /// </summary>
        public Action CloseAction { get; set; }
        public RelayCommand OpenCommand { get; set; }
        public RelayCommand IknowCommand { get; set; }

        public RelayCommand ItemLoaded { get; private set; }
        public string Title
        {
            get => title; set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public string LeftBtnStr { get => leftBtnStr; set { leftBtnStr = value; RaisePropertyChanged(() => LeftBtnStr); } }
        public string RightBtnStr { get => rightBtnStr; set { rightBtnStr = value; RaisePropertyChanged(() => RightBtnStr); } }
        public string DetailText { get => detailText; set { detailText = value; RaisePropertyChanged(() => DetailText); } }

        /// <summary>
        /// Unlike the other properties this raises no change notification; it only records whether
        /// the VIP-limit dialog is already showing its confirmation texts.
        /// </summary>
        public bool IsClickSave { get => isClickSave; set => isClickSave = value; }

        public LimitToastViewModel()
        {
            OpenCommand = new RelayCommand(OpenVipAction);
            IknowCommand = new RelayCommand(InkonwAction);
            ItemLoaded = new RelayCommand(Load);

            // These match the VIP-limit branch of ChanageLimitToastStyle, which runs at the end of
            // the constructor and sets the texts again according to LimitType.
            Title = "开通VIP可畅享所有功能";
            DetailText = "非VIP无法保存2分钟以上视频";
            LeftBtnStr = "不保存";
            RightBtnStr = "保存视频";
            IsClickSave = false;

     
            // The token restricts delivery to messages sent with "CloseSaveVideoLimit"; the string
            // payload itself is ignored.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, "CloseSaveVideoLimit", CloseSaveVideoLimitAction);

            // This runs with LimitType still at its default value, since a caller can only set the
            // field after the constructor returns.
            ChanageLimitToastStyle();
        }

        public void ChanageLimitToastStyle()
        {
            if (LimitType == LimitToastType.LimitStart)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "录制前登录提示");
                Title = "温馨提示";
                DetailText = "未登陆只能录制1分钟视频，如需录制更长时长的视频，请登陆。";
                LeftBtnStr = "仅录制1分钟";
                RightBtnStr = "登陆";
            }
            else if (LimitType == LimitToastType.limitHaseFile)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordHasTempFile", "检测到有临时文件");

                Title = "温馨提示";
                DetailText = "检测到有未保存的录制文件，是否保存？";
                LeftBtnStr = "丢弃";
                RightBtnStr = "保存";
            }
            else
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-弹起");
                Title = "开通VIP可畅享所有功能";
                DetailText = "非VIP无法保存2分钟以上视频";
                LeftBtnStr = "不保存";
                RightBtnStr = "保存视频";
                // Reapplying the VIP-limit texts also resets the two-click state used by
                // InkonwAction.
                IsClickSave = false;
            }
        }

        private void CloseSaveVideoLimitAction(string msg)
        {
            // Runs on the UI thread through the dispatcher, since the message may be sent from
            // another thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // A VIP user gets no reaction to the message; only for a non-VIP user does the
                // dialog close, with Result true.
                if (!EasyPayHelper.IsVip)
                {
                    Result = true;
                    CloseAction();
                }
            }));
        }

        public void Load()
        {
            Console.Write("");
        }

         
        public void OpenVipAction()
        {
            if (LimitType == LimitToastType.LimitStart)
            {
                try
                {
                   //显示用户中心界面并且进入登录状态
                    EasyPayHelper.ShowPersonalCenterWindow(true,Application.Current.MainWindow);

                    // Result reports whether PaymentConfig.NPUser is set once the personal-center
                    // call has returned: null gives false, anything else gives true.
                    if (PaymentConfig.NPUser == null)
                    {
                        NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "未登录");
                        Result = false;
                        CloseAction();
                    }
                    else
                    {
                        NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "登录成功");
                        Result = true;
                        CloseAction();
                    }
                    
                }
                catch (Exception)
                {
                    // Any exception from the window call or the check closes the dialog with
                    // Result false instead of leaving it open.
                    Result = false;
                    CloseAction();
                }
            }
            else if (LimitType == LimitToastType.limitHaseFile)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("是否保存上次视频", "保存");
                // Saving goes ahead for a VIP user or while GetFunctionOnces reports a positive
                // count; otherwise the VIP window is offered and IsVip is checked again once it
                // returns.
                if (EasyPayHelper.IsVip || PathUtils.GetFunctionOnces() > 0)
                {
                    Result = true;
                    CloseAction();
                    return;
                }
                else
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordHasTempFile", "付费限制-保存视频(非VIP)");
                    EasyPayHelper.ShowVipWindow();
                    if (EasyPayHelper.IsVip)
                    {
                        Result = true;
                        CloseAction();
                    }
                    else
                    {
                        Result = false;
                        CloseAction();
                    }
                    return;
                }
            }
            else
            {
                // For a non-VIP user this restores the texts that a first left-button click
                // replaced, resets the two-click state and opens the VIP window. The dialog closes
                // only if IsVip is true afterwards; otherwise it stays open with Result false.
                if (!EasyPayHelper.IsVip)
                {
                    IsClickSave = false;
                    Result = false;

                    Title = "开通VIP可畅享所有功能";
                    DetailText = "非VIP无法保存2分钟以上视频";
                    LeftBtnStr = "不保存";
                  
                    EasyPayHelper.ShowVipWindow();

                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-保存视频(非VIP)");
                    if (EasyPayHelper.IsVip)
                    {
                        Result = true;
                        CloseAction();
                    }

                }
                else
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-保存视频(是VIP)");
                    Result = true;
                    CloseAction();
                }
            }
                
        }

        public void InkonwAction()
        {
            if (LimitType == LimitToastType.LimitStart)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "未登录");
                Result = false;
                CloseAction();
            }
            else if (LimitType == LimitToastType.limitHaseFile)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordHasTempFile", "不保存");

                Result = false;
                CloseAction();
            }
            else
            {
                //继续不保存
                Result = false;

                // On the first click in the VIP-limit case the texts turn into a confirmation and
                // the dialog stays open. A second click, with IsClickSave now true, closes it with
                // Result false.
                Title = "确定不保存文件吗？";
                DetailText = "未保存的视频将不可修复";
                LeftBtnStr = "确定";

                if (IsClickSave)
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-确定不保存");
                    CloseAction();
                }
                else
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-不保存");
                }
                // This is set after the check, so the very first click only shows the
                // confirmation.
                IsClickSave = true;

            }
        }
    }
}
