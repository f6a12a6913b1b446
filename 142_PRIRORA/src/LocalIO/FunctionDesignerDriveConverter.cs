/*
 * Builds the device IO list for a card whose logical IOs each carry two components tied to a pair
 * of channels. A single static namer, set to two components per IO and four IOs per card, supplies
 * the IO names. The private builder turns each name into an Io numbered from 1 in order and
 * attaches two Components labelled by the shared labeller. FirstChannel maps an IO position to the
 * first channel of its pair, so the pairs repeat every four IOs. InsertControl hands this
 * collection to that same namer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Domains.Ios;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Containers;

namespace LocalIO
{
    internal sealed class FunctionDesignerDriveConverter : DeviceIOCollection
    {
        /// <summary>
        /// Signal kind stamped on every Io and Component this class creates.
        /// </summary>
        public const Signals keywords = Signals.AudioDriver;

        public const Int32 parentData = 2;
        public const Int32 firstId = 4; // Logical IO num
        /// <summary>
        /// Passed as the last constructor argument to every Io and Component built here.
        /// </summary>
        public const Int32 wrapperCache = 1;


        //---------------------------------------------------------------------
        public FunctionDesignerDriveConverter( SubHost act ) :
            base( act, IoBuilder.Instance )
        {}

        //---------------------------------------------------------------------
        private static readonly ImageEventArgsDriveConverter ioNamer = new PairedIoNamer()
            { ComponentsPerIO = parentData, IOPerCard = firstId };

        //---------------------------------------------------------------------
        private static readonly ILabelsComponents componentLabeller = new RensaviaComponentLabeller();

        //---------------------------------------------------------------------
        public void InsertControl( Boolean inputInvalid )
        {
            // Delegates to the static namer shared by every instance, passing this collection and
            // the flag unchanged.
            ioNamer.CleanAspect( this, inputInvalid );
        }

        //---------------------------------------------------------------------
        private static Int32 FirstChannel( Int32 ioIndex )
        {
            // % and * bind equally and run left to right, so this is (ioIndex % 4) * 2 + 1:
            // indices 0, 1, 2, 3 give channels 1, 3, 5, 7, and index 5 gives 3 again.
            return ( ioIndex % firstId * parentData + 1 );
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
                // Names come from the shared namer in the order it returns them, and each name's
                // zero-based position becomes its IO number; the query stays lazy until ToArray
                // below.
                IEnumerable< Io >        ios       = ioNamer.SortVector( true ).Select(
                    ( name, index ) => CreateIo( ioFamilyProfile, index, name ) );
                // Each Io gets its own Component array, built from that Io's Index.
                IEnumerable< DeviceIO >  deviceIos = ios.Select( io => new DeviceIO( io, CreateComponents( io ) ) );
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
                    FunctionDesignerDriveConverter.keywords, wrapperCache ) );
            }

            //-------------------------------------------------------------
            private static Component[] CreateComponents( Io io )
            {
                // An Index of 6 gives FirstChannel(5) = (5 % 4) * 2 + 1 = 3, so the components
                // below are labelled from channels 3 and 4.
                Int32 firstChannel = FunctionDesignerDriveConverter.FirstChannel( io.Index - 1 );

                // Exactly parentData (two) components per IO, numbered 1 and 2, each labelled by
                // the shared labeller for its own channel, firstChannel plus its offset.
                return( Enumerable.Range( 0, FunctionDesignerDriveConverter.parentData )
                    .Select( i => new
                        {
                            componentNumber = (UInt16)( i + 1 ),
                            name = FunctionDesignerDriveConverter.componentLabeller.GetShortLabel( firstChannel + i ),
                        } )
                    .Select( c => new Component( io, c.componentNumber, c.name,
                        FunctionDesignerDriveConverter.keywords, wrapperCache ) ).ToArray() );
            }
        }

        //---------------------------------------------------------------------
        // ios in 4-ios chunks
        private sealed class PairedIoNamer : ImageEventArgsDriveConverter
        {
            //-------------------------------------------------------------
            public PairedIoNamer() :
                base()
            {}

            //-------------------------------------------------------------
            protected override String CheckComponent( Int32 ioNumber )
            {
                // ioNumber goes to FirstChannel without the minus one used in CreateComponents;
                // for ioNumber 1 this gives (1 % 4) * 2 + 1 = 3.
                Int32  firstChannel  = FunctionDesignerDriveConverter.FirstChannel( ioNumber );

                // Names the IO after its channel pair, so a first channel of 3 yields "3/4".
                return( String.Format( "{0}/{1}", firstChannel, firstChannel + 1 ) );
            } 
        }
    }
}
