using DradeDor;
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace DradeDor.Tests
{
    public class DradeDorTests
    {
        private const string account = "20260001";
        private const string key = "test-key";
        private static readonly int port;

        static DradeDorTests()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            new MtServer.Server(port, account, key);
            WebRequest.RegisterPrefix("https://fanyi-api.baidu.com", new ToStandIn());
            WebRequest.RegisterPrefix("https://tmt.tencentcloudapi.com", new ToStandIn());
        }

        // Sends Baidu's and Tencent's requests, made for their real addresses, to the stand-in.
        private class ToStandIn : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp("http://127.0.0.1:" + port + uri.PathAndQuery);
            }
        }

        private static string settings(string engine, string secret, string tags = "Plaintext")
        {
            Environment.SetEnvironmentVariable("JALRIDOR_SERVER", "http://127.0.0.1:" + port);
            return "{\"Engine\":\"" + engine + "\",\"Phone\":\"" + account + "\",\"Password\":\"" + secret + "\",\"AppId\":\"" + account
                + "\",\"SecretId\":\"" + account + "\",\"SecretKey\":\"" + secret + "\",\"FormattingAndTagUsage\":\"" + tags + "\"}";
        }

        private static string[] translations(TranslationResult[] results)
        {
            // A failed segment has no Translation, so this throws and fails the test rather than
            // comparing.
            return results.Select(result => result.Translation.Text).ToArray();
        }

        private static TranslationResult[] translate(string settings, params string[] texts)
        {
            PluginDirectorBase director = new DradeDorPluginDirector();
            director.PluginSettings = settings;
            Assert.True(director.IsLanguagePairSupported("eng", "zho-CN"));
            return director.CreateSession("eng", "zho-CN").TranslateCorrectSegment(texts.Select(text => new Segment(text)).ToArray());
        }

        [Fact]
        public void DirectorSupportsOnlyPairsTheLanguageFileHolds()
        {
            PluginDirectorBase director = new DradeDorPluginDirector();
            director.PluginSettings = "{\"Engine\":\"Baidu\"}";
            Assert.True(director.IsLanguagePairSupported("eng", "zho-CN"));
            Assert.False(director.IsLanguagePairSupported("eng", "xxx"));
        }

        [Theory]
        [InlineData("Google", "zh-CN")]
        [InlineData("Baidu", "zh")]
        [InlineData("Tencent", "zh")]
        public void EachEngineTranslatesInOrderAndRefusesAWrongKey(string engine, string code)
        {
            string[] texts = { "Hello", "two\nlines", "World" };
            Assert.Equal(texts.Select(text => "[" + code + "] " + text), translations(translate(settings(engine, key), texts)));
            // The fallback message shows that, with a wrong secret, the engine call ended without
            // throwing and filled no row.
            Assert.All(translate(settings(engine, "wrong"), texts), result => Assert.Equal(engine + " returned no translation", result.Exception.Message));
        }

        [Fact]
        public void OnlyPlaintextStripsTheTags()
        {
            // settings defaults to Plaintext, so the tags are stripped before sending.
            // BothFormattingAndTags sends them unchanged.
            Assert.Equal("[zh-CN] Hello world", translations(translate(settings("Google", key), "Hello <b>world</b>"))[0]);
            Assert.Equal("[zh-CN] Hello <b>world</b>", translations(translate(settings("Google", key, "BothFormattingAndTags"), "Hello <b>world</b>"))[0]);
        }

        [Fact]
        public void MoreSegmentsThanOneBatchComeBackWholeAndInOrder()
        {
            // 45 segments need more than two batches of 20, and each segment must come back at its
            // own index.
            string[] texts = Enumerable.Range(1, 45).Select(i => "segment " + i).ToArray();
            Assert.Equal(texts.Select(text => "[zh] " + text), translations(translate(settings("Tencent", key), texts)));
        }

        [Fact]
        public async Task HttpGetAndCheckUrlVisit()
        {
            string server = "http://127.0.0.1:" + port;
            Assert.Contains("54001", await Common.httpGet(server + "/api/trans/vip/translate", "?q=Hello&appid=" + account));
            Assert.Equal("", await Common.httpGet(server + "/api/trans/vip/translate", ""));
            // The tests expect nothing to answer at loopback port 9, so httpGet gives an empty
            // string here and checkUrlVisit gives false.
            Assert.Equal("", await Common.httpGet("http://127.0.0.1:9/", "?q=Hello"));
            Assert.True(Common.checkUrlVisit(server + "/"));
            Assert.False(Common.checkUrlVisit("http://127.0.0.1:9/"));
        }

        [Fact]
        public void UnreachableServerGivesEachSegmentAnException()
        {
            Environment.SetEnvironmentVariable("JALRIDOR_SERVER", "http://127.0.0.1:9");
            // The JSON is written by hand so that settings does not reset the address set above.
            // Every result holds the WebException itself.
            TranslationResult[] results = translate("{\"Engine\":\"Google\",\"Phone\":\"1\",\"Password\":\"p\"}", "Hello", "World");
            Assert.Equal(2, results.Length);
            Assert.All(results, result => Assert.IsType<WebException>(result.Exception));
        }

        [Theory]
        [InlineData("Baidu")]
        [InlineData("Tencent")]
        public void WithoutAppIdNothingIsSent(string engine)
        {
            TranslationResult[] results = translate("{\"Engine\":\"" + engine + "\",\"AppId\":\"\",\"SecretId\":\"i\",\"SecretKey\":\"k\"}", "Hello", "World");
            Assert.All(results, result => Assert.Equal(engine + " returned no translation", result.Exception.Message));
        }

        [Fact]
        public void FilesAndDictionaries()
        {
            string file = Path.GetTempFileName();
            // The text mixes Chinese and German letters, so createFile and getFileContent must
            // agree on an encoding that keeps both.
            Common.createFile(file, "译文 Übersetzung");
            Assert.Equal("译文 Übersetzung", Common.getFileContent(file));
            File.Delete(file);

            Common common = (Common)Activator.CreateInstance(typeof(Common));
            Assert.Equal("v", common.getDictStringValue(new Dictionary<string, string> { { "k", "v" } }, "k"));
            Assert.Equal("", common.getDictStringValue(new Dictionary<string, string>(), "k"));
            Dictionary<string, int> ints = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.Equal(2, common.getDictIntValue(ints, "b"));
            Assert.Equal(0, common.getDictIntValue(ints, "x"));
            // getDictIndex counts in insertion order, a then b, and gives -1 for a missing key.
            Assert.Equal(1, Common.getDictIndex(ints, "b"));
            Assert.Equal(-1, Common.getDictIndex(ints, "x"));
        }
    }
}
