/*
 * Provides IProvidesLocalHostName by returning UtilsLib.ProcessUtil.MachineName, read again on
 * every access to LocalHostName.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.AudioServer.IO
{
    public abstract class LocalHostNameProvider : IProvidesLocalHostName
    {
        private static string HostName
        {
            get { return UtilsLib.ProcessUtil.MachineName; }
        }

        protected LocalHostNameProvider()
        {
        }

        #region IProvidesLocalHostName Members

        public string LocalHostName
        {
            get { return HostName; }
        }

        #endregion
    }
}
