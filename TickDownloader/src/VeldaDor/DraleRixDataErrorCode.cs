/*
 * Error codes passed to the error-message handler; ID_PW_ERROR equals LOGIN_FAIL, both zero.
 */
namespace VeldaDor
{
    public enum DraleRixDataErrorCode
    {
        LOGIN_FAIL,
        ID_PW_ERROR = LOGIN_FAIL,
        REMOTE_HASH_DOWNLOAD_FAIL,
        DOWNLOAD_FILE_FAIL,
        SERVER_PATH_FAIL
    }
}
