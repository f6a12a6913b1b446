using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Bool form of the base function. The constructor takes only bool args, so the value casts
    /// below hold as long as later values are bool args too.
    /// </summary>
    public abstract class TemplateStackRegistryTree : DeploymentTokenRegistryTree
    {
        protected TemplateStackRegistryTree(BoolValueEventArgs initialValue)
            : base(initialValue) { }

        /// <summary>
        /// Get your bool args thru this!
        /// </summary>
        public BoolValueEventArgs NavigateLine => (BoolValueEventArgs) CurrentValue;

        /// <summary>
        /// The ungrouped bool value.
        /// </summary>
        public bool CopyMethod => ((BoolValueEventArgs)CurrentUngroupedValue).BoolValue;
    }
}
