using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A server setting that selects one of the sync sources it is given. The choice is kept in the
    /// console settings, and each applied change is told through <see cref="EnumValueChanged"/>.
    /// </summary>
    internal class ServerList : EnumGenericFunction<SyncSource>
    {
        public event EventHandler EnumValueChanged;

        public ServerList(string name, SyncSource[] syncSources, SyncSource initialSource)
            : base(EnumValueEventArgs<SyncSource>.GetEnumValueEventArgs(initialSource), syncSources)
        {
            this.SetFunctions(new EnumGenericAssignerFunction<SyncSource>(name, AssignerRegularity.PerConsole, 0, 0, Enum.GetNames(typeof(SyncSource)), this),
                              new ConsoleStorageGenericStorage(this),
                              new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.EnumValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
