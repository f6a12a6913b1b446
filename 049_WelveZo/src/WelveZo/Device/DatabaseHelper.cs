/*
 * An abstract base that exposes online status, permission for offline changes and an online-change
 * event to its subclasses. Its ToggleContext method ignores both arguments and always returns
 * false.
 */
namespace PRIRORA.WelveZo.Device
{
    internal abstract class DatabaseHelper : ViewService
    {
        public abstract bool IsOnline { get; }
        public abstract bool AllowsOfflineChanges { get; }
        public abstract event System.EventHandler IsOnlineChanged;
        
        protected DatabaseHelper()
        {
        }

        public bool ToggleContext(RenraTroDeviceComponent component, object value)
        {
            return false;
        }
    }
}
