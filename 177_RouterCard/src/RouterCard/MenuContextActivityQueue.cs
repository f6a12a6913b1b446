/*
 * Input-driver counterpart that registers under its IO's domain index as the driver index and
 * keeps the descriptor so callers can tell which device IO it serves.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;


namespace RouterCard
{
    //------------------------------------------------------------------------------
    internal sealed class MenuContextActivityQueue: InputDriverBase
    {
        /// <summary>
        /// Set once in the constructor and exposed unchanged through DeviceIO.
        /// </summary>
        private readonly DeviceIO _deviceIO;


        //-------------------------------------------------------
        public MenuContextActivityQueue(DeviceIO ioDescriptor,
                                  SeverityTraceSource trace) : base((int) ((Domain) ioDescriptor.NetIO).Index, trace)
        {
            _deviceIO = ioDescriptor;
        }


        //-------------------------------------------------------
        public DeviceIO DeviceIO
        {
            get { return _deviceIO; }
        }
    }
    //------------------------------------------------------------------------------
}
