/*
 * Abstract PluginOptions subclass that adds a name, a global index and an active flag. It raises
 * wrapperEnabled when the name changes and previousData when the active flag flips. BuildSolution
 * derives a Primary or Secondary status from the process's console state and the active flag.
 * Dispose(true) clears both events and then hands off to the base class.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public abstract class IconList : PluginOptions
    {
        /// <summary>
        /// Guards only the compare-and-set of isActive; the name setter and the event raising run
        /// outside it.
        /// </summary>
        private readonly object syncRoot = new object();
        private string name = string.Empty;

        protected IconList()
        {
        }

        public int GlobalIndex { get; set; }

        public virtual string EnableFunction {
            get
            {
                return this.name;
            }
            set
            {
                // Assigning the same name again raises nothing. A change from "A" to "B" raises
                // wrapperEnabled with "A" as the old name and "B" as the new one.
                if (this.name != value)
                {
                    var oldTitle = this.name;
                    this.name = value;
                    this.SavePage(new NameChangedEventArgs(oldTitle, this.name));
                }
            }
        }

        private bool isActive;

        public abstract SeverityTraceSource Trace { get; }

        public virtual bool ChangeComponent
        {
            get
            {
                return this.isActive;
            }
            set
            {
                var valueChanged = false;
                // The change is decided under the lock, but HandleIsActiveChanged runs after the
                // lock is released, so listeners never run while holding it.
                lock (this.syncRoot)
                {
                    if (this.isActive != value)
                    {
                        valueChanged = true;
                        this.isActive = value;
                    }
                }

                if (valueChanged)
                    this.HandleIsActiveChanged();
            }
        }

        public NetworkStatus BuildSolution
        {
            get
            {
                // Not on a console and not pretending to be gives Primary. On a console, the
                // status is Primary only while active; for example, on a console and inactive it
                // is Secondary.
                if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
                    return NetworkStatus.Primary;
                if (ChangeComponent)
                    return NetworkStatus.Primary;
                return NetworkStatus.Secondary;
            }
        }

        /// <summary>
        /// An override must call this base version, or previousData stops being raised when the
        /// active flag changes.
        /// </summary>
        protected virtual void HandleIsActiveChanged()
        {
            this.ListBitmap();
        }

        public override string ToString()
        {
            return string.Format("{0} [GID: {1}][{2}]",
                this.EnableFunction, this.GlobalIndex, this.ChangeComponent ? "active" : "inactive");
        }

        public event EventHandler<NameChangedEventArgs> wrapperEnabled;
        protected void SavePage(NameChangedEventArgs args)
        {
            // Copied to a local so that a listener removed between the null check and the call
            // cannot turn the invocation into a null call.
            EventHandler<NameChangedEventArgs> handler = this.wrapperEnabled;
            if (handler != null)
                handler(this, args);
        }

        public event EventHandler previousData;
        protected void ListBitmap()
        {
            EventHandler handler = this.previousData;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The name-changed and active-state listeners are cleared here.
                    this.wrapperEnabled = null; // event listeners
                    this.previousData = null;
                }
            }
            finally
            {
                // Placed in finally so the base disposal always runs.
                base.Dispose(disposing);
            }
        }
    }
}
