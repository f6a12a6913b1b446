/*
 * Abstract source of FileTable arrays built from an IoFamilyProfile; both Dispose and the
 * finalizer go to DisableNode, which subclasses may override.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public abstract class ContextTable : System.IDisposable
    {
        public abstract FileTable[] AttachContext(IoFamilyProfile profile);

        #region Dispose
        ~ContextTable()
        {
            DisableNode(false);
        }
        void System.IDisposable.Dispose()
        {
            DisableNode(true);
        }

        protected virtual void DisableNode(bool disposing)
        {
        }
        #endregion
    }
}
