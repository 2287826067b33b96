/*
 * Answers memoQ's language-pair check and opens sessions. Every call deserializes the options
 * again from the PluginSettings JSON, then looks the pair up for the chosen engine in
 * LanguageCode.json, which sits in the folder of the assembly that defines Common. CreateSession
 * passes the two engine codes from that lookup, with the options, to a new session.
 */
using MemoQ.MTInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace DradeDor
{
    /// <summary>
    /// The class memoQ creates; it hands sessions the engine's language codes and the options.
    /// </summary>
    public class DradeDorPluginDirector : PluginDirectorBase
    {
        private static readonly string languageFile = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Common).Assembly.CodeBase).LocalPath), "LanguageCode.json");

        private DradeDorOptions getOptions()
        {
            return new JavaScriptSerializer().Deserialize<DradeDorOptions>(PluginSettings);
        }

        public override bool IsLanguagePairSupported(string srcLangCode, string trgLangCode)
        {
            // The pair is refused when any code in the looked-up list is an empty string.
            return !Common.getMTLanguageCode(languageFile, getOptions().Engine, srcLangCode, trgLangCode).Contains("");
        }

        public override ISession CreateSession(string srcLangCode, string trgLangCode)
        {
            DradeDorOptions options = getOptions();
            List<string> mtlanguagecode = Common.getMTLanguageCode(languageFile, options.Engine, srcLangCode, trgLangCode);
            return new DradeDorSession(mtlanguagecode[0], mtlanguagecode[1], options);
        }
    }
}
