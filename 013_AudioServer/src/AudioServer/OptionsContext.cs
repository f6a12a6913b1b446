/*
 * Defines a two-state switch with a false default whose value persists in the showfile under the
 * Monitoring type, with no grouping. When the base class calls UpdateHardware, the request goes to
 * BatchBuildRegistry on the BitmapInfo target.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class OptionsContext : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "DMix", "Alt D-Mix" };

        /// <summary>
        /// Set once in the constructor; every hardware update goes through it.
        /// </summary>
        private readonly BitmapInfo target;

        public OptionsContext(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, false)
        {
            this.target = target;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, assignerType, index, inputId, Legends, this), 
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.target.BatchBuildRegistry();
        }

    }
}
