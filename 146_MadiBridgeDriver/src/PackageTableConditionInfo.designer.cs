namespace MadiBridge.Driver
{
    using PRIRORA.MadiBridge;
    using PRIRORA.MadiBridge.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    
    using PRIRORA.WelveZo;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Use this class to implement your Diagnostic Events class.
    /// </summary>
    internal sealed class PackageTableConditionInfo : DiagnosticEventsBuilder<PRIRORA.MadiBridge.Driver.DiagnosticEvent>
    {
        public PackageTableConditionInfo(ResourceImporter activeManager)
            : base(activeManager)
        { 
        }

        protected override PRIRORA.MadiBridge.Driver.DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new PRIRORA.MadiBridge.Driver.DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
        }
    }
}
