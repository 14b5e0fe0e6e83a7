/*
 * Drives a pay-per-use purchase dialog: it loads priced products, shows a payment QR code for the
 * selected one, and closes once the signed-in user has remaining uses or VIP status. Loaded calls
 * CheckPromotionStatus, which may close at once; otherwise it starts DoLoaded to fill VipProducts
 * on the UI dispatcher and, for a signed-in user, a loop that rechecks purchase state every two
 * seconds. Selecting a product runs GenerateQR, which picks one of three QR builders from
 * IsJalsatecMode and IsWeChatPay. Every close path sets Result, calls CloseAction and cancels the
 * shared tokenSource so the polling loop stops.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Tools.Extension;
using Newtonsoft.Json;
using RestSharp;
using ScreenRecorderLeClient.Classes.NetPowHelp;
using ScreenRecorderPlus.Core.Config;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using ScreenRecorderPlus.EasyPay.Views.TorlaVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using Msg = GalaSoft.MvvmLight.Messaging;
using DataFormat = RestSharp.DataFormat;

namespace ScreenRecorderLeClient.ViewModels.Toast
{
    /// <summary>
    /// Implements IDialogResultable&lt;bool&gt; so the dialog host can read Result after closing:
    /// true when the user is VIP or has a use available, false when closed by a non-VIP user
    /// through CloseClontrol.
    /// </summary>
    public class BuyOnceViewModel : ViewModelBase, IDialogResultable<bool>
    {
        #region 属性
        public bool Result { get; set; }
        /// <summary>
        /// Supplied by whoever shows the dialog; every close path invokes it without a null check,
        /// so it must be set before Loaded or any command runs.
        /// </summary>
        public Action CloseAction { get; set; }
        public ObservableCollection<TorlaVexVipProductItemViewModel> VipProducts { get; set; }
        /// <summary>
        /// 处理登录Task
        /// </summary>
        private Task CheckBuyStateTask { get; set; }

        /// <summary>
        /// Stays null until a signed-in user reaches the polling loop in CheckPromotionStatus,
        /// which is why each close path checks it before cancelling.
        /// </summary>
        private CancellationTokenSource tokenSource { get; set; }
        /// <summary>
        /// Copy of tokenSource.Token read by the polling loop on each pass.
        /// </summary>
        private CancellationToken token { get; set; }
        private string realPrice;
        private string orgPrice;
        /// <summary>
        /// RealPrice falls back to empty text when the selected product's Price is null; OrgPrice
        /// takes Price_average as it is.
        /// </summary>
        public string RealPrice
        {
            get { return realPrice; }
            set { realPrice = value; RaisePropertyChanged("RealPrice"); }
        }
        public string OrgPrice
        {
            get { return orgPrice; }
            set { orgPrice = value; RaisePropertyChanged("OrgPrice"); }
        }
        public TorlaVexVipProductItemViewModel selectedProduct;
        public TorlaVexVipProductItemViewModel SelectedProduct {
            get
            {
                return selectedProduct;
            }
            set
            {
                selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        /// <summary>
        /// Made visible only while LevePayCheck is creating an order, and collapsed again in that
        /// method's finally block.
        /// </summary>
        private Visibility loadingVisibility = Visibility.Collapsed;
        public Visibility LoadingVisibility
        {
            get
            {
                return this.loadingVisibility;
            }
            set
            {
                this.loadingVisibility = value;
                RaisePropertyChanged(() => LoadingVisibility);
            }
        }


        private string tripTtitle;
        public string TripTtitle
        {
            get
            {
                return tripTtitle;
            }
            set
            {
                tripTtitle = value;
                RaisePropertyChanged(() => TripTtitle);
            }
        }
        private string subTripTitle;
        public string SubTripTitle
        {
            get
            {
                return subTripTitle;
            }
            set
            {
                subTripTitle = value;
                RaisePropertyChanged(() => SubTripTitle);
            }
        }

        /// <summary>
        /// Starts as a QR code that EasyPayHelper.TransCode builds from a fixed link, and stays
        /// shown until a payment QR code replaces it.
        /// </summary>
        private ImageSource payQRImage = EasyPayHelper.BitmapToBitmapImage(EasyPayHelper.TransCode(@"https://www.recorderapps.example/cn/", 5, 10));
        public ImageSource PayQRImage
        {
            get
            {
                return payQRImage;
            }
            set
            {
                payQRImage = value;
                RaisePropertyChanged(() => PayQRImage);
            }
        }

        /// <summary>
        /// Set visible only once DoLoaded selects a product; GenerateQR updates the texts but never
        /// changes this value.
        /// </summary>
        private Visibility tripVisibility;
        public Visibility TripVisibility
        {
            get
            {
                return tripVisibility;
            }
            set
            {
                tripVisibility = value;
                RaisePropertyChanged(() => TripVisibility);
            }
        }

        private string payJalsatecMarge;
        public string PayJalsatecMarge
        {
            get
            {
                // The getter ignores any value set and always recomputes the string from
                // IsJalsatecMode.
                if (IsJalsatecMode)
                {
                    payJalsatecMarge = "90,100,0,9";
                }
                else
                {
                    payJalsatecMarge = "105,0,0,9";
                }
                return payJalsatecMarge;
            }
            set
            {
                payJalsatecMarge = value;
                RaisePropertyChanged(()=>PayJalsatecMarge);
            }
        }

        /// <summary>
        /// Starts true only when the payment platform is BRITELIN_PAY. GenerateQR then uses
        /// LevePayCheck whatever IsWeChatPay says.
        /// </summary>
        private bool isJalsatecMode = PaymentConfig.ServicesPlatform == ScreenRecorderPlus.EasyPay.Classes.TorlaVex.PayServicesPlatform.BRITELIN_PAY ? true : false;
        public bool IsJalsatecMode { 
            get { 
                return isJalsatecMode; 
            }
            set
            {
                isJalsatecMode = value;
                RaisePropertyChanged(() => IsJalsatecMode);
            }
        }

        /// <summary>
        /// ControlHeight, RowHeight and ListBoxVisib all depend on EasyPayHelper.ABEvritraLimit.
        /// With "b" the list is visible (378 / 110). Otherwise it is collapsed and the row is given
        /// height 1 (268 / 1).
        /// </summary>
        private float controlHeight;
        public float ControlHeight
        {
            get {
                if ("b".Equals(EasyPayHelper.ABEvritraLimit))
                {
                    return 378;
                }
                else
                {
                    return 268;
                }
            }
        }

        private float rowHeight;
        public float RowHeight
        {
            get
            {
                if ("b".Equals(EasyPayHelper.ABEvritraLimit))
                {
                    return 110;
                }
                else
                {
                    return 1;
                }
            }
        }

        private Visibility listBoxVisib;
        public Visibility ListBoxVisib
        {
            get {
                if ("b".Equals(EasyPayHelper.ABEvritraLimit))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                listBoxVisib = value;
                RaisePropertyChanged("ListBoxVisib");
            }
        }
        #endregion

        #region Command
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand DoLoginCommand { get; set; }
        public RelayCommand LoadedMainCommand { get; set; }
        public RelayCommand WeChatChecked { get; set; }
        public RelayCommand ALiChecked { get; set; }
        public RelayCommand PaymentItemChanged { get; set; }
        /// <summary>
        /// Defaults to WeChat; only GenerateQR reads it, and only when IsJalsatecMode is false.
        /// </summary>
        public bool IsWeChatPay = true;
        #endregion

        #region 无登录遮罩
        private Visibility notLoggedOnMaskVisibility = Visibility.Collapsed;
        #endregion
        /// <summary>
        /// LoadedMainCommand runs Loaded and PaymentItemChanged runs GenerateQR, so product loading
        /// and QR creation depend on the view invoking these two commands.
        /// </summary>
        public BuyOnceViewModel()
        {
            CloseCommand = new RelayCommand(CloseClontrol);
            DoLoginCommand = new RelayCommand(LocginAction);
            WeChatChecked = new RelayCommand(WeChatClick);
            ALiChecked = new RelayCommand(ALiClick);
            LoadedMainCommand = new RelayCommand(Loaded);
            PaymentItemChanged = new RelayCommand(GenerateQR);

            // Messages sent with the "BritelinLogin" token reach BritelinLoginAction. Only the
            // payload "1" is acted on there.
            Msg.Messenger.Default.Register<string>(this, "BritelinLogin", BritelinLoginAction);
        }

        public Visibility NotLoggedOnMaskVisibility
        {
            get { return this.notLoggedOnMaskVisibility; }
            set
            {
                notLoggedOnMaskVisibility = value;
                this.RaisePropertyChanged("NotLoggedOnMaskVisibility");
            }
        }

        public void Loaded()
        {
            try
            {
                // Any exception, for example Int32.Parse failing on a missing or non-numeric
                // useNumber, ends up here; the catch is empty, so DoLoaded and the polling loop
                // are never started.
                CheckPromotionStatus();
            }
            catch (Exception exx)
            {

            }
        }

        public void CheckPromotionStatus()
        {
            // A VIP user needs nothing from this dialog, so it closes at once through
            // CloseClontrol, which sets Result to true for a VIP.
            if (EasyPayHelper.IsVip)
            {
                CloseClontrol();
                return;
            }
            if (PaymentConfig.NPUser == null)
            {
                // With no user the mask is shown and products still load below, but the NPUser
                // check further down means no polling loop starts.
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
                Dictionary<string, string>[] functions = PaymentConfig.NPUser.functions;
                // A user whose functions array is null goes straight on to loading products.
                if ((functions != null))
                {
                    foreach (Dictionary<string, string> function in functions)
                    {
                        // Any entry with a positive useNumber means a use is already available.
                        // For example, "2" closes with Result true, while "0" in every entry falls
                        // through to loading. A missing key throws KeyNotFoundException.
                        if ((Int32.Parse(function["useNumber"]) > 0))
                        {
                            Result = true;
                            CloseAction();
                            if ((tokenSource != null))
                            {
                                tokenSource.Cancel();
                            }
                            return;
                        }
                    }
                }
            }

            // Binds DispatcherHelper to the calling thread's dispatcher. CheckBeginInvokeOnUI in
            // DoLoaded, GenerateQR and the polling loop relies on this, so it must run on the UI
            // thread before those.
            DispatcherHelper.Initialize();
            // DoLoaded only queues work to the thread pool, so this task ends almost at once.
            var loadTask = new Task(DoLoaded);
            loadTask.Start();

            // 监听登录后的状态变化
            if (PaymentConfig.NPUser != null)
            {
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
                // Because the lambda is async, the Task counts as finished at its first await. The
                // loop keeps running on continuations, checking every 2000 ms until the token is
                // cancelled.
                CheckBuyStateTask = new Task(async () =>
                {
                    while (true)
                    {
                        // Cancellation is checked only here, so a check already under way still
                        // completes, and the loop can go on for one more delay after Cancel.
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        // No check runs until DoLoaded has chosen a SelectedProduct, because both
                        // buy-state checkers take the product.
                        if (PaymentConfig.NPUser != null && CheckBuyStateTask != null && SelectedProduct != null)
                        {
                            // Values read before the check are compared with those read after it,
                            // to tell whether a purchase has landed.
                            string timeExpireOld = PaymentConfig.NPUser.timeExpire;
                            Dictionary<string, string>[] functionsOld = PaymentConfig.NPUser.functions;
                            // Reads PaymentConfig.ServicesPlatform on every pass rather than
                            // IsJalsatecMode, so the checker follows the platform even if
                            // IsJalsatecMode is changed.
                            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.BRITELIN_PAY)
                            {
                                EasyPayHelper.CheckBritelinTorlaVexBuyState(SelectedProduct, true);
                            }
                            else
                            {
                                EasyPayHelper.CheckTorlaVexBuyState(SelectedProduct, true);
                            }
                            string timeExpireNew = PaymentConfig.NPUser.timeExpire;

                            if (EasyPayHelper.IsVip)
                            {
                                // Closes only on a strictly later expiry, using String.CompareTo.
                                // This orders correctly when the format sorts in time order, such
                                // as yyyy-MM-dd HH:mm:ss. If timeExpireOld is null, any non-empty
                                // new value compares greater, so a first VIP purchase also closes.
                                if (!string.IsNullOrEmpty(timeExpireNew) && timeExpireNew.CompareTo(timeExpireOld) > 0)
                                {
                                    // The loop runs off the UI thread, so closing is marshalled to
                                    // the dispatcher.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        CloseClontrol();
                                    });
                                }
                            }
                            else
                            {
                                Dictionary<string, string>[] functionsNew = PaymentConfig.NPUser.functions;
                                // For pay-per-use buyers, closing depends on
                                // EasyPayHelper.UserNumberChange comparing the function arrays
                                // from before and after the check.
                                if (EasyPayHelper.UserNumberChange(functionsOld, functionsNew))
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Result = true;
                                        CloseAction();
                                        if ((tokenSource != null))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    });

                                }
                            }
                        }
                        // The delay comes after the check, so the first check runs as soon as the
                        // loop starts.
                        await Task.Delay(2000);
                    }
                });
                CheckBuyStateTask.Start();
            }
        }

        public void DoLoaded()
        {
            // The pool thread only sets a dispatcher context in order to Post the whole load back
            // to the UI dispatcher. Inside that callback CheckBeginInvokeOnUI is already on the UI
            // thread, so the load runs at once and the finally block runs after it.
            ThreadPool.QueueUserWorkItem(a =>
            {

                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(p1 =>
                {
                    try
                    {
                        // 加载付费产品列表
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {

                            // Clearing stops products from an earlier load being added a second
                            // time when this runs again.
                            if (VipProducts != null)
                            {
                                VipProducts.Clear();
                            }
                            TorlaVexProductResponse nPowerProductResponse = EasyPayHelper.GetbuyOncPrice();
                            nPowerProductResponse = EasyPayHelper.SortOnceMonthOnlineOrOutLinePrice(nPowerProductResponse);
                            nPowerProductResponse.data.Sort((TorlaVexProductInfo x, TorlaVexProductInfo y) =>
                            {
                                // Orders by ascending price first; the later orderby on buyCount
                                // is stable, so ties in buyCount keep this price order.
                                return x.price.CompareTo(y.price);
                            });
                            if ((nPowerProductResponse != null))
                            {
                                if ((nPowerProductResponse.data != null))
                                {
                                    // Final order is by buyCount with price as the tie-breaker.
                                    // For example, (10, count 1), (30, count 1) and (50, count 30)
                                    // come out in that order, and the first becomes the default
                                    // selection.
                                    nPowerProductResponse.data = (from d in nPowerProductResponse.data orderby d.buyCount select d).ToList();
                                    foreach (TorlaVexProductInfo product in nPowerProductResponse.data)
                                    {
                                        TorlaVexVipProductItemViewModel productItem = new TorlaVexVipProductItemViewModel();
                                        productItem.ThisProduct = product;
                                        // Price is display text with a leading ￥, so 9.9 becomes
                                        // "￥9.9". DoLoaded, GenerateQR and LevePayCheck strip the
                                        // sign again before parsing it.
                                        productItem.Price = "￥" + productItem.ThisProduct.price.ToString();
                                        // A subject containing 单次 marks the item IsByOnce; every
                                        // other item is treated as a membership product.
                                        if (product.subject.Contains("单次"))
                                        {
                                            productItem.IsByOnce = true;
                                        }
                                        else
                                        {
                                            productItem.IsByOnce = false;
                                            if(product.buyCount == 1)
                                            {
                                                productItem.Price = "￥" + productItem.ThisProduct.price.ToString();
                                            }
                                        }
                                        if (VipProducts == null)
                                        {
                                            VipProducts = new ObservableCollection<TorlaVexVipProductItemViewModel>();
                                        }
                                        productItem.LoadUnTarget();
                                        VipProducts.Add(productItem);
                                    }
                                }
                            }
                            // VipProducts has an auto-property with no notification, so creating
                            // the collection above is announced here.
                            RaisePropertyChanged("VipProducts");

                        });
                    }
                    catch (Exception e)
                    {
                    }
                    finally
                    {
                        // Runs even when loading failed. With a null or empty list nothing is
                        // selected, so GenerateQR returns early and the polling loop never checks.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if ((VipProducts != null && VipProducts.Count > 0))
                            {
                                SelectedProduct = VipProducts[0];
                                RealPrice = SelectedProduct.Price ?? "";
                                OrgPrice = SelectedProduct.Price_average;
                                if (SelectedProduct.ThisProduct.subject.Contains("单次"))
                                {
                                    TripTtitle = "本次保存只需要 " + SelectedProduct.Price;
                                    SubTripTitle = "「一杯奶茶钱就可以搞定!」";
                                    TripVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    // Daily price is the monthly price over 30, formatted with one
                                    // decimal. "￥30" gives 1.0 and "￥25" gives 0.833, shown as
                                    // "0.8".
                                    string price = (double.Parse(SelectedProduct.Price.Replace("￥", "")) / 30).ToString("#0.0");
                                    TripTtitle = "月度会员,低至￥" + price + "/天";
                                    SubTripTitle = "无限制录制和保存";
                                    TripVisibility = Visibility.Visible;
                                }
                            }
                        });
                    }
                }, null);
            });
        }

        /// <summary>
        /// 生成二维码
        /// </summary>
        public void GenerateQR()
        {
            // Nothing can be paid for until DoLoaded or the view has set a product.
            if (SelectedProduct == null)
            {
                return;
            }

            if (PaymentConfig.NPUser == null)
            {
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
            }

            // Jalsatec mode takes priority over the WeChat/Alipay choice; IsWeChatPay decides only
            // when that mode is off.
            if (IsJalsatecMode)
            {
                LevePayCheck();
            }
            else if (IsWeChatPay)
            {
                WechatPayCheck();
            }
            else
            {
                AliPayCheck();
            }

            // Refreshes the same price and tip texts as DoLoaded for the newly selected product,
            // but leaves TripVisibility as it is.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if ((VipProducts != null && VipProducts.Count > 0 && SelectedProduct!=null))
                {
                    RealPrice = SelectedProduct.Price ?? "";
                    OrgPrice = SelectedProduct.Price_average;
                    if (SelectedProduct.ThisProduct.subject.Contains("单次"))
                    {
                        TripTtitle = "本次保存只需要 " + SelectedProduct.Price;
                        SubTripTitle = "「一杯奶茶钱就可以搞定!」";
                    }
                    else
                    {
                        string price = (double.Parse(SelectedProduct.Price.Replace("￥", "")) / 30).ToString("#0.0");
                        TripTtitle = "月度会员,低至￥" + price + "/天";
                        SubTripTitle = "无限制录制和保存";
                    }
                }
            });
        }

        /// <summary>
        /// Creates a payment order on a worker task and shows its QR code. The image is cached in
        /// SelectedProduct.WechatQRSource, so a product item is ordered only once and selecting it
        /// again reuses the image.
        /// </summary>
        public void LevePayCheck()
        {
            Task task = new Task(()=> {
                    if (SelectedProduct.WechatQRSource == null)
                    {
                        try
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                LoadingVisibility = Visibility.Visible;
                            });
                            // The order is a JSON POST to PaymentConfig.CreatePaymentUrl.
                            RestRequest restRequest = new RestRequest(PaymentConfig.CreatePaymentUrl, Method.POST, DataFormat.Json);
                            // installDate joins install and update times, both formatted as
                            // yyyy-MM-dd HH:mm:ss, with a single "-".
                            string installDateTime = ToastTool.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + ToastTool.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                            // Prefers the displayed Price with ￥ removed and falls back to the
                            // product's numeric price; the same text is sent as both price and
                            // prices.
                            string price = SelectedProduct.ThisProduct.price.ToString();
                            if (SelectedProduct.Price.Contains("￥"))
                            {
                                price = SelectedProduct.Price.Replace("￥", "");
                            }
                            // partnerOrder is a 17-digit timestamp followed by Random.Next(1000,
                            // 9999), a value from 1000 to 9998, which gives 21 digits.
                            CreatePaymentModel createPaymentModel = new CreatePaymentModel
                            {
                                userId = LyUserInfo.Instance.EvritraID,
                                token = LyUserInfo.Instance.Token,
                                functionId = SelectedProduct.ThisProduct.functionId.ToString(),
                                packageName = PaymentConfig.PACKAGE_NAME,
                                partnerOrder = (DateTime.Now).ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString(),
                                productName = SelectedProduct.ThisProduct.subject + "-" + PaymentConfig.Lantanex_ChannelName,
                                productDesc = SelectedProduct.ThisProduct.subject + "-" + PaymentConfig.Lantanex_ChannelName,
                                vipLength = SelectedProduct.ThisProduct.buyCount,
                                price = double.Parse(price),
                                prices = price,
                                installDate = installDateTime,
                                ver = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                            };

                            Dictionary<string, object> CreatePaymentModeMap = EasyPayHelper.ObjectToMap(createPaymentModel);

                            // For 单次 products the map is rebuilt after purchasingType is set, so
                            // that field reaches the body, and buyCount is added as a string;
                            // other products send the first map.
                            if (SelectedProduct.ThisProduct.subject.Contains("单次"))
                            {
                                createPaymentModel.purchasingType = "times";
                                CreatePaymentModeMap = EasyPayHelper.ObjectToMap(createPaymentModel);
                                CreatePaymentModeMap.Add("buyCount", SelectedProduct.ThisProduct.buyCount.ToString());
                            }

                            restRequest.AddJsonBody(CreatePaymentModeMap);
                            string requestJson = JsonConvert.SerializeObject(CreatePaymentModeMap);
                            // Uses a 30 000 ms timeout. An unsuccessful response or an exception
                            // leaves WechatQRSource null, so the next selection of this product
                            // sends a new order.
                            IRestResponse<HttpPurchaseMessageModel> response = (new RestClient {Timeout=30000 }).Post<HttpPurchaseMessageModel>(restRequest);
                            if (response.IsSuccessful)
                            {
                                // The trade number is stored in PaymentConfig.OrderNumber, state
                                // that lives outside this class.
                                string tradeNo = response.Data.data.tradeNo;
                                System.Drawing.Bitmap bitmap = Utils.JalsatecCode(response.Data.data.tradeUrl, 20);
                                SelectedProduct.WechatQRSource = (ImageSource)EasyPayHelper.BitmapToBitmapImage(bitmap);
                                PaymentConfig.OrderNumber = tradeNo;
                            }
                        }
                        catch (Exception ex)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                LoadingVisibility = Visibility.Collapsed;
                            });
                        }
                        finally
                        {
                            // Hides the loading indicator whatever the outcome of the request.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                LoadingVisibility = Visibility.Collapsed;

                            });
                        }
                    }
                    // Shows the cached or newly created image; when the request failed, the
                    // previous PayQRImage stays on screen.
                    if (SelectedProduct.WechatQRSource != null)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            PayQRImage = SelectedProduct.WechatQRSource;
                            LoadingVisibility = Visibility.Collapsed;
                        });
                    }
            });
            task.Start();
        }

        public void WechatPayCheck()
        {
            try
            {
                Task task = new Task(() =>
                {
                    // Unlike LevePayCheck, this rebuilds the image on every call and does not
                    // check a cache first.
                    SelectedProduct.WechatQRSource = (ImageSource)EasyPayHelper.OnceBuyQRCode(SelectedProduct);
                    PayQRImage = SelectedProduct.WechatQRSource;
                });
                task.Start();
            }
            catch (Exception er)
            {
            }
        }

        public void AliPayCheck()
        {
            try
            {
                Task task = new Task(() =>
                {
                    // Builds the Alipay image on a worker task and keeps it in AliQRSource,
                    // separate from the WeChat image.
                    SelectedProduct.AliQRSource = (ImageSource)EasyPayHelper.GetAliPayBitMapImage(SelectedProduct);
                    PayQRImage = SelectedProduct.AliQRSource;
                });
                task.Start();
            }
            catch (Exception e)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                });
            }
            
        }

        public void WeChatClick()
        {
            // Calls the WeChat builder directly rather than GenerateQR, so IsJalsatecMode is not
            // consulted on this path; IsWeChatPay still steers later GenerateQR calls.
            IsWeChatPay = true;
            // Records the chosen method in shared PaymentConfig state.
            PaymentConfig.SelectedPayment = "wechat";
            WechatPayCheck();
        }

        public void ALiClick()
        {
            // Mirrors WeChatClick for Alipay: it sets the flag GenerateQR reads and builds the
            // Alipay code at once.
            IsWeChatPay = false;
            PaymentConfig.SelectedPayment = "alipay";
            AliPayCheck();
        }

        public void CloseClontrol()
        {
            try
            {
                // Result follows VIP status at the moment of closing, and the analytics event
                // records which of the two cases applied.
                if (EasyPayHelper.IsVip)
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-关闭(是VIP)");
                    Result = true;
                }
                else
                {
                    Result = false;
                    NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-关闭(非VIP)");
                }
                // CloseAction runs before the polling loop is cancelled.
                CloseAction();
                if ((tokenSource != null))
                {
                    tokenSource.Cancel();
                }
            }
            catch (Exception e)
            {

            }          
        }

        public void LocginAction()
        {
            try
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-点击登录");
                
                // After the personal-center window, CheckPromotionStatus runs again, so a user who
                // has just signed in gets products loaded and polling started.
                EasyPayHelper.ShowPersonalCenterWindow(true, Application.Current.MainWindow);
                CheckPromotionStatus();
                
                // Starts as an empty array so the loop is skipped when no user is signed in.
                Dictionary<string, string>[] functions = new Dictionary<string, string>[] { };
                if (PaymentConfig.NPUser != null)
                {
                    functions = PaymentConfig.NPUser.functions;
                }
                if ((functions != null))
                {
                    foreach (Dictionary<string, string> function in functions)
                    {
                        // Closes with Result true as soon as an entry shows remaining uses; a
                        // parse failure lands in the empty catch.
                        if ((Int32.Parse(function["useNumber"]) > 0))
                        {
                            Result = true;
                            CloseAction();
                            if ((tokenSource != null))
                            {
                                tokenSource.Cancel();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Reacts only to the "1" payload from the "BritelinLogin" message. It re-checks status and
        /// closes with Result true when any function still has uses.
        /// </summary>
        public void BritelinLoginAction(string status) 
        {
            if ("1".Equals(status))
            {
                CheckPromotionStatus();
                // After the status recheck, uses left on any function close the dialog exactly as
                // in CheckPromotionStatus.
                Dictionary<string, string>[] functions = PaymentConfig.NPUser.functions;
                if ((functions != null))
                {
                    foreach (Dictionary<string, string> function in functions)
                    {
                        if ((Int32.Parse(function["useNumber"]) > 0))
                        {
                            Result = true;
                            CloseAction();
                            if ((tokenSource != null))
                            {
                                tokenSource.Cancel();
                            }
                        }
                    }
                }
            }
        }
    }
}
