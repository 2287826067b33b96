/*
 * Turns each segment into a row holding its index, its source text and an empty slot for the
 * translation. It sends the rows to the chosen engine in batches of batchSize and builds one
 * result per segment from the slot that the engine call fills. Results are stored by the index
 * kept in each row, so the returned array follows the segments' order whatever the batching.
 */
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DradeDor
{
    /// <summary>
    /// Sends memoQ's segments to the chosen engine in batches and answers one result a segment.
    /// </summary>
    class DradeDorSession : ISession
    {
        private const int batchSize = 20;

        private readonly string sourcelang;
        private readonly string targetlang;
        private readonly DradeDorOptions options;

        public DradeDorSession(string sourcelang, string targetlang, DradeDorOptions options)
        {
            this.sourcelang = sourcelang;
            this.targetlang = targetlang;
            this.options = options;
        }

        public TranslationResult[] TranslateCorrectSegment(Segment[] segs)
        {
            List<List<string>> inputlist = new List<List<string>>();
            for (int i = 0; i < segs.Length; i++)
            {
                // With Plaintext the markup is stripped first, so Hello <b>world</b> goes out as
                // Hello world. Any other option sends the markup as it is.
                string source = options.FormattingAndTagUsage == FormattingAndTagsUsageOption.Plaintext ? Common.stripTags(segs[i].Text) : segs[i].Text;
                inputlist.Add(new List<string>() { i.ToString(), source, "" });
            }

            TranslationResult[] results = new TranslationResult[segs.Length];
            foreach (List<List<string>> batch in Common.splitList(inputlist, batchSize))
            {
                Exception error = null;
                try
                {
                    // GetAwaiter().GetResult() waits for the batch and rethrows the task's own
                    // exception rather than an AggregateException, so a refused connection reaches
                    // the results as a WebException.
                    translate(batch).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    error = e;
                }
                foreach (List<string> row in batch)
                {
                    TranslationResult result = new TranslationResult();
                    if (row[2] != "")
                    {
                        result.Translation = new Segment(row[2]);
                    }
                    else
                    {
                        // A slot that is still empty gets the batch's exception. When the call
                        // finished without throwing, it gets a fallback naming the engine instead.
                        // Rows that were filled stay translated even in a batch that threw.
                        result.Exception = error ?? new Exception(options.Engine + " returned no translation");
                    }
                    results[int.Parse(row[0])] = result;
                }
            }
            return results;
        }

        private Task<List<List<string>>> translate(List<List<string>> batch)
        {
            // Case is ignored. Any name other than baidu or tencent, Google included, goes to the
            // Jalridor server.
            switch (options.Engine.ToLower())
            {
                case "baidu":
                    return Common.mt_Baidu(batch, sourcelang, targetlang, options.AppId, options.SecretKey);
                case "tencent":
                    return Common.mt_Tencent(batch, sourcelang, targetlang, options.AppId, options.SecretId, options.SecretKey);
                default:
                    return Common.mt_Jalridor(batch, sourcelang, targetlang, options.Phone, options.Password, options.UseGlossary);
            }
        }
    }
}
