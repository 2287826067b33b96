// Stand-in for the three MT services the plug-in calls: the Jalridor server (POST /mt_translate), Baidu's translate API
// (GET /api/trans/vip/translate) and Tencent's TMT API (POST /, action TextTranslateBatch). The services can't be had here.
// It checks each service's account, key and signature for one ACCOUNT and KEY, and answers in each service's shape.
// Machine translation is not rebuilt: each text is translated as "[" + target code + "] " + text, e.g. "[zh] Hello world".
// Run: mono stubs/MtServer/bin/Debug/net48/MtServer.exe PORT ACCOUNT KEY
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace MtServer
{
    public class Server
    {
        private class JalridorRequest
        {
            public string[] q;
            public string target;
            public string phone;
            public string password;
        }

        private class TencentRequest
        {
            public string[] SourceTextList;
            public string Target;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly string account;
        private readonly string key;

        public Server(int port, string account, string key)
        {
            this.account = account;
            this.key = key;
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("MT stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    respond(context);
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private void respond(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            object answer;
            switch (request.Url.AbsolutePath)
            {
                case "/mt_translate":
                    answer = jalridor(serializer.Deserialize<JalridorRequest>(body));
                    break;
                case "/api/trans/vip/translate":
                    answer = baidu(HttpUtility.ParseQueryString(request.Url.Query));
                    break;
                case "/":
                    answer = tencent(request.Headers, body);
                    break;
                default:
                    context.Response.StatusCode = 404;
                    answer = "not found";
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(serializer.Serialize(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.KeepAlive = false;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string translate(string text, string target)
        {
            return "[" + target + "] " + text;
        }

        private object jalridor(JalridorRequest request)
        {
            if (request.phone != account || request.password != key)
            {
                return new { message = "wrong phone or password" };
            }
            return new { data = request.q.Select(text => translate(text, request.target)).ToArray() };
        }

        private object baidu(NameValueCollection query)
        {
            string q = query["q"];
            if (query["appid"] != account || query["sign"] != hex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(account + q + query["salt"] + key))))
            {
                return new { error_code = "54001", error_msg = "Invalid Sign" };
            }
            return new { from = query["from"], to = query["to"], trans_result = q.Split('\n').Select(line => new { src = line, dst = translate(line, query["to"]) }).ToArray() };
        }

        private object tencent(NameValueCollection headers, string body)
        {
            string requestId = Guid.NewGuid().ToString();
            long timestamp;
            long.TryParse(headers["X-TC-Timestamp"], out timestamp);
            string date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp).ToString("yyyy-MM-dd");
            string scope = date + "/tmt/tc3_request";
            // The expected Authorization is built with an empty query string and with
            // content-type;host as the only signed headers, then compared whole. Tencent's TC3
            // signing lets a client sign further headers and reads their list from SignedHeaders.
            string canonicalRequest = "POST\n/\n\ncontent-type:" + headers["Content-Type"] + "\nhost:" + headers["Host"] + "\n\ncontent-type;host\n" + sha256(body);
            string stringToSign = "TC3-HMAC-SHA256\n" + timestamp + "\n" + scope + "\n" + sha256(canonicalRequest);
            byte[] signingKey = new[] { date, "tmt", "tc3_request" }.Aggregate(Encoding.UTF8.GetBytes("TC3" + key), hmac);
            string authorization = "TC3-HMAC-SHA256 Credential=" + account + "/" + scope + ", SignedHeaders=content-type;host, Signature=" + hex(hmac(signingKey, stringToSign));

            string error = null;
            if (headers["X-TC-Action"] != "TextTranslateBatch" || headers["X-TC-Version"] != "2018-03-21")
            {
                error = "InvalidAction";
            }
            else if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - timestamp) > 300)
            {
                error = "AuthFailure.SignatureExpire";
            }
            else if (headers["Authorization"] != authorization)
            {
                error = "AuthFailure.SignatureFailure";
            }
            if (error != null)
            {
                return new { Response = new { Error = new { Code = error, Message = error + " for this request" }, RequestId = requestId } };
            }
            // Only SourceTextList and Target are read. Source and ProjectId, both parameters that
            // TextTranslateBatch requires, are neither checked nor used.
            TencentRequest request = serializer.Deserialize<TencentRequest>(body);
            return new { Response = new { TargetTextList = request.SourceTextList.Select(text => translate(text, request.Target)).ToArray(), RequestId = requestId } };
        }

        private static byte[] hmac(byte[] key, string message)
        {
            using (HMACSHA256 algo = new HMACSHA256(key))
            {
                return algo.ComputeHash(Encoding.UTF8.GetBytes(message));
            }
        }

        private static string sha256(string text)
        {
            using (SHA256 algo = SHA256.Create())
            {
                return hex(algo.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        private static string hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
