/*
 * A generic function whose value is a format id, assigned per the given regularity and regular and
 * lit with the cut-solo colour. Reading SplitDeployment turns that id into a Format, and each
 * hardware update asks the shared FileFactory to deploy the Main category.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DockingPaneSite : GenericFunction
    {
        public DockingPaneSite(AssignerRegularity regularity, int regular, FileFactory fileFactory, FormatIdValueEventArgs value)
            : base(value, false)
        {
            _fileFactory = fileFactory;

            SetFunctions(new PackageList("Format", regularity, regular, 0, this), 
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(StandardLedColours.CutSolo, true);
        }

        public Format SplitDeployment
        {
            get
            {
                var valueEventArgs = CurrentValue as FormatIdValueEventArgs;

                // Yields null when the current value is not a format id value.
                return valueEventArgs == null ? null : Format.FindById(valueEventArgs.FormatIdValue);
            }
        }

        protected override void UpdateHardware()
        {
            _fileFactory.DeployCommand(MonitorSectionFormatCategory.Main);
        }

        private readonly FileFactory _fileFactory;
    }
}
