/*
 * Shows the manufacturer name on LedText12 displays, starting from empty text. Each refresh gets
 * the name from the base PrintDirectory helper and sends it only when it is not null. The nested
 * builder creates instances with the "DeviceManufacturer" function id for the given regularity and
 * index.
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

 namespace TempestDante.IODevice.GenericControl
{
    internal sealed class DeviceProviderDirectoryManager
        : ConnectionSerializerDirectoryManager
    {

        public DeviceProviderDirectoryManager(FunctionId functionId)
            : base(functionId, DisplayAs.LedText12, EmptyText)
        {

        }

        /// <summary>
        /// Static, so one shared empty-text value is passed to the base constructor as the initial
        /// content of every instance.
        /// </summary>
        private static readonly TextValueEventArgs EmptyText =
            new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays()
        {
            string manufacturerName = GetManufacturerName();

            // When the name is null, nothing is sent, so this refresh leaves the displays
            // unchanged rather than blanking them.
            if (manufacturerName != null)
            {
                SendToDisplays(new TextValueEventArgs(manufacturerName));
            }

        }

        private string GetManufacturerName()
            => base.PrintDirectory(d => d.ManufacturerName);

        public class DirectoryEventArgsDirectoryManager : IBuildsDeviceControlComponent
        {
            public DirectoryEventArgsDirectoryManager()
            {

            }

             IDeviceControlComponent 
                IBuildsDeviceControlComponent.Build(
                    AssignerRegularity regularity,
                    int index)
                => new DeviceProviderDirectoryManager(
                    new FunctionId(
                        "DeviceManufacturer",
                        regularity,
                        index,
                        0
                        )
                    );
        }
    }
}
