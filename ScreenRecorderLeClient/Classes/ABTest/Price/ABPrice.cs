/*
 * Downloads a remote price-test JSON file into a per-user file, then reads that file back and
 * publishes the settings for the current payment platform in EasyPayHelper.AbPriceDic.
 * ABPriceConfig starts the download. Whether the download succeeds or fails, downLoadOver reads
 * whatever local copy exists, so a copy saved earlier still applies. MatchChannel picks the entry
 * named after the platform and returns it only when that entry is switched on.
 */
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Timers;

namespace ScreenRecorderLeClient.Classes.ABTest.Price
{
    public class ABPrice
    {
        public static string url = "https://feedback.example/ScreenRecorderLLPrice-ABTest.json";
        public static string locationPath = PathUtils.CreatUserRoleFilePath("ScreenRecorderPrice-ABTest.json", "ABTest");
        private Random random = new Random();

        public void ABPriceConfig()
        {
            DownloadFile(url, locationPath);
        }

        public void DownloadFile(string url, string locationPath)
        {
            try
            {
                HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(url);
                using HttpWebResponse httpWebResponse = (HttpWebResponse)myReq.GetResponse();
                long totalBytes = httpWebResponse.ContentLength;
                using Stream s = httpWebResponse.GetResponseStream();
                // Collected in memory and written to the local file only once complete, so a
                // broken download leaves the copy saved before for the fallback below.
                using MemoryStream stream = new MemoryStream();
                long totalDownloadedByte = 0;
                byte[] by = new byte[1024];
                int readCount = s.Read(by, 0, by.Length);
                while (readCount > 0)
                {
                    totalDownloadedByte = readCount + totalDownloadedByte;
                    stream.Write(by, 0, readCount);
                    readCount = s.Read(by, 0, by.Length);
                }
                stream.Close();
                s.Close();
                // ToArray still works after a MemoryStream is closed, so the bytes read above are
                // all written here in one step.
                File.WriteAllBytes(locationPath, stream.ToArray());

                downLoadOver();
            }
            catch (Exception ex)
            {
                try
                {
                    // A failed request still reads the local file, so an older saved copy keeps
                    // working when the download fails.
                    downLoadOver();
                }
                catch (Exception ex2)
                {
                    
                }
            }
        }


        /// <summary>
        /// 下载完毕 abTesting 使用配置文件
        /// </summary>
        public void downLoadOver()
        {
            try
            {
                string versionConfig = "";
                if (File.Exists(locationPath))
                {
                    // With no file the text stays empty; JSON.NET then returns null, ContainsKey
                    // throws, and MatchChannel returns null.
                    versionConfig = File.ReadAllText(locationPath);
                }

                // The dictionary is replaced on every call and becomes null when no enabled entry
                // matches.
                EasyPayHelper.AbPriceDic = MatchChannel(versionConfig);
            }
            catch (Exception ex)
            {
            }
        }


        public Dictionary<string, object> MatchChannel(string textContent)
        {
            try
            {
                var json_channel = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
                var channel = PaymentConfig.ServicesPlatform.ToString();
                // When AbEvritraVIPPrice is "b", platform name P is looked up as "P_b", so each
                // test group reads its own entry.
                if ("b".Equals(EasyPayHelper.AbEvritraVIPPrice))
                {
                    channel = channel + "_b";
                }
                if (json_channel.ContainsKey(channel))
                {

                    json_channel.TryGetValue(channel, out object value);
                    // The value is a JSON token, so a serialize and deserialize round trip turns
                    // it into a plain string-keyed dictionary.
                    var dic_channel = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(value));
                    // Only the JSON string "1" passes; a number 1 is not a string, so the cast
                    // gives null, Equals throws, and the catch returns null.
                    if (dic_channel.ContainsKey("isOpen")
                          && (dic_channel["isOpen"] as string).Equals("1")
                    )
                    {
                        return dic_channel;
                    }
                }
                
                return null;
            }
            catch (Exception)
            {
                return null;
                
            }
           
        }

    }


}
