/*
 * Assigns this client to A/B test groups and publishes them. ABRouleConfig downloads the test
 * configuration JSON to a per-user path. downLoadOver then parses it and stores one group letter
 * per test in static properties of EasyPayHelper. On the TorritixZh payment platform it also
 * builds the active-offer model and calls SureDelegate and PriceDelegate. For each test,
 * analyticalData picks out that test's JSON section, and roleAssignments either reuses a group
 * saved in a per-test text file or draws one by weight in configeRoluTraffic, then saves it.
 * GetUserRole and HeaderDic later read those saved groups and parse the bundled JSON when none is
 * saved yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ScreenRecorderLeClient.Classes.NetPowHelp;
using System.Net;
using System.IO;
using ScreenRecorderPlus.EasyPay;
using System.Windows;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderLeClient.Classes.ABTest
{
    public class ABTest
    {
        //全部AB实验的方法毫参数
        public ActiveDelegate SureDelegate { get; set; }

        /// <summary>
        /// Called with the parsed active-offer model, and only when its ActiveOpen is true.
        /// </summary>
        public delegate void ActiveDelegate(ABActiveModel activeModel);

        //价格 实验
        public VipPriceDelegate PriceDelegate { get; set; }

        /// <summary>
        /// Receives the group letter of the VIP price test (abEvritraVIPPrice) once the
        /// configuration has been parsed.
        /// </summary>
        public delegate void VipPriceDelegate(string abVipPriceRole);

        //全部AB实验的文件名
        public string[] TestNameArray
        {
            get
            {
                // HeaderDic appends .txt to each name to get that test's role file name, and uses
                // the bare name as the header key. A new array is built on every read.
                return new string[] { "ABTestUserRole", "ABTestShowTrip", "ABEvritraLimit", "ABEvritraVIPPrice" };
            }
        }

        public static string url = "http://feedback.example/ScreenRecorderLeClient-ABTest.json";

        /// <summary>
        /// Per-user location of the downloaded configuration, computed once when the class is first
        /// used. DownloadFile overwrites it, and both downLoadOver and the failure fallback read
        /// it.
        /// </summary>
        public static string locationPath = PathUtils.CreatUserRoleFilePath("ScreenRecorderLeClient-ABTest.json", "ABTest");

        public static string userRoleFileName = "ABTestUserRole.txt";

        public static string userShowTripFileName = "ABTestShowTrip.txt";

        public static String userOnceLimitFileName = "ABTestOnceLimit.txt";

        public static String userEvritraLimitFileName = "ABEvritraLimit.txt";

        public static String userEvritraVIPPriceFileName = "ABEvritraVIPPrice.txt";

        /// <summary>
        /// Each test's chosen group is saved in its own text file under this folder, so a user
        /// keeps the same group across runs.
        /// </summary>
        public static String userRoleFoderName = "ABTestRoleFile";

        public void ABRouleConfig()
        {
            // The request is synchronous, so the calling thread waits here until the download and
            // parsing are done or have failed.
            DownloadFile(url, locationPath);
        }

        /// <summary>
        /// The local file is replaced only once the whole file has arrived, and downLoadOver runs
        /// after that; a broken download leaves the last good copy for the fallback below.
        /// </summary>
        public void DownloadFile(string url, string locationPath)
        {
            //locationPath:下载到的文件位置
            try
            {
                //请求下载文件
                using HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse();

                long totalLength = response.ContentLength;//文件流的总大小

                //获取响应流
                using Stream stream = response.GetResponseStream();

                // Collected in memory and written to the local file once complete.
                using MemoryStream memoryStream = new MemoryStream();

                long size = 0;//已经下载的文件大小
                // Copies the response in 1 KB chunks; Read returns 0 only at the end of the
                // stream, which ends the loop.
                byte[] bArr = new byte[1024];
                int readCount = stream.Read(bArr, 0, bArr.Length);
                while (readCount > 0)
                {
                    size = readCount + size;

                    //size表示已经下载的字节大小

                    memoryStream.Write(bArr, 0, readCount);
                    readCount = stream.Read(bArr, 0, bArr.Length);
                }
                memoryStream.Close();
                stream.Close();
                // ToArray still works after a MemoryStream is closed, so the whole body is written
                // here in one step, replacing any older copy.
                File.WriteAllBytes(locationPath, memoryStream.ToArray());
                // Parsing must follow the write, because downLoadOver reads the configuration back
                // from locationPath rather than from memory.
                downLoadOver();

            }
            catch (Exception e)
            {
                // Fallback when the download fails: reads the last saved copy and sets only the
                // user role and VIP price groups. AbRecordTrip is forced to a and ABEvritraLimit
                // is left unset.
                try
                {
                    // If no local copy exists, this throws and the inner catch skips every
                    // assignment, leaving the EasyPayHelper values as they were.
                    string textContent = File.ReadAllText(locationPath);
                    EasyPayHelper.UsetRole = analyticalData(textContent, userRoleFileName, "abUserRole");

                    EasyPayHelper.AbRecordTrip = "a";

                    EasyPayHelper.AbEvritraVIPPrice = analyticalData(textContent, userEvritraVIPPriceFileName, "abEvritraVIPPrice");
                    //确认按钮 实验
                    if (EasyPayHelper.UsetRole.Equals("b") && PaymentConfig.ServicesPlatform == ScreenRecorderPlus.EasyPay.Classes.TorlaVex.PayServicesPlatform.TorritixZh)
                    {
                        // Reached only for role b on TorritixZh, whereas downLoadOver calls the
                        // delegates regardless of role.
                        try
                        {
                            ABActiveModel activeModel = ABActiveModel.InitWithData(textContent);
                            EasyPayHelper.ActiveModel = activeModel;
                            if (activeModel.ActiveOpen == true)
                            {
                                SureDelegate?.Invoke(activeModel);
                            }

                            PriceDelegate?.Invoke(EasyPayHelper.AbEvritraVIPPrice);
                        }
                        catch(Exception){ }
                       
                    }
                }
                catch (Exception)
                {

                }
                Console.WriteLine(e.Message);
            }

        }

        public void downLoadOver()
        {
            string content = "";

            // After a completed download the file exists; otherwise the bundled copy under the
            // application folder is read. If that read also fails, parsing fails below and each
            // test gets its default.
            if (File.Exists(locationPath))
            {
                //下载成功，读取文件
                content = File.ReadAllText(locationPath);
            }
            else
            {
                //下载失败，使用本地文件解析
                try
                {
                    content = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ABTest\\ScreenRecorderLeClient-ABTest.json", Encoding.UTF8);
                }
                catch (Exception) { }

            }

            // Each test is parsed separately from the same content. The file name and keyword
            // passed in must be the pair analyticalData expects, or that test's default comes
            // back.
            EasyPayHelper.UsetRole = analyticalData(content, userRoleFileName, "abUserRole");

            EasyPayHelper.AbRecordTrip = analyticalData(content, userShowTripFileName, "abRecordTrip");

            EasyPayHelper.ABEvritraLimit = analyticalData(content, userEvritraLimitFileName, "abEvritraLimit");

            EasyPayHelper.AbEvritraVIPPrice = analyticalData(content, userEvritraVIPPriceFileName, "abEvritraVIPPrice");
            //确认按钮 实验
            if (PaymentConfig.ServicesPlatform == ScreenRecorderPlus.EasyPay.Classes.TorlaVex.PayServicesPlatform.TorritixZh)
            {
                try
                {
                    // A failure while building the model or inside either delegate is swallowed,
                    // so a bad active section leaves the group values set above untouched.
                    ABActiveModel activeModel = ABActiveModel.InitWithData(content);

                    EasyPayHelper.ActiveModel = activeModel;
                    if ( activeModel.ActiveOpen == true)
                    {
                        SureDelegate?.Invoke(activeModel);
                    }

                    // Called whether or not the active offer is open.
                    PriceDelegate?.Invoke(EasyPayHelper.AbEvritraVIPPrice);
                }
                catch (Exception) { }

            }
            
        }

        /// <summary>
        /// 解析配置文件
        /// </summary>
        /// <param name="textContent">配置文件字符串</param>
        /// <param name="fileName">文件名</param>
        /// <param name="keyWord">实验名字段</param>
        public string analyticalData(string textContent, string fileName, string keyWord)
        {
            //defoult user role
            string userRole = "b";

            //defoult show lottery time
            if (keyWord.Equals("abRecordTrip"))
            {
                userRole = "a";
            }
            if (keyWord.Equals("abEvritraLimit"))
            {
                userRole = "a";
            }
            if (keyWord.Equals("abEvritraVIPPrice"))
            {
                userRole = "a";
            }

            // A/B run file
            string fileNameStr = userRoleFileName;
            //defoult show lottery time
            if (keyWord.Equals("abRecordTrip"))
            {
                fileNameStr = userShowTripFileName;
            }
            if (keyWord.Equals("abEvritraLimit"))
            {
                fileNameStr = userEvritraLimitFileName;
            }
            if (keyWord.Equals("abEvritraVIPPrice"))
            {
                fileNameStr = userEvritraVIPPriceFileName;
            }

            try
            {
                // Json.NET gives string keys, so the string keyWord matches them as objects. The
                // section is used only when fileName is the role file tied to keyWord, e.g.
                // abRecordTrip with ABTestShowTrip.txt. Its value is a JSON object, so it is
                // serialized back to text and read again as ABTestModel.
                Dictionary<object, object> configDic = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
                if (configDic.ContainsKey(keyWord) && fileName.Equals(fileNameStr) == true)//开启了实验文件
                {
                    object testConfig;
                    configDic.TryGetValue(keyWord, out testConfig);
                    ABTestModel model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(testConfig));//reads tags into model
                    userRole = roleAssignments(model, fileName, keyWord);
                }
            }
            catch (Exception)
            {
                // Any failure here gives each test its default: b for the user role, a for the
                // others.
                userRole = "b";
                if (keyWord.Equals("abRecordTrip") || keyWord.Equals("abEvritraLimit") || keyWord.Equals("abEvritraVIPPrice"))
                {
                    userRole = "a";
                }
            }
            return userRole;
        }

        /// <summary>
        /// One generator per ABTest instance. GetUserRole and HeaderDic create a new instance on
        /// each call, so draws made through them use a fresh Random.
        /// </summary>
        private Random random = new Random();

        /// <summary>
        /// 配置流量分配规则
        /// </summary>
        /// <param name="model"></param>
        public string roleAssignments(ABTestModel model, string fileName, string keyWord)
        {
            //defoult user role
            string userRole = "b";
            // A/B run file
            string fileNameStr = userRoleFileName;
            //defoult show lottery time
            if (keyWord.Equals("abRecordTrip"))
            {
                userRole = "a";
                fileNameStr = userShowTripFileName;
            }
            if (keyWord.Equals("abEvritraLimit"))
            {
                userRole = "a";
                fileNameStr = userEvritraLimitFileName;
            }
            if (keyWord.Equals("abEvritraVIPPrice"))
            {
                userRole = "a";
                fileNameStr = userEvritraVIPPriceFileName;
            }

            //实验开启
            if (model.isOpen == "1")
            {
                // A saved group wins over a new draw, so while the test is open a user stays in
                // the group first chosen.
                string filePath = PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName);

                if (File.Exists(filePath))
                { // 读取本地实验角色配置
                    userRole = File.ReadAllText(filePath);
                }
                else
                { //无角色配置
                    // No saved group yet, so a weighted draw decides; the null-or-empty check
                    // keeps the test's default if the draw yields nothing usable.
                    string config = configeRoluTraffic(model);// 配置流量分配规则
                    if (string.IsNullOrEmpty(config))
                    {
                        userRole = "b";
                        if (keyWord.Equals("abRecordTrip"))
                        {
                            userRole = "a";
                        }
                        if (keyWord.Equals("abEvritraLimit"))
                        {
                            userRole = "a";
                        }
                        if (keyWord.Equals("abEvritraVIPPrice"))
                        {
                            userRole = "a";
                        }
                    }
                    else
                    {
                        userRole = config;
                    }
                }
            }
            else
            { //实验未开启
                // A closed test gives no draw and no file read, only the default: b for the user
                // role, a for the other tests.
                userRole = "b";
                if (keyWord.Equals("abRecordTrip"))
                {
                    userRole = "a";
                }
                if (keyWord.Equals("abEvritraLimit"))
                {
                    userRole = "a";
                }
                if (keyWord.Equals("abEvritraVIPPrice"))//价格 页面显示位置
                {
                    userRole = "a";
                }
            }

            // The user-role test is set to b whatever was read or drawn. Since b is one character,
            // the check below never replaces it, so b is what gets saved for that test.
            if (keyWord.Equals("abUserRole"))
            {
                //默认版本
                userRole = "b";
            }

            // make sure the return of role can be used
            if (string.IsNullOrEmpty(userRole) == false && userRole.Length > 1)
            {
                // A value longer than one character, such as a saved file holding more text, is
                // not taken as a group and is replaced by a fresh weighted draw. An empty value is
                // not redrawn and is saved as it is.
                string config = configeRoluTraffic(model);
                if (string.IsNullOrEmpty(config))
                {
                    userRole = "b";
                    if (keyWord.Equals("abRecordTrip"))
                    {
                        userRole = "a";
                    }
                    if (keyWord.Equals("abEvritraLimit"))
                    {
                        userRole = "a";
                    }
                    if (keyWord.Equals("abEvritraVIPPrice"))
                    {
                        userRole = "a";
                    }
                }
                else
                {
                    userRole = config;
                }
            }

            // write role into file
            PathUtils.TxtFileOverwrite(PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName), userRole);
            // The returned group is the one just passed to TxtFileOverwrite, even when it was only
            // read back from that same file.
            return userRole;
        }

        /// <summary>
        /// 按比例配置群体
        /// </summary>
        /// <param name="model"></param>
        public string configeRoluTraffic(ABTestModel model)
        {
            // b is returned when there are no entries, when the weights sum to 0 (Next(0, 0) gives
            // 0 and no running total exceeds it), or when anything throws, such as a negative
            // total or an empty entry.
            string role = "b";
            try
            {
                if (model.ab_config != null && model.ab_config.Count > 0)
                {
                    // Each weight is scaled by 100 and rounded, so shares are resolved to
                    // hundredths. Only the first key/value pair of each entry is used, the key
                    // being the group name.
                    int roleMax = 0;//总比值
                    foreach (Dictionary<string, string> dic in model.ab_config)
                    {
                        float f = PathUtils.StrToFloat(dic.First().Value) * 100;
                        roleMax += (int)Math.Round(f, 0);

                    }

                    //生成随机数
                    int randomRole = random.Next(0, roleMax);
                    // Example: with weights read as 0.3 for a and 0.7 for b, roleMax is 30+70=100
                    // and randomRole is 0..99. A draw of 45 passes a at 30 and stops at b at 100;
                    // draws 0..29 give a.
                    int currentRole = 0;
                    foreach (Dictionary<string, string> dic in model.ab_config)
                    {
                        float f = PathUtils.StrToFloat(dic.First().Value) * 100;
                        currentRole += (int)Math.Round(f, 0);
                        if (currentRole > randomRole)
                        {
                            role = dic.First().Key;
                            return role;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return role;
        }

        /// <summary>
        /// 取名称时角色时 需要从新判断一遍
        /// </summary>
        /// <param name="filePath">点击文件</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public string NoRoleAssigned(string filePath, string fileName)
        {
            // Returns the saved group when its file has text. Otherwise it parses the bundled
            // configuration in the application folder, not the downloaded copy; if the test's
            // section is present, that parse writes a new group file through roleAssignments.
            string userRole = "";
            try
            {
                if (File.Exists(filePath))
                { //再次读取本地实验角色配置
                    userRole = File.ReadAllText(filePath);
                }

                //本地未读取到角色数据
                if (string.IsNullOrEmpty(userRole))
                {
                    //下载失败，使用本地文件解析
                    string content = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ABTest\\ScreenRecorderLeClient-ABTest.json", Encoding.UTF8);

                    // Parsed as the test the file belongs to, so each test gets its own group or
                    // default.
                    string keyWord = fileName == userShowTripFileName ? "abRecordTrip" : fileName == userEvritraLimitFileName ? "abEvritraLimit"
                        : fileName == userEvritraVIPPriceFileName ? "abEvritraVIPPrice" : "abUserRole";
                    userRole = analyticalData(content, fileName, keyWord);
                }
            }
            catch (Exception)
            {
                // Reached when the bundled file is missing or unreadable, which gives b for every
                // test, including those whose default elsewhere is a.
                userRole = "b";
                return userRole;
            }

            return userRole;
        }

        /// <summary>
        /// Static entry point that needs no configured instance; the new instance has no delegates
        /// set, so no callbacks run.
        /// </summary>
        public static string GetUserRole(string fileName)
        {
            try
            {
                ABTest abTest = new ABTest();
                string filePath = PathUtils.CreatUserRoleFilePath(fileName,userRoleFoderName);
                return abTest.NoRoleAssigned(filePath, fileName);
            }
            catch (Exception)
            {
                return "b";
            }
        }

        /// <summary>
        /// 支持数据采集的方法
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetLocationABRole(string fileName)
        {
            return GetUserRole(fileName);
        }

        public static Dictionary<string, string> HeaderDic()
        {
            ABTest abTest = new ABTest();
            Dictionary<string, string> dic = new Dictionary<string, string>();

            foreach (string str in abTest.TestNameArray)
            {
                // A name plus .txt matches its role file name, e.g. ABTestUserRole gives
                // ABTestUserRole.txt.
                string fileName = str + ".txt";


                //判断 ABTest 文件是否下载完成
                if (string.IsNullOrEmpty(ABTest.GetLocationABRole(fileName)))
                {
                    // An empty group stops the loop: later tests are left out of the result, and
                    // names already added stay.
                    break;
                }

                //判断文件是否是角色文件
                if (str.Equals("abTest"))
                {
                    fileName = userRoleFileName;
                }
                // The group is looked up a second time; the first lookup may have just written the
                // role file, and this call can read it back.
                dic.Add(str, ABTest.GetLocationABRole(fileName));
            }
            return dic;
        }


        #region --- --- 处理选择题

        /// <summary>
        ///  按压 页面显示时长 实验
        /// </summary>
        /// <param name="textStr"></param>
        public static void HandelActiveDate(string textStr)
        { }


        #endregion
    }
}
