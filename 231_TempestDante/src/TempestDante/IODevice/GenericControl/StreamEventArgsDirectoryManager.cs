/*
 * Shows the model name on LedText12 displays, starting from empty text. Each refresh gets the name
 * from the base PrintDirectory helper and sends it only when it is not null. The nested builder
 * creates instances with the "DeviceModel" function id for the given regularity and index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.GenericControl;
using SolteRen.ConMon;

 namespace TempestDante.IODevice.GenericControl
{
    internal sealed class StreamEventArgsDirectoryManager
         : ConnectionSerializerDirectoryManager
    {

        public StreamEventArgsDirectoryManager(FunctionId functionId)
            : base(functionId, DisplayAs.LedText12, EmptyText)
        {

        }

        /// <summary>
        /// Static, so one empty-text value serves as the initial content of every instance.
        /// </summary>
        private static readonly TextValueEventArgs EmptyText =
            new TextValueEventArgs(string.Empty);

        protected override void RefreshDisplays()
        {
            string modelName = GetModelName();

            // When the name is null, no update is sent and the displays are left as this refresh
            // found them.
            if (modelName != null)
            {
                SendToDisplays(new TextValueEventArgs(modelName));
            }

        }

        private string GetModelName()
            => base.PrintDirectory(d => d.ModelName);

        public class RegistryInfoDirectoryManager : IBuildsDeviceControlComponent
        {
            public RegistryInfoDirectoryManager()
            {

            }

             IDeviceControlComponent
                IBuildsDeviceControlComponent.Build(
                    AssignerRegularity regularity,
                    int index)
                => new StreamEventArgsDirectoryManager(
                    new FunctionId(
                        "DeviceModel",
                        regularity,
                        index,
                        0
                        )
                    );
        }
    }
}
