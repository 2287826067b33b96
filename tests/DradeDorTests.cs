using DradeDor;
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace DradeDor.Tests
{
    public class DradeDorTests
    {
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

        [Fact]
        public void UnreachableServerGivesEachSegmentAnException()
        {
            Environment.SetEnvironmentVariable("JALRIDOR_SERVER", "http://127.0.0.1:9");
            TranslationResult[] results = translate("{\"Engine\":\"Google\",\"Phone\":\"1\",\"Password\":\"p\"}", "Hello", "World");
            Assert.Equal(2, results.Length);
            Assert.All(results, result => Assert.IsType<WebException>(result.Exception));
        }

        [Fact]
        public void BaiduWithoutAppIdSendsNothing()
        {
            TranslationResult[] results = translate("{\"Engine\":\"Baidu\",\"AppId\":\"\",\"SecretKey\":\"k\"}", "Hello", "World");
            Assert.All(results, result => Assert.Equal("Baidu returned no translation", result.Exception.Message));
        }

        [Fact]
        public void FilesAndDictionaries()
        {
            string file = Path.GetTempFileName();
            Common.createFile(file, "译文 Übersetzung");
            Assert.Equal("译文 Übersetzung", Common.getFileContent(file));
            File.Delete(file);

            Common common = (Common)Activator.CreateInstance(typeof(Common));
            Assert.Equal("v", common.getDictStringValue(new Dictionary<string, string> { { "k", "v" } }, "k"));
            Assert.Equal("", common.getDictStringValue(new Dictionary<string, string>(), "k"));
            Dictionary<string, int> ints = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.Equal(2, common.getDictIntValue(ints, "b"));
            Assert.Equal(0, common.getDictIntValue(ints, "x"));
            Assert.Equal(1, Common.getDictIndex(ints, "b"));
            Assert.Equal(-1, Common.getDictIndex(ints, "x"));
        }
    }
}
