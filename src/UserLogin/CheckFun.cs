/*
 * Keeps a one-line login record in LoginStr.txt, inside a "user" folder next to the assembly's
 * directory, and checks that record against a remote service. CheckState reads the record and
 * posts its first field together with md5pinjie's hash. If the service echoes the hash and returns
 * code 1, 2 or 3, CheckState rewrites the record and passes it to LoginSession. If the hash does
 * not match, or the stored record cannot be parsed, the file is emptied. Subscriber gates paid
 * features on the session's fields, and the cache helpers share one fixed key.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Net;
using System.Collections.Specialized;

namespace MELROLOR.UserLogin
{
    public static partial class CheckFun
    {
        private static string CheckUserFile()
        {
            string dircFile = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName + @"\user\";
            if (!Directory.Exists(dircFile))
                Directory.CreateDirectory(dircFile);
            return dircFile;
        }
        //读取用户验证数据
        public static string ReadUserFile()
        {
            const string filename = "LoginStr.txt";
            string userFile = CheckUserFile();
            try
            {
                // OpenOrCreate creates the file when it is absent, so on a first run ReadLine
                // returns null rather than "". Any IO failure returns "" instead, so callers must
                // test for both.
                using (FileStream userFs = new FileStream(userFile + filename, FileMode.OpenOrCreate))
                {
                    StreamReader reader = new StreamReader(userFs, Encoding.Default);
                    string result = reader.ReadLine();
                    reader.Close();
                    userFs.Close();
                    return result;
                }
            }
            catch
            {
                return "";
            }
        }
        //清空本地文件
        public static void ClearUserFile()
        {
            const string filename = "LoginStr.txt";
            string userFile = CheckUserFile();
            try
            {
                // The file is kept but emptied, so WriteUserFile's existence check still passes on
                // the next login.
                System.IO.File.WriteAllText(userFile + filename, string.Empty);     //再次登录时，会在第一行重写，所以不再需要 reader.DiscardBufferedData();
            }
            catch
            { }
        }
        //写用户验证数据
        public static bool WriteUserFile(string userInfo)
        {
            const string filename = "LoginStr.txt";
            string userFile = CheckUserFile();
            // Only an existing file is rewritten; the read and clear methods are what create it.
            if (!File.Exists(userFile + filename))
            {
                return false;
            }
            try
            {
                // Truncate discards the previous record, so the file holds only the new line.
                using (FileStream userFs = new FileStream(userFile + filename, FileMode.Truncate, FileAccess.Write))
                {
                    StreamWriter writer = new StreamWriter(userFs);
                    // A space is added after userInfo, so the stored line ends with a trailing
                    // space.
                    writer.WriteLine(userInfo + " "); //添加一行对结果数据的分析
                    writer.Close();
                    userFs.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        //MD5加密
        public static string MD5(string info)
        {
            //将字符编码为一个字节序列
            byte[] bytes = Encoding.Default.GetBytes(info);
            // The text is encoded with Encoding.Default, so non-ASCII input hashes differently
            // under different system code pages.
            try
            {
                //计算指定字节数组的哈希值
                byte[] md5Val = new MD5CryptoServiceProvider().ComputeHash(bytes);
                string pwd = "";
                foreach (byte item in md5Val)
                {
                    // Bytes below 16 get a leading zero, so the 16-byte hash becomes 32 lowercase
                    // hex digits. For example, 0x0A gives "0a" and 0xAB gives "ab".
                    if (item < 16)
                    {
                        pwd = pwd + "0" + item.ToString("x");
                    }
                    else
                    {
                        pwd += item.ToString("x");
                    }
                }
                return pwd;
            }
            catch
            {
                throw;
            }
        }
        //设置缓存
        public static void SetCache(UserInfoStr info)
        {
            // Insert replaces any earlier entry; GetCache and RemoveCache read the same key.
            HttpRuntime.Cache.Insert("XSTK_dorneria", info);
        }
        public static UserInfoStr GetCache()
        {
            Cache cache = HttpRuntime.Cache;
            if (cache != null)
            {
                if (cache["XSTK_dorneria"] != null)
                {
                    // The as cast yields null if the stored object is not a UserInfoStr.
                    UserInfoStr pos = cache["XSTK_dorneria"] as UserInfoStr;
                    return pos;
                }
            }
            return null;
        }
        public static void RemoveCache()
        {
            Cache cache = HttpRuntime.Cache;
            if (cache != null)
            {
                if (cache["XSTK_dorneria"] != null)
                {
                    cache.Remove("XSTK_dorneria");
                }
            }
        }
        /// <summary>
        /// Posts openid and checkStr as form fields and splits the reply on '|' into echo|code or
        /// echo|code|stopTime. The code is returned only when the echo equals md5F. On a mismatch,
        /// the login file is cleared and -1 returned. For example, a reply "&lt;md5F&gt;|1|X"
        /// returns 1 with stopTime X.
        /// </summary>
        private static int WebPost(string WeChat_openid, string md5F, out string stopTime)
        {
            // Sets TLS 1.2 for the whole process before the HTTPS request.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;  //HTTPS链接配置
            WebClientPro wc = new WebClientPro(10000);
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("openid", WeChat_openid);
            nvc.Add("checkStr", md5F);
            // stopTime keeps this preset unless the reply has a third field.
            stopTime = "608310704000";
            try
            {
                byte[] postResult = wc.UploadValues("https://www.hole-portal.example/user/check_xstk.php", "POST", nvc);
                string[] str = Encoding.UTF8.GetString(postResult).Split('|');
                string res = str[0];
                //这里要根据返回的对象解析判断首先登陆是否成功
                int fileType = int.Parse(str[1]);
                if (res == md5F)
                {
                    if (str.Count() == 3)
                        stopTime = str[2];
                    return fileType;
                }
                else
                {
                    ClearUserFile();
                    return -1;
                }
            }
            catch
            {
                // Any network or parsing failure shows this message and returns -1.
                System.Windows.Forms.MessageBox.Show("信手调孔网络连接失败!");
                return -1;
            }
        }
        public static void CheckState()
        {
            string stopTime;
            string writeStr = "";
            string Logins = ReadUserFile();
            // A record is only processed if it contains '|' and its first field contains "o-n".
            if (Logins != null && Logins != "" && Logins.Contains('|'))
            {
                string[] tmpStr = Logins.Split('|');
                if (!tmpStr[0].Contains("o-n")) return;
                try
                {
                    string openid = tmpStr[0];
                    string headurl = tmpStr[1];
                    string nickname = tmpStr[2];
                    // The result is discarded; the call only checks that a fourth field exists and
                    // is an integer. A missing field or non-integer throws, and the catch empties
                    // the file.
                    int.Parse(tmpStr[3]);

                    // The stored fourth field is replaced by the server's code t.
                    int t = WebPost(openid, md5pinjie(), out stopTime);
                    if (t == 1)
                    {
                        // Code 1 also stores stopTime as a fifth field, while codes 2 and 3 store
                        // four fields.
                        writeStr = string.Format("{0}|{1}|{2}|{3}|{4}", openid, headurl, nickname, t, stopTime);
                        WriteUserFile(writeStr);
                    }
                    else if (t == 2 || t == 3)
                    {
                        writeStr = string.Format("{0}|{1}|{2}|{3}", openid, headurl, nickname, t);
                        WriteUserFile(writeStr);
                    }
                }
                catch (Exception)
                {
                    ClearUserFile();
                }
            }
            // The session is updated only when code 1, 2 or 3 produced a new record; -1 and any
            // other code leave it untouched.
            if (writeStr == "") return;
            LoginSession.Instance.SetUserInfo(writeStr);
        }
        public static string md5pinjie()
        {
            // The server must echo this exact hash of GetCPUID's result, "xstk" and
            // GetDiskSerialNumber's result, concatenated in that order.
            string cpu = GetCPUID();
            string dis = GetDiskSerialNumber();
            return MD5(cpu + "xstk" + dis);

        }
        //权限操作，账户未订阅者依然可以使用基础功能
        public static bool Subscriber()
        {

            // Logged-out users get a prompt and false before any field is checked.
            if (!LoginSession.Instance.IsLoggedIn)
            {
                System.Windows.Forms.MessageBox.Show("请先微信扫码登录", "注意", System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }
            else
            {
                UserInfoStr ie = LoginSession.Instance.UserInfo;
                // Access needs NailGallery 1 or 2, or XSTK 3; any other combination prompts for
                // payment.
                if (ie.NailGallery == 1 || ie.NailGallery == 2 || ie.XSTK == 3 )
                    return true;//可以执行相关操作
                else
                {
                    System.Windows.Forms.MessageBox.Show("请先付费授权", "注意", System.Windows.Forms.MessageBoxButtons.OK);
                    return false;
                }
            }
        }
    }
}
