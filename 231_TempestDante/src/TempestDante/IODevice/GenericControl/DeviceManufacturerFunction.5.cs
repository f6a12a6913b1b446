/*
 * Shows the assigned device's manufacturer name as text in a text-and-button control.
 * RefreshDisplays passes a selector that reads ManufacturerName from a
 * DeviceManufacturerVersionsStatus to HideServerAndClearCommand, which returns a string. The
 * result is sent to the displays only when it is not null. Displays start from a shared empty-text
 * value, and a nested builder exported through MEF creates instances named "DeviceManufacturer".
 */
namespace TempestDante.IODevice.GenericControl
{
    using System.ComponentModel.Composition;

    using SolteRen.ConMon;

    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.NetworkTypes;

    internal sealed class DeviceManufacturerFunction : FormScopeBuilderType
    {
        #region Static Fields

        /// <summary>
        /// One shared instance serves as the initial display value for every instance of this
        /// class.
        /// </summary>
        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);
        #endregion

        #region Constructors and Destructors

        public DeviceManufacturerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.TextAndButton, EmptyText)
        {
        }

        #endregion

        #region Methods

        protected override void RefreshDisplays()
        {
            var manufacturerName = this.GetManufacturerName();

            // A null name sends nothing, so the displays get no update on that refresh.
            if (manufacturerName != null)
            {
                this.SendToDisplays(new TextValueEventArgs(manufacturerName));
            }
        }

        private string GetManufacturerName()
        {
            return
                this.HideServerAndClearCommand<string>(
                    SelectManufacturerName);
        }

        /// <summary>
        /// Reads only ManufacturerName from the status object that HideServerAndClearCommand hands
        /// to it.
        /// </summary>
        private static string SelectManufacturerName(DeviceManufacturerVersionsStatus status)
        {
            return status.ManufacturerName;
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
                return new DeviceManufacturerFunction(new FunctionId("DeviceManufacturer", regularity, index, 0));
            }

            #endregion
        }

        #endregion
    }
}
