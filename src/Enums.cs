namespace TelreBex
{
    /// <summary>
    /// The chime before an announcement (Music/ding/dingN.wav).
    /// </summary>
    public enum EDingType
    {
        None,
        Ding1,
        Ding2,
        Ding3,
        Ding4,
        Ding5,
        Ding6
    }

    /// <summary>
    /// The language of the announcement clips.
    /// </summary>
    public enum EMusicType
    {
        None,
        Chinese,
        Yue,
        English
    }
}
