// Stand-in for memoQ's add-in SDK: memoQ is the host program that loads this plug-in and is not rebuilt here.
// It holds only what the plug-in and the example use.
using System;

namespace MemoQ.Addins.Common.Utils
{
    /// <summary>
    /// A segment's text, with its inline tags and formatting as markup (Hello &lt;b&gt;world&lt;/b&gt;).
    /// </summary>
    public class Segment
    {
        public Segment(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}

namespace MemoQ.MTInterfaces
{
    using MemoQ.Addins.Common.Utils;

    /// <summary>
    /// The class memoQ creates with no arguments, then hands the plug-in's stored settings.
    /// </summary>
    public abstract class PluginDirectorBase
    {
        public string PluginSettings { get; set; }

        public abstract bool IsLanguagePairSupported(string srcLangCode, string trgLangCode);

        public abstract ISession CreateSession(string srcLangCode, string trgLangCode);
    }

    public interface ISession
    {
        TranslationResult[] TranslateCorrectSegment(Segment[] segs);
    }

    public class TranslationResult
    {
        public Segment Translation { get; set; }

        /// <summary>
        /// Where the segment failed.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
