// Does memoQ's part for the plug-in: Example.exe SETTINGS.json SRC TRG SEGMENT...
using DradeDor;
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using System;
using System.IO;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Settings text goes in before any other call, because the director deserializes
    /// PluginSettings inside each of the two calls below.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            PluginDirectorBase director = new DradeDorPluginDirector();
            director.PluginSettings = File.ReadAllText(args[0]);
            if (!director.IsLanguagePairSupported(args[1], args[2]))
            {
                Console.WriteLine(args[1] + " to " + args[2] + " is not supported");
                return 1;
            }
            ISession session = director.CreateSession(args[1], args[2]);
            // Each argument after the two language codes becomes one segment, in the order given
            // on the command line.
            TranslationResult[] results = session.TranslateCorrectSegment(args.Skip(3).Select(text => new Segment(text)).ToArray());
            for (int i = 0; i < results.Length; i++)
            {
                // Results line up with the segments, so entry i is the (i + 1)th text. A failed
                // segment prints its exception's message instead of a translation.
                Console.WriteLine(results[i].Exception == null ? results[i].Translation.Text : "segment " + (i + 1) + " failed: " + results[i].Exception.Message);
            }
            return 0;
        }
    }
}
