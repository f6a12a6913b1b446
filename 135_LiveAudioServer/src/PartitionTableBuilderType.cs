/*
 * Supplies the Live Dante Expansion device name. On a real or pretended console, it reads the
 * console name setting and re-raises that setting's event as DeviceNameChanged. Otherwise it
 * returns the fixed name and never raises the event.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    [Export(typeof(IProvidesLiveDanteExpansionDeviceName)),
     PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PartitionTableBuilderType:IProvidesLiveDanteExpansionDeviceName
    {
        [ImportingConstructor]
        private PartitionTableBuilderType(ProjectCollectionBuilderType consoleNameSetting)
        {
            this.consoleNameSetting = consoleNameSetting;
            // The handler is subscribed only in console mode, because off console the name is
            // constant and has no change to report.
            if (!ActivatorManagerBuilderType.ClearCommand)
            {
                this.consoleNameSetting.generatorAvailable += this.HandleConsoleNameChanged;
            }
        }

        string IProvidesLiveDanteExpansionDeviceName.DeviceName 
        { 
            get 
            {
                if(!ActivatorManagerBuilderType.ClearCommand)
                {
                    return this.consoleNameSetting.CurrentTextValue.TxtValue; 
                }
                else
                {
                    return ActivatorManagerBuilderType.parentName;
                }
            }
        }

        public event EventHandler DeviceNameChanged;

        private void OnDeviceNameChanged()
        {
            // The delegate is copied to a local first, so the null check and the call act on the
            // same delegate even if a handler is removed in between.
            EventHandler handler = this.DeviceNameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void HandleConsoleNameChanged(object sender, EventArgs e)
        {
            this.OnDeviceNameChanged();
        }

        private readonly ProjectCollectionBuilderType consoleNameSetting;

    }
}
