/*
 * Helper routines for a memoQ machine-translation add-in: reading and writing text files, mapping
 * memoQ language codes to engine codes from a JSON settings file, cutting lists into batches, and
 * sending segment batches to three translation back ends. The three mt_ methods share one shape.
 * Each takes rows whose element 1 is source text, sends all sources in one request on a
 * thread-pool task, and writes results into element 2 of the same rows only when the result count
 * matches the source count. mt_Baidu signs its request with EncryptString. mt_Tencent signs
 * through TencentBuildHeaders, which chains SHA256Hex and HmacSHA256. The static constructor fills
 * the version and engine-list fields once.
 */
using MemoQ.Addins.Common;
using MemoQ.MTInterfaces;
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Reflection;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DradeDor
{

    class Common
    {
        /// <summary>
        /// Kept only so the static constructor can locate the assembly file and read its version
        /// resource.
        /// </summary>
        private static System.Reflection.Assembly assembly;
        private static FileVersionInfo fileVersionInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string getFileContent(string file)
        {
            // Reads the whole file as one string; the reader detects the encoding and falls back
            // to UTF-8. A missing file throws FileNotFoundException to the caller.
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            fs.Close();
            return fileContent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void createFile(string file, string content)
        {
            // Creates or overwrites the file and writes the content as UTF-8. If Write throws, the
            // writer is left open because there is no using block.
            StreamWriter sw = new StreamWriter(file);
            sw.Write(content);
            sw.Close();
        }

        /// <summary>
        /// Product version string taken from the executing assembly's file version info, for
        /// example whatever ProductVersion the build stamped.
        /// </summary>
        public static readonly string productversion;
        /// <summary>
        /// Engine names the add-in offers; the static constructor seeds it with the single entry
        /// "Google".
        /// </summary>
        public static readonly List<string> enginelist;
        static Common()
        {
            assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The assembly Location must point to a file on disk, or GetVersionInfo has nothing to
            // read.
            fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            productversion = fileVersionInfo.ProductVersion;
            enginelist = new List<string>() { "Google" };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> getMTLanguageCode(string file, string engine, string inputsourcelang, string inputtargetlang)
        {
            List<string> mtlanguagecode = new List<string>();
            string sourcelang = "";
            string targetlang = "";

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;
            string filecontent = getFileContent(file);
            // The settings JSON must deserialize into Parse_Json with a Data array. Each entry
            // holds an Engine name and Setting rows that pair a MemoQ_Language_Code with the
            // engine's Language_Code.
            Parse_Json parsejson = serializer.Deserialize<Parse_Json>(filecontent);
            for (int i = 0; i < parsejson.Data.Length; i++)
            {
                // Engine names are compared case-insensitively, so "google" in the file matches
                // "Google". If several entries match, a later one overwrites any code an earlier
                // one found.
                if (parsejson.Data[i].Engine.ToLower() == engine.ToLower())
                {
                    for (int j = 0; j < parsejson.Data[i].Setting.Length; j++)
                    {
                        // Only the file's value is trimmed. The caller's code must match exactly,
                        // including case, so "eng" does not match "ENG".
                        if (inputsourcelang == parsejson.Data[i].Setting[j].MemoQ_Language_Code.Trim())
                        {
                            sourcelang = parsejson.Data[i].Setting[j].Language_Code.Trim();
                            // The first matching setting row wins; any duplicate rows for the same
                            // memoQ code are ignored.
                            break;
                        }
                    }
                    for (int j = 0; j < parsejson.Data[i].Setting.Length; j++)
                    {
                        if (inputtargetlang == parsejson.Data[i].Setting[j].MemoQ_Language_Code.Trim())
                        {
                            targetlang = parsejson.Data[i].Setting[j].Language_Code.Trim();
                            break;
                        }
                    }
                }
            }
            mtlanguagecode.Add(sourcelang);
            mtlanguagecode.Add(targetlang);

            return mtlanguagecode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<List<T>> splitList<T>(List<T> ls, int nSize)
        {
            List<List<T>> listArray = new List<List<T>>();
            for (int i = 0; i < ls.Count; i += nSize)
            {
                // Math.Min shortens the last chunk so that GetRange never reads past the end.
                listArray.Add(ls.GetRange(i, Math.Min(nSize, ls.Count - i)));
            }
            return listArray;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string getDictStringValue(Dictionary<string, string> dict, string key)
        {
            string val = "";
            if (dict.ContainsKey(key))
            {
                val = dict[key];
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int getDictIntValue(Dictionary<string, int> dict, string key)
        {
            int val = 0;
            if (dict.ContainsKey(key))
            {
                val = dict[key];
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int getDictIndex(Dictionary<string, int> dict, string key)
        {
            // Gives the key's position in the dictionary's enumeration order, or -1 when the key
            // is absent. Each call copies all keys, so the cost grows with the size of the
            // dictionary.
            int idx = Array.IndexOf(dict.Keys.ToArray(), key);
            return idx;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<string> httpGet(string Url, string postDataStr)
        {
            string retString = "";
            try
            {
                // The blocking HttpWebRequest calls run on a thread-pool task, so the calling
                // thread is not held while the request waits.
                await Task.Run(() =>
                {
                    if (Url != "" && postDataStr != "")
                    {
                        string url = Url + postDataStr;

                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        request.Method = "GET";
                        request.ContentType = "application/json; charset=UTF-8";
                        request.UserAgent = null;
                        request.Timeout = 6000;
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        Stream myResponseStream = response.GetResponseStream();
                        StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                        retString = myStreamReader.ReadToEnd();
                        myStreamReader.Close();
                        myResponseStream.Close();
                    }
                });
            }
            catch
            {
            }
            return retString;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string stripTags(string source)
        {
            return Regex.Replace(source, @"<[^>]+>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<List<List<string>>> mt_Jalridor(List<List<string>> inputlist, string sourcelang, string targetlang, string phone, string password, string useglossary)
        {
            List<string> sourcelist = new List<string>();
            List<string> targetlist = new List<string>();
            for (int i = 0; i < inputlist.Count; i++)
            {
                sourcelist.Add(inputlist[i][1]);
            }
            await Task.Run(() =>
            {
                Google_MT_Data data = new Google_MT_Data();
                // The q array is built in row order. The returned data array is mapped back by
                // index, so the server must answer in the same order.
                data.q = sourcelist.ToArray();
                data.source = sourcelang;
                data.target = targetlang;
                data.phone = phone;
                data.engine = "Google";
                data.useglossary = useglossary;
                data.password = password;
                // The JSON field names come from the Google_MT_Data property names, so renaming a
                // property changes what the server receives.
                data.leadingprompt = "";

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = Int32.MaxValue;
                string jsonDataStr = serializer.Serialize(data);

                // The base address comes from the JALRIDOR_SERVER environment variable when it is
                // set, otherwise from a built-in default, with "/mt_translate" appended. No
                // timeout is set here, so the default HttpWebRequest timeout applies.
                var request = WebRequest.Create((Environment.GetEnvironmentVariable("JALRIDOR_SERVER") ?? "http://203.0.113.10:9002") + "/mt_translate") as HttpWebRequest;
                request.ContentType = "application/json";
                request.Method = "POST";
                using (var streamWrite = new StreamWriter(request.GetRequestStream()))
                {
                    streamWrite.Write(jsonDataStr);
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader myStreamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                response.Close();

                MT_Return returnstr = serializer.Deserialize<MT_Return>(retString);
                if (returnstr.data != null)
                {
                    for (int i = 0; i < returnstr.data.Length; i++)
                    {
                        targetlist.Add(returnstr.data[i]);
                    }
                }
                // Results are written back only when exactly one translation came back per source.
                // If the counts differ or nothing came back, every row stays as it was.
                if (targetlist.Count == sourcelist.Count && targetlist.Count > 0)
                {
                    for (int i = 0; i < inputlist.Count; i++)
                    {
                        inputlist[i][2] = targetlist[i];
                    }
                }
            });
            return inputlist;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool checkUrlVisit(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
            }
            catch (WebException)
            {
                return false;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptString(string str)
        {
            MD5 md5 = MD5.Create();

            byte[] input = Encoding.UTF8.GetBytes(str);

            byte[] hash = md5.ComputeHash(input);

            StringBuilder sb = new StringBuilder();
            foreach (var item in hash)
            {
                // "x2" pads each byte to two lowercase hex digits, so a byte of 10 becomes "0a"
                // and the string always has twice as many characters as the digest has bytes.
                sb.Append(item.ToString("x2"));
            }
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<List<List<string>>> mt_Baidu(List<List<string>> inputlist, string sourcelang, string targetlang, string appid, string secretkey)
        {
            List<string> sourcelist = new List<string>();
            List<string> targetlist = new List<string>();
            string source = "";
            for (int i = 0; i < inputlist.Count; i++)
            {
                sourcelist.Add(inputlist[i][1]);
                // Newlines inside a segment are replaced by the "|baidu|" marker so that each
                // request line stays one segment. For example, the rows "a\nb" and "c" become
                // "a|baidu|b\nc", which gives two trans_result entries.
                source += inputlist[i][1].Replace("\n", "|baidu|") + "\n";
            }
            if (source.EndsWith("\n"))
            {
                // Drops only the final separator so that no empty last line is sent.
                source = source.Remove(source.Length - "\n".Length);
            }
            await Task.Run(() =>
            {
                if (source.Trim() != "" && appid != "" && secretkey != "" && sourcelang != "" && targetlang != "")
                {
                    Random random = new Random();
                    // A random salt in 0..99999. The server checks the sign against this exact
                    // salt, so both values must come from the same call.
                    string salt = random.Next(100000).ToString();
                    // The sign uses the raw, un-encoded query text. URL encoding is applied only
                    // afterwards, when the query string is built.
                    string sign = EncryptString(appid + source + salt + secretkey);

                    string url = "https://fanyi-api.baidu.com/api/trans/vip/translate";
                    // The whole query, including the newlines between segments, is URL-encoded so
                    // the GET stays one valid URL.
                    url += "?q=" + System.Web.HttpUtility.UrlEncode(source);
                    url += "&from=" + sourcelang;
                    url += "&to=" + targetlang;
                    url += "&appid=" + appid;
                    url += "&salt=" + salt;
                    url += "&sign=" + sign;

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.ContentType = "application/json; charset=UTF-8";
                    request.UserAgent = null;
                    request.Timeout = 6000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    string retString = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myResponseStream.Close();

                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;
                    Baidu_MT_Return baidu_MT_Return = serializer.Deserialize<Baidu_MT_Return>(retString);

                    if (baidu_MT_Return.trans_result != null)
                    {
                        foreach (Baidu_Response baidu_Response in baidu_MT_Return.trans_result)
                        {
                            // The reverse of the marker swap restores newlines inside each
                            // translated segment.
                            targetlist.Add(baidu_Response.dst.Replace("|baidu|", "\n"));
                        }
                    }

                    // trans_result entries are matched to rows by position, so a result count that
                    // differs from the row count discards the whole batch.
                    if (targetlist.Count == sourcelist.Count && targetlist.Count > 0)
                    {
                        for (int i = 0; i < inputlist.Count; i++)
                        {
                            inputlist[i][2] = targetlist[i];
                        }
                    }
                }

            });
            return inputlist;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<List<List<string>>> mt_Tencent(List<List<string>> inputlist, string sourcelang, string targetlang, string appid, string secretid, string secretkey)
        {
            List<string> sourcelist = new List<string>();
            List<string> targetlist = new List<string>();

            for (int i = 0; i < inputlist.Count; i++)
            {
                sourcelist.Add(inputlist[i][1]);
            }

            string service = "tmt";
            string endpoint = "tmt.tencentcloudapi.com";
            string region = "ap-beijing";
            string action = "TextTranslateBatch";
            string version = "2018-03-21";
            // The same UTC instant feeds both the signature date and the timestamp header, because
            // the server checks that they agree.
            DateTime date = DateTime.UtcNow;

            var tencent_MT_Multiple = new Tencent_MT_Multiple();
            tencent_MT_Multiple.SourceTextList = sourcelist.ToArray();
            tencent_MT_Multiple.Source = sourcelang;
            tencent_MT_Multiple.Target = targetlang;
            tencent_MT_Multiple.ProjectId = appid == "" ? 0 : int.Parse(appid);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;

            // The signature covers this exact payload string, so the same string must be written
            // to the request body; serializing it again could change the hash.
            string requestPayload = serializer.Serialize(tencent_MT_Multiple);

            var headers = TencentBuildHeaders(secretid, secretkey, service, endpoint, region, action, version, date, requestPayload);

            await Task.Run(() =>
            {
                if (appid != "" && secretid != "" && secretkey != "" && sourcelang != "" && targetlang != "")
                {
                    var request = WebRequest.Create("https://tmt.tencentcloudapi.com") as HttpWebRequest;
                    request.ContentType = "application/json; charset=utf-8";
                    // The Host header must equal the endpoint used in the signed canonical
                    // headers, or the signature will not verify.
                    request.Host = endpoint;
                    request.Method = "POST";
                    foreach (var kv in headers)
                    {
                        // Adds the Authorization and X-TC-* headers produced by
                        // TencentBuildHeaders.
                        request.Headers.Add(kv.Key, kv.Value);
                    }
                    using (var streamWrite = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWrite.Write(requestPayload);
                    }
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader myStreamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    string retString = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    response.Close();

                    MT_Return_Multiple returnstr = serializer.Deserialize<MT_Return_Multiple>(retString);
                    if (returnstr.Response.TargetTextList != null)
                    {
                        for (int i = 0; i < returnstr.Response.TargetTextList.Length; i++)
                        {
                            targetlist.Add(returnstr.Response.TargetTextList[i]);
                        }
                    }
                    // The first condition compares two lists of equal length, so only the
                    // translation count decides whether the rows are updated.
                    if (sourcelist.Count == inputlist.Count && sourcelist.Count == targetlist.Count)
                    {
                        for (int i = 0; i < inputlist.Count; i++)
                        {
                            inputlist[i][2] = targetlist[i];
                        }
                    }
                }
            });
            return inputlist;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SHA256Hex(string s)
        {
            using (SHA256 algo = SHA256.Create())
            {
                byte[] hashbytes = algo.ComputeHash(Encoding.UTF8.GetBytes(s));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hashbytes.Length; ++i)
                {
                    builder.Append(hashbytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] HmacSHA256(byte[] key, byte[] msg)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(key))
            {
                return hmac.ComputeHash(msg);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, string> TencentBuildHeaders(string secretid,
                             string secretkey,
                             string service,
                             string endpoint,
                             string region,
                             string action,
                             string version,
                             DateTime date,
                             string requestPayload)
        {
            // 时间处理, 获取世界时间日期
            string datestr = date.ToString("yyyy-MM-dd");
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Whole Unix seconds. The milliseconds are rounded, then integer division drops the
            // fraction, so 1500.6 ms becomes 1501 and then 1 second.
            long requestTimestamp = (long)Math.Round((date - startTime).TotalMilliseconds, MidpointRounding.AwayFromZero) / 1000;

            // ************* 步骤 1：拼接规范请求串 *************
            string algorithm = "TC3-HMAC-SHA256";
            string httpRequestMethod = "POST";
            string canonicalUri = "/";
            string canonicalQueryString = "";
            string contentType = "application/json; charset=utf-8";
            // The header names are lowercase and each line ends in "\n". With the joining "\n"
            // below, this leaves a blank line before signedHeaders, as the canonical form
            // requires.
            string canonicalHeaders = "content-type:" + contentType + "\nhost:" + endpoint + "\n";
            string signedHeaders = "content-type;host";
            string hashedRequestPayload = SHA256Hex(requestPayload);
            string canonicalRequest = httpRequestMethod + "\n" +
                                    canonicalUri + "\n" +
                                    canonicalQueryString + "\n" +
                                    canonicalHeaders + "\n" +
                                    signedHeaders + "\n" +
                                    hashedRequestPayload;

            // ************* 步骤 2：拼接待签名字符串 *************
            string credentialScope = datestr + "/" + service + "/" + "tc3_request";

            string hashedCanonicalRequest = SHA256Hex(canonicalRequest);
            string StringToSign = algorithm + "\n" + requestTimestamp + "\n" + credentialScope + "\n" + hashedCanonicalRequest;

            // ************* 步骤 3：计算签名 *************
            byte[] tc3SecretKey = Encoding.UTF8.GetBytes("TC3" + secretkey);
            // Each HMAC result becomes the key for the next step: "TC3"+secret, then the date, the
            // service, "tc3_request" and finally the string to sign. Changing the order or any
            // input gives a different signature.
            byte[] secretDate = HmacSHA256(tc3SecretKey, Encoding.UTF8.GetBytes(datestr));
            byte[] secretService = HmacSHA256(secretDate, Encoding.UTF8.GetBytes(service));
            byte[] secretSigning = HmacSHA256(secretService, Encoding.UTF8.GetBytes("tc3_request"));
            byte[] signatureStrBytes = HmacSHA256(secretSigning, Encoding.UTF8.GetBytes(StringToSign));
            // Converts the digest to lowercase hex without separators, the same format that
            // SHA256Hex produces.
            string signature = BitConverter.ToString(signatureStrBytes).Replace("-", "").ToLower();

            // ************* 步骤 4：拼接 Authorization *************
            string authorization = algorithm + " " +
                                "Credential=" + secretid + "/" + credentialScope + ", " +
                                "SignedHeaders=" + signedHeaders + ", " +
                                "Signature=" + signature;

            // These header names are added to the request as they are. X-TC-Timestamp must carry
            // the same seconds value that was signed.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Authorization", authorization);
            headers.Add("X-TC-Action", action);
            headers.Add("X-TC-Region", region);
            headers.Add("X-TC-Timestamp", requestTimestamp.ToString());
            headers.Add("X-TC-Version", version);
            return headers;
        }
    }

}
