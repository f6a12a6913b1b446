/*
 * Fills the physical-device part of a channel name from the first input route's physical domain
 * name. The formatter is chosen by locality. Local domains use the per-sub-host table, with a
 * generic local fallback. Remote domains show the host alone when there are several routes on a
 * non-slave; otherwise they show host, slot and IO index. Formatter errors are traced and replaced
 * by the domain name's own display text. A local, single-route, non-slave name qualified to
 * component gets its component appended.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class IoPhysicalDeviceNameDisplay : INameDisplay
    {
        /// <summary>
        /// Every early exit writes a value, so the field is never left from an earlier call.
        /// </summary>
        public void GenerateNameDisplay(NameDisplayParameters nameDisplayParams, ChannelNameOptionDisplayValueEventArgs channelName)
        {
            PriroraAssert.Assert ( nameDisplayParams != null , "nameDisplayParams != null" ) ;

            var inputRoutings = nameDisplayParams.InputRouteNames ;
            // A null route list counts as zero routes and yields an empty device name.
            var count = inputRoutings?.Count ?? 0 ;
            if ( count == 0 )
            {
                channelName.IoPhysicalDevice = string.Empty ;
                return ;
            }

            // Only the first route is formatted, even when there are several; the count only
            // affects the choice of formatter.
            var domainNames = inputRoutings?.FirstOrDefault ( ) ;
            if ( domainNames?.Physical == null )
            {
                channelName.IoPhysicalDevice = string.Empty ;
                return ;
            }

            PriroraAssert.Assert ( domainNames.Physical.MetaData != null , "domainNames.Physical.MetaData" ) ;

            LocalDomainNameDisplayHandlers.DomainNameDisplayHandler displayHandler ;
            // A sub-host missing from the table, or mapped to null, falls back to
            // FormatLocalDomainName.
            if ( domainNames.Physical.MetaData.IsLocal ) {
                LocalDomainNameDisplayHandlers.Handlers.TryGetValue ( domainNames.Physical.MetaData.SubHostId , out displayHandler ) ;
                if ( displayHandler == null )
                    displayHandler = new LocalDomainNameDisplayHandlers.DomainNameDisplayHandler ( FormatLocalDomainName ) ;
            }
            else if ( ! nameDisplayParams.IsSlaveRegularity && count > 1 )
            { 
                // Several routes on a non-slave show only the host name, since slot and index
                // would describe just the first route.
                displayHandler = new LocalDomainNameDisplayHandlers.DomainNameDisplayHandler(FormatHost);
            }
            else
            {
                // Remote domains with one route, or on a slave, show host, slot and IO index.
                displayHandler = new LocalDomainNameDisplayHandlers.DomainNameDisplayHandler(FormatHostSlotIndex);
            }

            PriroraAssert.Assert ( domainNames.Physical.DomainName != null , "domainNames.Physical.DomainName != null" ) ;

            /* Actual DomainName Generation */
            try
            { 
                // Table handlers index into split slot text and can throw on unexpected formats;
                // the catch turns such failures into a fallback string.
                trace.TraceEvent ( TraceEventType.Information , 0 , $"Handling display of DomainName: {domainNames.Physical.DomainName}" ) ;
                channelName.IoPhysicalDevice = displayHandler ( domainNames.Physical.DomainName ) ;
            }
            catch ( Exception exception )
            {
                // The handler's result is discarded; the domain name's own display form is used
                // instead, and the component suffix below is skipped.
                trace.TraceEvent ( TraceEventType.Error , 0 , $"Exception whilst handling display of DomainName: {domainNames.Physical.DomainName}, exception message: {exception.Message}" ) ;
                channelName.IoPhysicalDevice = domainNames.Physical.DisplayDomainName ( ) ;
                return ;
            }

            // The suffix is added after whatever the handler returned, as in "handler-text Comp".
            if ( domainNames.Physical.MetaData.IsLocal 
                && count == 1 
                && ! nameDisplayParams.IsSlaveRegularity 
                && domainNames.Physical.DomainName.QualifiedTo == DomainField.Component )
            {
                var strbuf = new StringBuilder ( ) ;
                strbuf.Append ( channelName.IoPhysicalDevice ) ;
                strbuf.Append ( @" " ) ;
                strbuf.Append ( domainNames.Physical.DomainName.Component ) ;
                channelName.IoPhysicalDevice = strbuf.ToString ( ) ;
            }
        }

        /// <summary>
        /// Shared by all instances for information and error tracing of domain-name handling.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource ( typeof ( IoPhysicalDeviceNameDisplay ).FullName ) ;

        /// <summary>
        /// Sub-host, slot, IO index and component joined with single spaces.
        /// </summary>
        private static string FormatLocalDomainName( DomainName domainName )
        {
            StringBuilder retVal = new StringBuilder  ( ) ;
            retVal.Append  ( domainName.SubHost  ) ;
            retVal.Append  ( " " ) ;
            retVal.Append  ( domainName.Slot ) ;
            retVal.Append  ( " " ) ;
            retVal.Append  ( domainName.IOIndex  ) ;
            retVal.Append  ( " " ) ;
            retVal.Append  ( domainName.Component  ) ;
            return retVal.ToString ( ) ;
        }

        /// <summary>
        /// Host name only, used when several routes exist on a non-slave.
        /// </summary>
        private static string FormatHost( DomainName domainName )
        {
            return domainName.GetDomainFieldAsString(DomainField.HostName) ;
        }

        /// <summary>
        /// Host, slot and IO index joined with single spaces; the component is not included.
        /// </summary>
        private static string FormatHostSlotIndex( DomainName domainName )
        {
            StringBuilder retVal = new StringBuilder  ( ) ;
            retVal.Append  ( domainName.GetDomainFieldAsString(DomainField.HostName)  ) ;
            retVal.Append  ( " " ) ;
            retVal.Append  ( domainName.Slot ) ;
            retVal.Append  ( " " ) ;
            retVal.Append ( domainName.IOIndex ) ;
            return retVal.ToString ( ) ;
        }
    }
}
