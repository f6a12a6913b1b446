/*
 * Provides a DeviceDriverFactory whose classification is fixed by the constructor and whose device
 * type is the generic argument T, so subclasses only pick T and pass a classification.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace XLightBridge.Driver
{
    internal abstract class MethodEventArgsLineContext<T> : DeviceDriverFactory
    {
        /// <summary>
        /// Set once by the constructor and only read afterwards.
        /// </summary>
        readonly DanteDeviceClassification classification;

        protected MethodEventArgsLineContext( DanteDeviceClassification classification )
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        public override System.Type DeviceType
        {
            // Resolved per closed generic type.
            get { return typeof( T ); }
        }
    }
}
