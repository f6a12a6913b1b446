/*
 * Base class for a card on a numbered bus position that owns a FileTable and works on stubs of
 * type TStubs. The constructor stores the bus position and the table, then passes the parameters
 * to the table's SplitDialog. ViewRegistry wraps a stub in a FormEditor and hands it to the
 * table's DisconnectCondition. Disposing releases the table once and clears the field, so later
 * ViewRegistry calls do nothing.
 */
using System;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>Represents a user control board. If its a wrapper card it can control stubs</summary>
    public abstract class ContextLoader<TStubs>: PluginOptions
    {
        #region TreeItemFrame
        private FileTable packages;
        public abstract TStubs ExitPackage { get;}
        #endregion TreeItemFrame

        #region Cons
        protected ContextLoader(Int32 bus, FileTable packages, DeploymentManager[] parameters)
        {
            this.IndexOnCard = bus;
            this.packages = packages;
            // The packages argument must not be null here; the later null checks only cover the
            // field after Dispose has cleared it.
            packages.SplitDialog(parameters);
        }
        public abstract bool AllocateStub(TStubs accessServiceUpdateInterval);
        #endregion Cons, Dispose

        #region Prop
        private int bus;

        /// <summary>Bus position for hardware.</summary>
        public int IndexOnCard
        {
            get { return bus; }
            set { bus = value; }
        }

        public FileTable CopyEditor
        {
            get { return packages; }
        }
        #endregion Prop

        #region Meth
        protected void ViewRegistry(TStubs xx)
        {
            // The local copy makes the check and the call use the same reference; after Dispose
            // the field is null and the call is skipped.
            FileTable currPackages = packages;
            if (currPackages != null)
                currPackages.DisconnectCondition(new FormEditor() { Settings = xx });
        }
        #endregion Meth
        
        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    FileTable currPackages = packages;
                    if (currPackages != null)
                    {
                        packages.Dispose();
                        packages = null;
                    }
                }
            }
            finally
            {
                // This is in finally so the base class is disposed even if disposing the table
                // throws.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
