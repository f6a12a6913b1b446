/*
 * Holds a fixed node number and an optional selected index, and invokes an overridable hook only
 * when the selection actually changes.
 */
namespace DspIO
{
    public abstract class PaneContext
    {
        public const int wrapperDisposed = -1;

        private readonly int node;
        private int? selection;

        protected internal PaneContext(int node)
        {
            this.node = node;
        }

        public int AttachNode { get { return node; } }

        public bool InsertSymbol { get { return selection.HasValue; } }

        public int CheckMenuItem
        {
            get
            {
                // With no selection the sentinel -1 is returned; InsertSymbol tells whether a
                // selection exists.
                if (!selection.HasValue) return wrapperDisposed;
                return selection.Value;
            }
        }

        public bool NavigateDialog(int index)
        {
            // Reselecting the current index returns false and does not call the hook.
            if (selection.HasValue && selection.Value == index) return false;
            selection = index;
            UncheckMethod();
            return true;
        }

        public bool CopyEmulator()
        {
            if (!selection.HasValue) return false;
            selection = null;
            UncheckMethod();
            return true;
        }

        protected virtual void UncheckMethod() { }
    }
}
