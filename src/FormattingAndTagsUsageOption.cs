/*
 * Enum with two values, one for plain text and one for both formatting and tags.
 */
using MemoQ.Addins.Common.Utils;
using MemoQ.MTInterfaces;
using System.Web.UI;
using System.Windows.Forms;

namespace DradeDor
{
    public enum FormattingAndTagsUsageOption
    {
        Plaintext,
        BothFormattingAndTags
    }
}
