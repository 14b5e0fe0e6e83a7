/*
 * Sends install-tracking data over HTTP. GetSEMInfo looks up SEM data for a download file name,
 * SendEventToBaidu posts a conversion record as JSON, and SendEventToWM gzips a JSON record and
 * uploads it as a multipart file part. A small hand-written serializer (ToJson, recursing through
 * DictionaryToJson and ListToJson) builds every JSON body. The synchronous helpers return the
 * server's body even for error statuses, and both senders turn exceptions into returned text
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Universal.Installer.UI.SendBDSEM
{
    public class PostClient
    {
        public PostClient()
        {

        }

        static string token = "YOUR_BAIDU_OCPC_TOKEN"; //百度平台接入顶部的token的值
        static string baiduAPI = "https://ocpc.baidu.com/ocpcapi/api/uploadConvertData"; //百度转化数据发送
        private const string url = "https://warehouse.recsoft.example/api"; //阿里云数据仓库地址，内部项目打包用alibaba_yun_url
        private const string api = "/log/gzip/receive"; //阿里云数据仓库接口
        static string lantanexAPI = "https://query.recsoft.example/pull/record/getDownloadLog?fileName="; //请求参数SEM状态接口 + appName
        static string WMAPI = "https://warehouse.recsoft.example/api/log/gzip/receive"; //数据仓库api接口
        /// <summary>
        /// Computed once per process from the current tick count in lowercase hex, so every
        /// multipart upload in the process reuses the same boundary.
        /// </summary>
        static string boundary = "----CustomBoundary" + DateTime.Now.Ticks.ToString("x");//通讯流对分传输的唯一性标志

        /// <summary>
        /// 通过产品名称请求获取SEM信息
        /// </summary>
        /// <param name="appName">产品名称</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetSEMInfo(string appName)
        {
            var jsonStr = HTTPGetNormal(lantanexAPI + appName);

            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            // The cast expects a JSON object; JavaScriptSerializer turns objects into
            // Dictionary<string, object> and small integers into int, and the code test below
            // relies on both.
            var json = (Dictionary<string, object>)jsonSerializer.DeserializeObject(jsonStr);

            if (json != null && json.ContainsKey("code"))
            {
                // Example: {"code":200,"data":{...}} returns the inner dictionary; code 500, a
                // string "200", or a missing or non-object data all give null.
                if (json["code"] is int code && code == 200 && json.ContainsKey("data") && json["data"] is Dictionary<string, object> data)
                {
                    return data;
                }
            }
            return null;
        }

        private static string HTTPGetNormal(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "Get";
            req.ContentType = "application/json";
            try
            {
                // GetResponse throws WebException for error statuses; the catch then returns that
                // error body, so GetSEMInfo parses it like any other reply.
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                Stream resStream = res.GetResponseStream();
                if (resStream == null) return "网络错误(Network error)：" + new ArgumentNullException("webStream");

                StreamReader streamReader = new StreamReader(resStream, Encoding.UTF8);
                string result = streamReader.ReadToEnd();

                res.Close();
                streamReader.Close();

                return result;
            }
            catch (WebException e)
            {
                // No answer at all (offline, name lookup failed): no text, which GetSEMInfo reads
                // as no SEM data.
                if (e.Response == null) return "";
                return new StreamReader(((HttpWebResponse)e.Response).GetResponseStream(),
                   Encoding.GetEncoding("utf-8")).ReadToEnd();
            }
        }

        /// <summary>
        /// 转化数据发送网址
        /// </summary>
        /// <param name="url"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string SendEventToBaidu(string url, BDConvertType type)
        {
            try
            {
                // Builds {"token": ..., "conversionTypes": [{"logidUrl": url, "newType": n}]},
                // where n is the integer value of the enum member.
                var convertType = new Dictionary<string, object>();
                convertType.Add("logidUrl", url);
                convertType.Add("newType", (int)type);

                var conv = new Dictionary<string, object>();
                conv.Add("token", token);
                conv.Add("conversionTypes", new List<object>() { convertType });

                var jsonStr = ToJson(conv);
                return HTTPPostNormal(baiduAPI, jsonStr);
            }
            catch (Exception exc)
            {
                // The return value is therefore either the service reply or an exception dump,
                // both as plain strings.
                return exc.ToString(); //捕获到的异常
            }
        }

        public static async Task<string> SendEventToWM(Dictionary<string, object> data)
        {
            try
            {
                // The record is serialized, gzipped and sent as a file part named "body".
                return await HttpPostMultipartFormData(WMAPI, ToJson(data), "body");
            }
            catch (Exception exc)
            {
                return exc.ToString(); //捕获到的异常
            }
        }

        public static async Task<string> HttpPostMultipartFormData(string url, string json, string fileName)
        {
            var servResp = "";
            try
            {
                using (var content = new MultipartFormDataContent(boundary))
                {
                    var gzip = new ByteArrayContent(GZipCompressString(json));
                    // The same value serves as part name and file name, so the part carries a
                    // filename like an uploaded file.
                    content.Add(gzip, fileName, fileName);

                    var httpClientHandler = new HttpClientHandler();
                    var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
                    // Turns off Expect: 100-continue so the headers and gzip body go out together
                    // without waiting for an interim reply.
                    httpRequest.Headers.ExpectContinue = false;
                    httpRequest.Content = content;

                    // A new handler and client per call; disposing the client ends its connections
                    // once the reply is read.
                    using (var httpClient = new HttpClient(httpClientHandler))
                    {
                        var response = await httpClient.SendAsync(httpRequest);

                        // The body is read whatever the status code, so an error reply's text is
                        // returned the same way as a success.
                        servResp = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (WebException)
            {
            }
            // Stays empty when a WebException was caught before any reply was read.
            return servResp;
        }

        private static string HTTPPostNormal(string url, string jsonStr)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            byte[] bs = Encoding.UTF8.GetBytes(jsonStr);
            req.ContentType = "application/json";
            req.ContentLength = bs.Length;
            // The body is written before the try, so a connection failure here throws straight to
            // SendEventToBaidu's catch.
            Stream reqStream = req.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();

            try
            {
                // Closing the reader closes the response stream, which lets the connection go.
                using StreamReader streamReader = new StreamReader(((HttpWebResponse)req.GetResponse()).GetResponseStream(), Encoding.GetEncoding("utf-8"));
                string result = streamReader.ReadToEnd();
                return result;
            }
            catch (WebException e)
            {
                // Without a response the network error itself goes to SendEventToBaidu.
                if (e.Response == null) throw;
                using StreamReader errorReader = new StreamReader(((HttpWebResponse)e.Response).GetResponseStream(),
                   Encoding.GetEncoding("utf-8"));
                // An error status with a body returns that body as the result, so the caller gets
                // a string either way.
                return errorReader.ReadToEnd();
            }
        }

        //将对象转换成Json字符串，暂不考虑类的情况
        private static string ToJson(object obj)
        {
            string jsonStr = "";
            // Checked in order: string, dictionary, list, null, then anything else via ToString;
            // e.g. the int 3 becomes 3, and "x" gets double quotes put around it.
            if (obj is string) //字符串类型
            {
                jsonStr = string.Format("\"{0}\"", obj);
            }
            else if (obj is Dictionary<string, object>) //object类型（双层Map）
            {
                jsonStr = DictionaryToJson((Dictionary<string, object>)obj);
            }
            else if (obj is List<object>)
            {
                jsonStr = ListToJson((List<object>)obj);
            }
            else if (obj == null)
            {
                jsonStr = "";
            }
            else
            {
                jsonStr = obj.ToString();
            }

            return jsonStr;
        }

        private static string DictionaryToJson(Dictionary<string, object> dict)
        {
            // Each entry becomes "key": value with the value encoded recursively; e.g. {"a": "x",
            // "b": 2} gives {"a": "x","b": 2}.
            var jsonDict = dict.Select(d =>
            {
                return string.Format("\"{0}\": {1}", d.Key, ToJson(d.Value));
            });
            return "{" + string.Join(",", jsonDict) + "}";
        }

        private static string ListToJson(List<object> list)
        {
            // Items are encoded recursively and joined with commas; an empty list gives [].
            var jsonList = list.Select(d => ToJson(d));
            return "[" + string.Join(",", jsonList) + "]";
        }

        // 对字符串进行GZip压缩并返回
        public static byte[] GZipCompressString(string rawString)
        {
            // Null or empty input returns null instead of a compressed empty stream.
            if (string.IsNullOrEmpty(rawString))
            {
                return null;
            }
            
            return Compress(Encoding.UTF8.GetBytes(rawString));
        }

        public static byte[] Compress(byte[] rawData)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen true keeps the MemoryStream readable after the GZip stream is closed.
            GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
            compressedzipStream.Write(rawData, 0, rawData.Length);
            // Closing flushes the last compressed block and writes the gzip footer; reading ms
            // before this would give an incomplete archive.
            compressedzipStream.Close();
            return ms.ToArray();
        }
    }
}
