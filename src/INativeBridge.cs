/*
 * Declares platform actions for logging out and clearing the cache.
 */
namespace ElveNix
{
    public interface INativeBridge
    {
        void LogOut();
        void ClearCache();
    }
}
