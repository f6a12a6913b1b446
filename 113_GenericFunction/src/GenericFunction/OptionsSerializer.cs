/*
 * Abstract base that keeps the DialogCollection passed in and exposes it as FreeNode. Subclasses
 * must implement Exit, ToggleConnection and UncheckAddin. By default, IncreasePane reports handled
 * and returns null.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class OptionsSerializer
    {
        private readonly DialogCollection collection;

        public DialogCollection FreeNode
        {
            get { return collection; }
        }

        public abstract ValueEventArgs Exit(ValueEventArgs value);
        public abstract void ToggleConnection(ValueEventArgs value);
        public abstract ValueEventArgs UncheckAddin(ValueEventArgs value);

        protected OptionsSerializer(DialogCollection collection)
        {
            this.collection = collection;
        }

        public virtual DialogCollection[] IncreasePane(out bool handled)
        {
            handled = true;
            return null;
        }
    }
}
