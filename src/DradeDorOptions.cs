namespace DradeDor
{
    /// <summary>
    /// The plug-in's settings, filled from the text memoQ stores for it.
    /// </summary>
    class DradeDorOptions
    {
        /// <summary>
        /// "Google" (the Jalridor server), "Baidu" or "Tencent".
        /// </summary>
        public string Engine { get; set; } = "Google";

        // The Jalridor server's account
        public string Phone { get; set; } = "";
        public string Password { get; set; } = "";
        public string UseGlossary { get; set; } = "";

        /// <summary>
        /// Baidu's app id, or Tencent's project id.
        /// </summary>
        public string AppId { get; set; } = "";
        public string SecretId { get; set; } = "";
        public string SecretKey { get; set; } = "";

        public FormattingAndTagsUsageOption FormattingAndTagUsage { get; set; }
    }
}
