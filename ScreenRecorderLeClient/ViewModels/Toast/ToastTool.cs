/*
 * Static helpers with no shared state. They derive two dates from file creation times, read an
 * enum member's DescriptionAttribute text, build a whole-second timestamp, find an IPv4 address of
 * the machine, sign a nonce, timestamp and key with MD5, and send a UTF-8 POST request that
 * returns the response body. GetSign builds on GetMD5WithString, and GetUpdateDateTime builds on
 * GetInstallDateTime.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace ScreenRecorderLeClient.ViewModels.Toast
{
    public class ToastTool
    {

        /// <summary>
        /// 安装日期
        /// </summary>
        /// <returns></returns>
        public static DateTime GetUpdateDateTime()
        {
            //文件更新时间
            DateTime updateTime = System.IO.File.GetCreationTime(System.Windows.Forms.Application.ExecutablePath);
            // Returns the later of the executable's creation time and the install time, reading
            // the install time twice when it wins. File.GetCreationTime does not throw for a
            // missing file but returns a very early fixed time, so a missing config file leaves
            // the executable's time.
            if (GetInstallDateTime() > updateTime)
            {
                updateTime = GetInstallDateTime();
            }
            return updateTime;
        }

        /// <summary>
        /// 取安装时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetInstallDateTime()
        {
            string path = ScreenRecorderPlus.EasyPay.Configs.PaymentConfig.newConfigPath;
            // The creation time of the payment config file is taken as the install time.
            return System.IO.File.GetCreationTime(path);
        }

        /// <summary>
        /// 获取描述信息
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static String GetDescription(ScreenRecorderPlus.EasyPay.Classes.TorlaVex.PayServicesPlatform platform)
        {
            string name = platform.ToString();
            // platform must be a single named member. Otherwise ToString gives a name with no
            // matching field, and GetField returns null.
            object[] attributes = platform.GetType()
            .GetField(name)
            .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            // Only the first DescriptionAttribute counts, and inherited attributes are not
            // searched; a member without one returns its own name, so a member X with no
            // description gives "X".
            if (attributes == null || attributes.Length == 0)
            {
                return name;
            }
            else
            {

                System.ComponentModel.DescriptionAttribute attribute = (System.ComponentModel.DescriptionAttribute)attributes[0];
                return attribute.Description;
            }
        }


        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static string GetTimeStamp()
        {
            // Counts seconds from the epoch built here to the local clock time; because
            // DateTime.Now is local, the count includes the machine's UTC offset. Convert.ToInt64
            // rounds to nearest with ties to even, so 10.5 seconds gives "10" and 11.5 gives "12".
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// 获取电脑内网IP地址
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetInternalIP()
        {
            // Returns the first IPv4 unicast address in enumeration order and skips IPv6
            // addresses. Adapter status and type are not checked, so the result depends only on
            // which adapter the system lists first.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                foreach (var unicastAddress in adapterProperties.UnicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        return unicastAddress.Address;
                }
            }
            // Returned when no adapter has an IPv4 address, so callers must handle null.
            return null;
        }

        /// <summary>
        /// 获取签名
        /// </summary>
        /// <returns></returns>
        public static string GetSign(string noncestr, string timestamp, string key)
        {
            // Example: noncestr "ab", timestamp "100" and key k give
            // "noncestr=ab&timestamp=100&key=k". Its MD5 is returned as uppercase hex.
            return GetMD5WithString("noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + key).ToUpper();
        }

        /// <summary>
        /// 字符串级md5加密
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string GetMD5WithString(string source)
        {
            // Hashes the UTF-8 bytes of source; a null source throws from Encoding.GetBytes.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] toData = Encoding.UTF8.GetBytes(source);
            byte[] md5Data = md5.ComputeHash(toData, 0, toData.Length);
            md5.Clear();

            string destString = string.Empty;
            for (int i = 0; i < md5Data.Length; i++)
            {
                // Each byte becomes lowercase hex padded to two digits: byte 10 gives "a" and then
                // "0a". Without the pad, digests would have varying lengths.
                destString += System.Convert.ToString(md5Data[i], 16).PadLeft(2, '0');
            }
            // Sixteen bytes at two digits each already make 32 characters, so this pad never
            // changes the result.
            destString = destString.PadLeft(32, '0');
            return destString;
        }

        /// <summary>
        /// 操作http请求
        /// </summary>
        /// <param name="url">服务器地址</param>
        /// <param name="data">请求数据</param>
        /// <returns></returns>
        public static string SendHttpRequest(string url, string data, string contentType)
        {
            System.IO.StreamReader stream = null;
            try
            {
                // The as cast gives null for a non-HTTP request such as a file URL, and the next
                // line then throws a NullReferenceException, which is not a WebException and
                // reaches the caller unchanged.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //配置
                request.CookieContainer = new CookieContainer();
                // A new CookieContainer per call keeps cookies only across this request and its
                // redirects; KeepAlive false closes the connection after the response.
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = contentType;

                //处理提交http数据
                byte[] bytedata = Encoding.UTF8.GetBytes(data);

                //配置http头部
                request.ContentLength = bytedata.Length;
                // ContentLength has to be set before GetRequestStream, and exactly that many bytes
                // are written.
                System.IO.Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytedata, 0, bytedata.Length);
                requestStream.Close();

                //获取响应结果
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The response body is decoded as UTF-8 whatever charset the server declares.
                stream = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8);

                //响应读取
                string responseText = stream.ReadToEnd();
                // The reader is closed again in finally; a second Close on a StreamReader has no
                // further effect.
                stream.Close();
                return responseText;
            }
            catch (WebException e)
            {
                //错误信息获取
                string errorBody="";
                // Without a response (timeout, name lookup, refused connection) the network error
                // itself goes to the caller.
                if (e.Response == null) throw;
                // An HTTP error status that carries a response, such as 404 or 500, lands here.
                // Its body text becomes the message of a plain Exception, so the status code and
                // the original WebException are not passed on.
                using (WebResponse res = e.Response)
                {
                    using (Stream s = res.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(s))
                        {
                            errorBody = reader.ReadToEnd();
                        }
                    }
                }
                throw new Exception(errorBody);
            }
            finally
            {
                // Closes the reader when an exception is thrown after it was created.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
    }
}
