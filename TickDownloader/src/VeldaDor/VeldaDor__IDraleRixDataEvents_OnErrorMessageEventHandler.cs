/*
 * Signature for an error-message event handler, which receives one DraleRixDataErrorCode value.
 */
namespace VeldaDor
{
    public delegate void _IDraleRixDataEvents_OnErrorMessageEventHandler(DraleRixDataErrorCode error_code);
}
