/*
 * Declares a parameterless void callback signature; no data reaches the handler.
 */
namespace Calnoren.Common.Helper
{
    public delegate void OnTimeoutDelegate();
}
