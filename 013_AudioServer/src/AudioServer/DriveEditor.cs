/*
 * Holds a boolean switch that starts false and stores its value in the showfile under the
 * Monitoring item type, with grouping disabled. Whenever the base class requests a hardware
 * update, the call goes to SearchDeployment on the BitmapInfo target.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class DriveEditor : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "AltR", "Alt Ret", "Alt Return" };

        /// <summary>
        /// Receives every hardware update; assigned only in the constructor and never replaced.
        /// </summary>
        private readonly BitmapInfo target;

        public DriveEditor(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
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
            this.target.SearchDeployment();
        }

    }
}
