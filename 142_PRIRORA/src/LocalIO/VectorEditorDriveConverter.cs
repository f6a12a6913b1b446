/*
 * Builds the device IO list for a card whose logical IOs each carry one component. A single static
 * namer, set to one component per IO and sixteen IOs per card, supplies the IO names. The private
 * builder turns each name into an Io numbered from 1 in order and gives it one Component numbered
 * 1 and labelled "1". The namer names each IO by its position within a sixteen-IO card, and
 * InsertControl hands this collection to that same namer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Domains.Ios;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Containers;
using System.Globalization;

namespace LocalIO
{
    internal sealed class VectorEditorDriveConverter : DeviceIOCollection
    {
        /// <summary>
        /// Signal kind stamped on every Io and Component created here.
        /// </summary>
        public const Signals keywords = Signals.AudioDriver;

        public const Int32 parentData = 1;
        public const Int32 firstId = 16; // Logical IO num
        public const Int32 wrapperCache = 1;


        //---------------------------------------------------------------------
        public VectorEditorDriveConverter( SubHost act ) :
            base( act, IoBuilder.Instance )
        {}

        //---------------------------------------------------------------------
        private static readonly ImageEventArgsDriveConverter ioNamer = new NumberedIoNamer()
            { ComponentsPerIO = parentData, IOPerCard = firstId };

        //---------------------------------------------------------------------
        public void InsertControl( Boolean inputInvalid )
        {
            // Delegates to the static namer shared by every instance, passing this collection and
            // the flag unchanged.
            ioNamer.CleanAspect( this, inputInvalid );
        }

        //---------------------------------------------------------------------
        private sealed class IoBuilder : DeviceIOBuilder
        {
            //-------------------------------------------------------------
            private IoBuilder()
            {}

            //-------------------------------------------------------------
            public static readonly IoBuilder Instance =
                new IoBuilder();

            //-------------------------------------------------------------
            public override DeviceIO[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
            {
                // Each name's zero-based position in the namer's sequence becomes its IO number;
                // nothing runs until ToArray below.
                IEnumerable< Io >        ios       = ioNamer.SortVector( true ).Select(
                    ( name, index ) => CreateIo( ioFamilyProfile, index, name ) );
                // Each DeviceIO wraps a one-element Component array.
                IEnumerable< DeviceIO >  deviceIos = ios.Select(
                    io => new DeviceIO( io, new Component[] { CreateComponent( io ) } ) );
                return( deviceIos.ToArray() );
            }

            //-------------------------------------------------------------
            private static Io CreateIo( IoFamilyProfile profile, Int32 index,
                String name )
            {
                // Positions 0, 1, 2 become IO numbers 1, 2, 3; the cast is unchecked by default,
                // so a position above 65534 would wrap.
                UInt16  ioNumber = (UInt16)( index + 1 );

                return( new Io( profile.Slot, ioNumber, profile.IoStyle, name,
                    VectorEditorDriveConverter.keywords, wrapperCache ) );
            }

            //-------------------------------------------------------------
            private static Component CreateComponent( Io io )
            {
                // Every component is the same apart from its owning Io: number 1, label "1".
                return( new Component( io, (UInt16)1, "1", VectorEditorDriveConverter.keywords, wrapperCache ) );
            }
        }

        //---------------------------------------------------------------------
        // ios
        private sealed class NumberedIoNamer : ImageEventArgsDriveConverter
        {
            //-------------------------------------------------------------
            public NumberedIoNamer() :
                base()
            {}

            //-------------------------------------------------------------
            protected override String CheckComponent( Int32 ioNumber )
            {
                // IOPerCard is 16 from the initializer, so 0 to 15 give "1" to "16", 16 gives "1"
                // again and 17 gives "2"; the invariant culture keeps the digits free of
                // culture-specific formatting.
                return ( ioNumber % IOPerCard + 1 ).ToString(
                    CultureInfo.InvariantCulture );
            } 
        }
    }
}
