/*
 * Shows the device's model name as text in a text-and-button control. It works like the
 * manufacturer function but selects ModelName instead. On each RefreshDisplays the selector goes
 * to HideServerAndClearCommand, and a string result that is not null is sent to the displays. The
 * nested builder, exported through MEF, creates instances with the "DeviceModel" function name.
 */
namespace TempestDante.IODevice.GenericControl
{
    using System.ComponentModel.Composition;

    using SolteRen.ConMon;

    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.NetworkTypes;

    internal sealed class DeviceModelFunction : FormScopeBuilderType
    {
        #region Static Fields

        /// <summary>
        /// Shared empty text used as the starting display value for every instance.
        /// </summary>
        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);
        #endregion

        #region Constructors and Destructors

        public DeviceModelFunction(FunctionId functionId)
            : base(functionId, DisplayAs.TextAndButton, EmptyText)
        {
        }

        #endregion

        #region Methods

        protected override void RefreshDisplays()
        {
            var modelName = this.GetModelName();

            // When no model name comes back, SendToDisplays is skipped rather than sending empty
            // text.
            if (modelName != null)
            {
                this.SendToDisplays(new TextValueEventArgs(modelName));
            }
        }

        private string GetModelName()
        {
            return
                this.HideServerAndClearCommand<string>(
                    SelectModelName);
        }

        /// <summary>
        /// Reads only ModelName from the status object supplied by HideServerAndClearCommand.
        /// </summary>
        private static string SelectModelName(DeviceManufacturerVersionsStatus status)
        {
            return status.ModelName;
        }

        #endregion

        #region Classes

        [Export(typeof(IBuildsDeviceControlComponent))]
        private class Builder : IBuildsDeviceControlComponent
        {
            #region Constructors and Destructors

            public Builder()
            {
            }

            #endregion

            #region Explicit Interface Methods

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(
                AssignerRegularity regularity,
                int index)
            {
                return new DeviceModelFunction(new FunctionId("DeviceModel", regularity, index, 0));
            }

            #endregion
        }

        #endregion
    }
}
