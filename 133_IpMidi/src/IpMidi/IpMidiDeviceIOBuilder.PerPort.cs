using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.IpMidi;
using Io = PRIRORA.SolraLor.Domains.Io;
using PRIRORA.NetworkTypes;

namespace IpMidi
{
	//============================================================================================================
	// Class:	IpMidiDeviceIOBuilder
	// Purpose:	To build the conceptual objects that represent all the ipMidi instances in its hosting assembly.
	//
	internal class IpMidiDeviceIOBuilder: DeviceIOBuilder
	{
        #region Constants

        /// <summary>
        /// Max number of IPMIDI devices (0x7FFFFFFF)
        /// </summary>
        public const int MaxDeviceCount = int.MaxValue;

        /// <summary>
        /// There is only one port available per IPMIDI device
        /// </summary>
        private const int PortsPerDevice = 1;

        #endregion Constants

        #region Constructors

        public IpMidiDeviceIOBuilder()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Builds one device for each regular IpMidi assignment index.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            return ( from k in AssignerRegularityHelper.AllRegulars( AssignerRegularity.PerIpMidiPort ) select CreateDeviceIO( ioFamilyProfile, k ) ).ToArray();
        }

        private static DeviceIO CreateDeviceIO(IoFamilyProfile ioFamilyProfile, int index)
        {
            // The index is used as both the device number and its display name.
            Io f = new Io(ioFamilyProfile.Slot, (ushort)index, ioFamilyProfile.IoStyle, index.ToString(), Signals.Midi, IpMidiDeviceIOBuilder.MaxDeviceCount );

            // Each device has exactly one port, named "1".
            Component d = new Component( f, IpMidiDeviceIOBuilder.PortsPerDevice, IpMidiDeviceIOBuilder.PortsPerDevice.ToString(), Signals.Midi, IpMidiDeviceIOBuilder.MaxDeviceCount );

            return new DeviceIO( f, new[] { d } );
        }

        #endregion Methods
    }
}
