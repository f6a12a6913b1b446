/*
 * Event data carrying a collection of GPI input states, marked as a data contract so WCF can
 * serialize it.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.SyncCardInterface
{
    [DataContract]
    public class GpiInputDataEventArgs : EventArgs
    {
        public GpiInputDataEventArgs()
        {
        }

        [DataMember]
        public GpioCollection GpiInputData { get; set; }

        /// <summary>
        /// This throws if GpiInputData has not been set.
        /// </summary>
        public override string ToString() => GpiInputData.ToString();
    }
}
