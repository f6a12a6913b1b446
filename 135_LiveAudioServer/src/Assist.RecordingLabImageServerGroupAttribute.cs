/*
 * Exported shared provider of the expansion device name, backed by an imported setting detector.
 * The name is computed on every read and never cached, and each detector notification is relayed
 * as DeviceNameChanged with empty event args.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesLiveDanteExpansionDeviceName))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssistantTypeGroupAttribute : IProvidesLiveDanteExpansionDeviceName
    {
        private readonly PageSiteGroupAttribute settingDetector;

        [ImportingConstructor]
        private AssistantTypeGroupAttribute(PageSiteGroupAttribute settingDetector)
        {
            this.settingDetector = settingDetector;
            // In the TALBEREN environment the name is fixed, so no change notifications are wired and
            // DeviceNameChanged is never raised.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                this.settingDetector.filterLengthAndgeneratorList += OnSettingDetectorStandardCurrentTextValueChanged;
            }
        }

        /// <summary>
        /// Implemented explicitly, so the name is reachable only through the interface type.
        /// </summary>
        string IProvidesLiveDanteExpansionDeviceName.DeviceName
        {
            get
            {
                // Outside TALBEREN the name comes from the setting's current text value.
                return TalberenUtils.EnvironmentIsTalberen ? "TALBEREN LDE" : settingDetector.CurrentTextValue.TxtValue;
            }
        }

        public event EventHandler DeviceNameChanged;

        private void RaiseDeviceNameChanged()
        {
            // The local copy keeps a handler that detaches between the check and the call from
            // causing a null invocation.
            var handler = DeviceNameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnSettingDetectorStandardCurrentTextValueChanged(object sender, EventArgs e)
        {
            RaiseDeviceNameChanged();
        }
    }
}
