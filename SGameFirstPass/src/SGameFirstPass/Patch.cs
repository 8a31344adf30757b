/*
 * Declares the patch modes and patch error codes; the error codes start at 1 and count up from
 * there.
 */
namespace SGameFirstPass
{
    public enum PatchMode
    {
        MiniLoad,
        MiniToPlus,
        PlusLoad,
    }

    public enum PatchErrorCode
    {
        ERROR_NETWORK = 1,
        ERROR_ENGINE_VERSION_OUT_OF_DATE,
        ERROR_PACKAGE_INVALID,
        ERROR_UNKNOWN,
        ERROR_VERSION,
        ERROR_CDN_URL,
    }
}
