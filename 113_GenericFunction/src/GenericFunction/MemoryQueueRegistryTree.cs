/*
 * Enum front-end that can hold a linked partner. After the base ClearDrive converts raw input, an
 * accepted result is also handed to the partner's back-end function through ProcessForm.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class MemoryQueueRegistryTree<TEnum> : ResourceTreeRegistryTree<TEnum>, ServerEditorRegistryTree where TEnum : struct
    {
        public MemoryQueueRegistryTree(FunctionId functionId, string[] legends, ReferenceContextRegistryTree<TEnum> function, DisplayAs displayAs = DisplayAs.Slider)
            : base(functionId, legends, function, displayAs) { }

        private PathInfoRegistryTree linkedPartner;

        public PathInfoRegistryTree LinkedPartner
        {
            get { return linkedPartner; }
            set
            {
                linkedPartner = value;
            }
        }
        public override ValueEventArgs ClearDrive(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs rawValue, out bool locked)
        {
            var args = base.ClearDrive(displayValue, ungroupedValue, rawValue, out locked);

            // The base ClearDrive sets locked to false or throws, so forwarding happens whenever a
            // partner is set.
            if (!locked)
            {
                var lf = LinkedPartner;
                if (lf != null)
                {
                    lf.OpenToolbarAndTestStream.ProcessForm(args);
                }
            }
            return args;
        }
    }
}
