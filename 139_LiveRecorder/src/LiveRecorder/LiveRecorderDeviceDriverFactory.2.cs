/*
 * Exported as a single shared MEF part. The factory advertises one driver type keyed by its
 * classification and creates LiveRecorderDeviceDriver instances over the given registry scope.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using System;
using PRIRORA.UtilsLib;

namespace LiveRecorder 
{
[PartCreationPolicy(CreationPolicy.Shared)]
[Export(typeof(OptionsDictionaryServerLayout))]
    class LiveRecorderDeviceDriverFactory : OptionsDictionaryServerLayout
    {
        public LiveRecorderDeviceDriverFactory() { }
        Dictionary<Classification, System.Type> OptionsDictionaryServerLayout.QuoteReference
        {
            get
            {
                var type = typeof(LiveRecorderDeviceDriver);
                var result = new Dictionary<Classification, System.Type>();
                // A new dictionary is built on every read; its only key is the classification from
                // the tag returned for the driver type.
                var tag = FormManagerServerLayout.EnablePane<DeviceClassificationAttribute>(type, false);
                result.Add(tag.Classification, type);

                return result;
            }
        }

        DeviceOptionsServerLayout OptionsDictionaryServerLayout.UncheckMethod(System.Type type, RegistryScopeServerLayout registryScope, int deviceNo)
        {
            // A null type is accepted like the driver type; any other type throws
            // NotSupportedException.
            if (type != null && type != typeof(LiveRecorderDeviceDriver))
            {
                throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", type));
            }

            return new LiveRecorderDeviceDriver(registryScope);
        }
    }
}
