// Stand-in for the enums of the maker's application framework I4Framework (namespace I4Framework.Define).
// Not the framework itself: only the names that the parts use.
namespace I4Framework.Define
{
    /// <summary>Level of a line written by Func.SystemLogger.</summary>
    public enum LogStatus
    {
        LOG_INFO,
        LOG_ERROR,
        LV1,
        LV4,
    }

    /// <summary>Kind of a message on the framework's message bus.</summary>
    public enum MessageType
    {
        None,
        Local,
        Global,
    }
}
