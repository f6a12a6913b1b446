/*
 * Handles assigner input that sets or clears devices on one device host. Input accepts only
 * DevicesSettingsValueEventArgs and applies each entry in turn: a classification of None clears
 * the slot at that entry's index, and any other classification forces that device through the
 * DeviceManager. An exception from one entry is traced and swallowed, so later entries still run.
 * A missing index falls back to slot 0, and clearing also reports a status message.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
    /// <summary>
    ///   Allows a device to be set for a <see cref="IHostsDevices" />
    ///   by selecting from a list of <see cref="PRIRORA.NetworkTypes.IODevice.Classification" />s.
    /// </summary>
    internal sealed class QueueTable : AssignerFunction
    {
        /// <summary>
        /// Slot used when a DeviceSettings carries no index.
        /// </summary>
        public const int DefaultIndex = 0;

        private readonly IHostsDevices devicesHost;
        private readonly DeviceManager deviceManager;

        public QueueTable( AssignerRegularity regularity, int index, int subIndex, IHostsDevices devicesHost,
            DeviceManager deviceManager ) : base( "SetDevice", regularity, index, subIndex, DisplayAs.DeviceSettings,
                default( ValueEventArgs ), InputValidity.ControlValueEvent, OutputValidity.None, DisplayUnits.None,
                LedColourType.Default, true )
        {
            this.devicesHost = devicesHost;
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// Static, so every instance shares one source, logging Information and more severe events.
        /// </summary>
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource( "SetDeviceAssignerFunction", SourceLevels.Information );

        private static int IndexOrDefault( int? index )
        {
            // Example: null becomes 0, and 3 stays 3.
            return index ?? DefaultIndex;
        }

        protected override void Input( ValueEventArgs valueEventArgs )
        {
            // Any other args type, null included, throws ArgumentException before any entry is
            // applied.
            if( !( valueEventArgs is DevicesSettingsValueEventArgs values ) )
            {
                throw new ArgumentException( "Unexpected event args type", nameof( valueEventArgs ) );
            }

            foreach( var deviceSettingsValue in values.DevicesSettings )
            {
                ApplyDeviceSettings( deviceSettingsValue );
            }
        }

        private void ApplyDeviceSettings( DeviceSettings settings )
        {
            // The catch keeps one failing entry from stopping the loop in Input; the error trace
            // includes the settings and the exception.
            try
            {
                if( settings.Classification.Equals( PRIRORA.NetworkTypes.IODevice.Classification.None ) )
                {
                    ClearDevice( settings.Index );
                }
                else
                {
                    SetDevice( settings );
                }
            }
            catch( Exception child )
            {
                traceSource.TraceEvent( TraceEventType.Error, 0,
                    "Error setting device {0}: {1}", settings, child );
            }
        }

        private void SetDevice( DeviceSettings settings )
        {
            // ForceDevice reports failure as false rather than by throwing, so failure is only
            // traced; neither branch sends a status message, unlike ClearDevice.
            if( deviceManager.ForceDevice( settings, devicesHost.Id ) )
            {
                var index = IndexOrDefault( settings.Index );
                traceSource.TraceEvent( TraceEventType.Information, 0,
                    "Forced \"{0}\" at {1}.{2}", settings.Classification, devicesHost, index );
            }
            else
            {
                traceSource.TraceEvent( TraceEventType.Information, 0,
                    "Failed to force \"{0}\" at {1}.{2}", settings.Classification, devicesHost, IndexOrDefault( settings.Index ) );
            }
        }

        private void ClearDevice( int? deviceIndex )
        {
            // GetDeviceAtIndex and ClearDevice both take this ushort slot number.
            var index = ( ushort )IndexOrDefault( deviceIndex );
            var deviceDriverBase = devicesHost.GetDeviceAtIndex( index );
            // An empty slot returns with no message and no trace.
            if( deviceDriverBase is null )
            {
                return;
            }

            // Built before ClearDevice runs, so the text describes the device as it was in the
            // slot.
            var name = $"{deviceDriverBase.Classification} (\"{deviceDriverBase.Name}\")";

            // Success sends a short status message and an Information trace, and failure sends a
            // warning message and a Warning trace.
            if( deviceManager.ClearDevice( devicesHost.Id, index, DeviceCollection.RemovalPolicy.ClearOnly ) )
            {
                var str = $"Cleared {name} at {devicesHost}.{index}";
                SendMessage( new MsgEventArgs( str, MsgAssignerArgs.StatusMessageDuration.ShortDuration ) );
                traceSource.TraceEvent( TraceEventType.Information, 0, str );
            }
            else
            {
                var msg = $"Failed to clear \"{deviceDriverBase}\"";
                SendMessage( new WarningMsgEventArgs( msg, MsgAssignerArgs.StatusMessageDuration.ShortDuration ) );
                traceSource.TraceEvent( TraceEventType.Warning, 0, msg );
            }
        }
    }
}
