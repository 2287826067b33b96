namespace DradeDor
{
    /// <summary>
    /// The language file: for each engine, memoQ's language codes and the engine's own.
    /// </summary>
    class Parse_Json
    {
        public Engine_Data[] Data;
    }

    class Engine_Data
    {
        public string Engine;
        public Language_Setting[] Setting;
    }

    class Language_Setting
    {
        public string MemoQ_Language_Code;
        public string Language_Code;
    }

    /// <summary>
    /// The Jalridor server's request.
    /// </summary>
    class Google_MT_Data
    {
        public string[] q;
        public string source;
        public string target;
        public string phone;
        public string engine;
        public string useglossary;
        public string password;
        public string leadingprompt;
    }

    /// <summary>
    /// The Jalridor server's answer.
    /// </summary>
    class MT_Return
    {
        public string[] data;
    }

    class Baidu_MT_Return
    {
        public Baidu_Response[] trans_result;
    }

    class Baidu_Response
    {
        public string dst;
    }

    class Tencent_MT_Multiple
    {
        public string[] SourceTextList;
        public string Source;
        public string Target;
        public int ProjectId;
    }

    class MT_Return_Multiple
    {
        public Tencent_Response Response;
    }

    class Tencent_Response
    {
        public string[] TargetTextList;
    }
}
