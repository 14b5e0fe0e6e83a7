/*
 * Reports ad-conversion events using click data left by the installer. SendSEMAnalyData reads that
 * data from source.vid (JSON) and DownExeName.txt under RecorderInstaller in the user's
 * ApplicationData folder. Then, depending on PaymentConfig.ServicesPlatform, it posts either a
 * Baidu conversion (orginUrl, numeric type, token) or a signed 360 conversion (qhclickid, mapped
 * event name). Credentials sit in static SemHelp fields shared with this class: SetTokenOrSign
 * fills them by matching config keys against the click's orginUrl, and GetBDToken and
 * GetQH360Config load account data when they are empty. Bodies come from a small serializer over
 * dictionaries, lists and scalars, and two helpers forward custom events to NetPowAnalysisManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using ScreenRecorderLeClient.Classes.ABTest.SemData;
using NetPowAnalysisUnite;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderLeClient.Classes.NetPowHelp
{
    public class NetPowAnalysisHelp
    {
        /// <summary>
        /// SendEventToBaidu puts this in every body. GetBDToken overwrites it with
        /// SemHelp.config_token, and SendSEMAnalyData calls that before each Baidu send, so this
        /// starting value goes out only on a direct SendEventToBaidu call or when GetBDToken fails
        /// first.
        /// </summary>
        private static string token = "YOUR_BAIDU_OCPC_TOKEN";
        /// <summary>
        /// Target of SendEventToBaidu, posted through HTTPPostNormal.
        /// </summary>
        static string baiduAPI = "https://ocpc.baidu.com/ocpcapi/api/uploadConvertData";
        static string baiduSendAPI = "https://www.sampleapps.example/windows/pdfConverterTest/?bd_vid=BD_VID_PLACEHOLDER";
        /// <summary>
        /// Target of HttpQHRequest's signed posts.
        /// </summary>
        static string QHApi =  "https://convert.dop.360.cn/uploadWebConvert";
        /// <summary>
        /// Returns the click model read from disk whether or not anything was sent. When isActive
        /// is true the files are still read but nothing is sent on either channel, and a platform
        /// value other than V1 or V2 returns an empty new model without reading any file.
        /// </summary>
        public static ABTestModel SendSEMAnalyData(BDConvertType type,bool isActive = false)
        {
            try
            {
                ABTestModel model = new ABTestModel();
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V2)
                {
                    //360渠道，发送360渠道转化
                    model = GetDownFileData();
                    string eventType = BDType2QH360Type(type);
                    // An empty event name means the type has no 360 mapping, so nothing is sent
                    // for it; without click data (null) there is nothing to send either.
                    if (!string.IsNullOrEmpty(eventType) && model != null && !string.IsNullOrEmpty(model.qhclickid) && !isActive)
                    {
                        SendMsgToQH(model.qhclickid, eventType,model);
                    }
                }
                else if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V1)
                {
                    //百度渠道
                    model = GetDownFileData();
                    // analyticalData already returns null when orginUrl is empty, so this check
                    // mainly covers isActive and the no-click case; orginUrl becomes the Baidu
                    // logidUrl.
                    if (model != null  && !isActive && !string.IsNullOrEmpty(model.orginUrl))
                    {
                        // Refreshes the static token before the body is built; its return value is
                        // unused.
                        GetBDToken();
                        // The Baidu reply, or an exception text, is discarded here.
                        SendEventToBaidu(model.orginUrl, type);
                    }

                    return model;

                }
                return model;
            }
            catch (Exception ex)
            {
                // Reached when anything above throws, for example when DownExeName.txt exists but
                // source.vid does not. The caller then gets a model holding only the exe name, or
                // a blank model when that file is missing or empty.
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string recorderInstallPath = Path.Combine(localAppData, "RecorderInstaller");
                string downconfigpath = Path.Combine(recorderInstallPath, "DownExeName.txt");
                ABTestModel fallbackModel = new ABTestModel();
                if (File.Exists(downconfigpath))
                {
                    string content = File.ReadAllText(downconfigpath);
                    if (!string.IsNullOrEmpty(content))
                    {
                        fallbackModel.downExeName = content;
                    }
                }

                return fallbackModel;
            }

        }

        /// <summary>
        /// Only these four types have a 360 name; every other value returns the empty string set
        /// first.
        /// </summary>
        public static string BDType2QH360Type(BDConvertType type)
        {
            string qhEventName = "";
            switch (type)
            {
                case BDConvertType.注册量:
                    qhEventName = "REGISTERED";
                    break;
                case BDConvertType.角色创建:
                    qhEventName = "ROLE_CREAT";
                    break;
                case BDConvertType.下单量:
                    qhEventName = "ORDER";
                    break;
                case BDConvertType.加入购物车:
                    qhEventName = "CART_BUTTON";
                    break;
            }

            return qhEventName;
        }

        /// <summary>
        /// 获取下载exe所对应的数据
        /// </summary>
        /// <returns></returns>
        public static ABTestModel GetDownFileData()
        {


            // File.ReadAllText throws when either file is missing, and SendSEMAnalyData's catch
            // turns that into its fallback model; an empty source.vid gives null through
            // analyticalData.
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string recorderInstallPath = Path.Combine(localAppData, "RecorderInstaller");
            string vidsource = Path.Combine(recorderInstallPath, "source.vid");
            string downconfigpath = Path.Combine(recorderInstallPath, "DownExeName.txt");
            string clickData = File.ReadAllText(vidsource);
            string downExeName = File.ReadAllText(downconfigpath);
            return analyticalData(clickData, downExeName);

        }
        /// <summary>
        /// Reads the same two files as GetDownFileData, in the same way, and gives the same result.
        /// </summary>
        public static ABTestModel GetQHDownFileData()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string recorderInstallPath = Path.Combine(localAppData, "RecorderInstaller");
            string vidsource = Path.Combine(recorderInstallPath, "source.vid");
            string downconfigpath = Path.Combine(recorderInstallPath, "DownExeName.txt");
            string clickData = File.ReadAllText(vidsource);
            string downExeName = File.ReadAllText(downconfigpath);
            return analyticalData(clickData, downExeName);

        }
        /// <summary>
        /// Gives a model only for non-empty clickData whose orginUrl is set, so a record with a
        /// qhclickid but no orginUrl also becomes null. The exe name is attached only when
        /// non-empty. Example: clickData {"orginUrl":"u","qhclickid":"c"} with downExeName "a.exe"
        /// yields a model carrying all three; the same data without orginUrl yields null.
        /// </summary>
        public static ABTestModel analyticalData(string clickData, string downExeName)
        {

            if (!string.IsNullOrEmpty(clickData))
            {
                ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(clickData);
                if (!string.IsNullOrEmpty(downExeName))
                {
                    model.downExeName = downExeName;
                }
                if (!string.IsNullOrEmpty(model.orginUrl))
                {
                    return model;
                }

            }
            return null;
        }


        #region 百度
        /// <summary>
        /// 发送百度,凌霄渠道
        /// </summary>
        /// <param name="url"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string SendEventToBaidu(string url, BDConvertType type)
        {
            try
            {
                // Any exception, including a network error that HTTPPostNormal lets through, is
                // returned as its text, so callers get either the server reply or an error
                // description. Example with token "t", url "u" and a type whose value is 3:
                // {"token": "t","conversionTypes": [{"logidUrl": "u","newType": 3}]}.
                var item = new Dictionary<string, object>();
                item.Add("logidUrl", url);
                // The cast sends the enum's number, not its name.
                item.Add("newType", (int)type);
                var dict = new Dictionary<string, object>();
                dict.Add("token", token);
                dict.Add("conversionTypes", new List<object>() { item });
                return HTTPPostNormal(baiduAPI, ToJson(dict));

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

        }
        /// <summary>
        /// Strings are quoted as they are, and numbers and other values use ToString. A null value
        /// is written as JSON null.
        /// </summary>
        private static string ToJson(object obj)
        {
            // Only Dictionary<string, object> and List<object> are walked; any other collection,
            // such as List<string>, falls through to ToString.
            var json = "";
            if (obj is string)
                json = String.Format("\"{0}\"", obj);
            else if (obj is Dictionary<string, object>)
                json = DictionaryToJson((Dictionary<string, object>)obj);
            else if (obj is List<object>)
                json = ListToJson((List<object>)obj);
            else if (obj == null)
                json = "null";
            else
                json = obj.ToString();
            return json;
        }

        private static string ListToJson(List<object> list)
        {
            // Each element goes back through ToJson, so nested lists and dictionaries serialize
            // recursively.
            var newList = list.Select(d => ToJson(d));
            return "[" + string.Join(",", newList) + "]";
        }


        private static string DictionaryToJson(Dictionary<string, object> dict)
        {
            // Keys are quoted as they are and followed by a colon and a space; the Join over a
            // one-element array just yields that value's JSON.
            var newList = dict.Select(d => string.Format("\"{0}\": {1}", d.Key, string.Join(",", new[] { ToJson(d.Value) })));
            return "{" + string.Join(",", newList) + "}";
        }



        private static string HTTPPostNormal(string url, string jsonStr)
        {

            // The body goes out in UTF-8 with an exact Content-Length; failures while opening or
            // writing the request stream are outside the try below and reach the caller.
            HttpWebRequest Req = (HttpWebRequest)HttpWebRequest.Create(url);
            Req.Method = "POST";

            byte[] bs = Encoding.UTF8.GetBytes(jsonStr);
            Req.ContentType = "application/json";
            Req.ContentLength = bs.Length;
            using (Stream reqStream = Req.GetRequestStream())
            {
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();
            }

            try
            {
                // Disposing the response lets its connection go.
                using HttpWebResponse Resp = (HttpWebResponse)Req.GetResponse();
                string message = new StreamReader(Resp.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd();

                return message;
            }
            catch (WebException ex)
            {
                // An HTTP error status still yields the server's response body, so callers see the
                // platform's error message. Without a response the network error itself goes on.
                if (ex.Response == null) throw;
                using WebResponse errorResp = ex.Response;
                return new StreamReader(errorResp.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd();
            }



        }
        /// <summary>
        /// Loads account data through SemHelp only while config_token is empty, then copies
        /// config_token into the static token even if it is still empty. On an exception it returns
        /// an empty string and token keeps its previous value.
        /// </summary>
        public static string GetBDToken()
        {
            try
            {
                if (string.IsNullOrEmpty(SemHelp.config_token))
                {
                    SemHelp.GetLocationAccountData();
                }
                token = SemHelp.config_token;
                return token;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        #endregion


        #region 360
        /// <summary>
        /// An empty click id sends nothing. With id "c1" and event ORDER the body is {"data":
        /// {"data_industry": "ocpc_ps_convert","data_detail": {"qhclickid": "c1","event":
        /// "ORDER"}}}.
        /// </summary>
        public static void SendMsgToQH(string qhclickid, string eventName,ABTestModel model)
        {
            if (string.IsNullOrEmpty(qhclickid))
            {
                return;
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("data_industry", "ocpc_ps_convert");
            Dictionary<string, object> dictData =
                new Dictionary<string, object>
                {
                    {"qhclickid", qhclickid},
                    {"event", eventName}
                };
            dict.Add("data_detail", dictData);

            HttpQHRequest(new Dictionary<string, object> { { "data", dict } },model);
        }
        public static void HttpQHRequest(Dictionary<string, object> dict,ABTestModel model)
        {
            try
            {
                HttpWebRequest Req = (HttpWebRequest)HttpWebRequest.Create(QHApi);
                Req.Method = "POST";
                Req.ContentType = "application/json;charset=utf-8";
                // Index 0 yields config_sign, sent as App-Key; 1 yields config_secret, which is
                // used only for signing.
                string app_key = GetQH360Config(0);
                string secret_key = GetQH360Config(1);

                string jsonStr = ToJson(dict);
                // App-Sign is the result of ToastTool.GetMD5WithString over the secret followed by
                // jsonStr, and the same jsonStr becomes the body, so the signature covers exactly
                // what is sent.
                string app_sign = ViewModels.Toast.ToastTool.GetMD5WithString(secret_key + jsonStr);
                Req.Headers["App-Key"] = app_key;
                Req.Headers["App-Sign"] = app_sign;
                byte[] bs = Encoding.UTF8.GetBytes(jsonStr);
                // This replaces the charset-bearing value set above, so the request goes out as
                // plain application/json.
                Req.ContentType = "application/json";
                Req.ContentLength = bs.Length;
                using (Stream reqStream = Req.GetRequestStream())
                {
                    reqStream.Write(bs, 0, bs.Length);
                    reqStream.Close();
                }
                using HttpWebResponse Resp = (HttpWebResponse)Req.GetResponse();
                // The reply is only written to the console. Every exception, including the
                // WebException that GetResponse throws for an HTTP error status, ends in the empty
                // catch, so callers get no signal.
                Console.WriteLine(new StreamReader(Resp.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd());
            }
            catch (Exception ex)
            {

            }


        }



        /// <summary>
        /// On V2 it takes sign and secret from the QH360Config section, otherwise the token from
        /// BDConfig. In each case it reads every entry whose key occurs in the click's orginUrl in
        /// SemHelp.SemDic, and when several keys match, the last one enumerated wins. Example: an
        /// orginUrl containing "k1" selects the entry keyed "k1". Any exception, such as a missing
        /// section, or a missing orginUrl on the 360 path, is swallowed.
        /// </summary>
        public static void SetTokenOrSign()
        {
            try
            {
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V2)
                {
                    if (SemHelp.config_dic != null && SemHelp.SemDic != null)
                    {
                        Dictionary<string, object> dics = SemHelp.config_dic["QH360Config"] as Dictionary<string, object>;
                        var orginUrl = SemHelp.SemDic["orginUrl"] as String;
                        foreach (var key in dics.Keys)
                        {
                            if (orginUrl.Contains(key))
                            {
                                var dic = dics[key] as Dictionary<string, object>;
                                SemHelp.config_sign = dic["sign"] as string;
                                SemHelp.config_secret = dic["secret"] as string;
                                Console.WriteLine("360数据获取成" + SemHelp.config_sign);

                            }
                        }


                    }
                }
                else
                {
                    if (SemHelp.config_dic != null && SemHelp.SemDic != null)
                    {
                        Dictionary<string, object> dics = SemHelp.config_dic["BDConfig"] as Dictionary<string, object>;
                        // Only the Baidu path checks for orginUrl first; without it no token is
                        // set.
                        if (SemHelp.SemDic.ContainsKey("orginUrl"))
                        {
                            var orginUrl = SemHelp.SemDic["orginUrl"] as String;
                            foreach (var key in dics.Keys)
                            {
                                if (orginUrl.Contains(key))
                                {
                                    SemHelp.config_token = dics[key] as string;
                                    Console.WriteLine("百度数据获取成");

                                }
                            }
                        }
                    
                    }
                }
               
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Type 0 returns config_sign and any other value config_secret. Each loads account data
        /// through SemHelp only when its own field is empty, returns the field even if it is still
        /// empty, and returns an empty string if loading throws.
        /// </summary>
        public static string GetQH360Config(int type)
        {
            try
            {
                switch (type)
                {
                    case 0:
                        if (string.IsNullOrEmpty(SemHelp.config_sign))
                        {
                            SemHelp.GetLocationAccountData();
                        }
                        return SemHelp.config_sign;
                    default:
                        if (string.IsNullOrEmpty(SemHelp.config_secret))
                        {
                            SemHelp.GetLocationAccountData();
                        }
                        return SemHelp.config_secret;
                }

            }
            catch (Exception ex)
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Reports eventName with one parameter, state, to NetPowAnalysisManager; exceptions from
        /// reporting are swallowed.
        /// </summary>
        public static void SendCusctomTorlaVex(string eventName, string paramStr)
        {
            try
            {
                List<KeyValuePair<string, object>> events = new List<KeyValuePair<string, object>>();

                events.Add(new KeyValuePair<string, object>("state", paramStr));
           
                NetPowAnalysisManager.ReportCustomEvent(eventName, events);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same reporting path with two parameters, audioFrame then currentFrame.
        /// </summary>
        public static void SendCustomPoints(string eventName, string paramStr1, string paramStr2)
        {
            try
            {
                List<KeyValuePair<string, object>> events = new List<KeyValuePair<string, object>>();

                events.Add(new KeyValuePair<string, object>("audioFrame", paramStr1));
                events.Add(new KeyValuePair<string, object>("currentFrame", paramStr2));
                NetPowAnalysisManager.ReportCustomEvent(eventName, events);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
