/*
 * A read-only table mapping local sub-host IDs to formatters that turn a domain name into a short
 * display label. Most formatters prefix a fixed tag or the sub-host name. They then add the first
 * space-separated token of the slot and an IO index abbreviated by LocalIoIndexNameDisplayHandler.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public static class LocalDomainNameDisplayHandlers
    {        
        /// <summary>
        /// Takes a domain name and returns the label shown for it.
        /// </summary>
        public delegate string DomainNameDisplayHandler(DomainName domainName);

        /// <summary>
        /// EffectsLoop shares FormatMadi, and Aux and Stem share FormatSubHostSlot, so those pairs
        /// produce identically shaped labels.
        /// </summary>
        private static readonly Dictionary<SubHostID , DomainNameDisplayHandler > handlers = new Dictionary<SubHostID , DomainNameDisplayHandler > ( ) {
            { SubHostID.AflBus , FormatAsynchronousForwardLink } ,
            { SubHostID.Aux , FormatSubHostSlot } ,
            { SubHostID.MixMinus , FormatAssignerSecondary } ,
            { SubHostID.Stem , FormatSubHostSlot } ,
            { SubHostID.TrackBus , FormatAutomationSecondary } ,
            { SubHostID.Channel , FormatConsolePrimary } ,
            { SubHostID.EffectsRack , FormatConsoleSecondary } ,
            { SubHostID.Madi , FormatMadi } ,
            { SubHostID.EffectsLoop , FormatMadi } ,
            { SubHostID.Master , FormatPowerPrimary } ,
            { SubHostID.MonitorSection , FormatPowerSecondary } ,
            { SubHostID.PflBus , FormatStubPrimary } ,
            { SubHostID.DryChannel , FormatStudioPrimary } ,
            { SubHostID.StudioMonitor , FormatStudioSecondary } ,
        } ;

        /// <summary>
        /// Wraps the same dictionary, so callers can look handlers up but cannot add or replace
        /// them.
        /// </summary>
        private static readonly ReadOnlyDictionary<SubHostID , DomainNameDisplayHandler> readOnlyHandlers = new ReadOnlyDictionary<SubHostID , DomainNameDisplayHandler> ( handlers ) ;

        /// <summary>
        /// Used by IoPhysicalDeviceNameDisplay with TryGetValue; a missing sub-host returns null
        /// there.
        /// </summary>
        public static ReadOnlyDictionary<SubHostID , DomainNameDisplayHandler> Handlers => readOnlyHandlers ;

        /// <summary>
        /// Slot "3" gives "AFL 3".
        /// </summary>
        private static string FormatAsynchronousForwardLink ( DomainName domainName )
        {
            var retVal = new StringBuilder ( ) ;
            retVal.Append ( @"AFL" ) ;
            retVal.Append ( @" " ) ;
            retVal.Append ( domainName.Slot ) ;
            return retVal.ToString ( ) ;
        }

        /// <summary>
        /// Uses Aux abbreviations even for Stem, which maps to the same ones. Sub-host "Aux", slot
        /// "4 L" and IO index "Insert Send" give "Aux 4 Ins"; an "Output" index adds nothing and
        /// gives "Aux 4".
        /// </summary>
        private static string FormatSubHostSlot( DomainName domainName )
        {
            StringBuilder returnValue = new StringBuilder  ( ) ;
            returnValue.Append  ( domainName.SubHost  ) ;
            returnValue.Append  ( @" " ) ;
            var parts = domainName.Slot.Split ( ' ' ) ;
            returnValue.Append ( parts.Length >= 1 ? parts [0] : domainName.Slot ) ;

            var ioIndex = LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.Aux, domainName.IOIndex);
            if (!string.IsNullOrEmpty(ioIndex))
            {
                returnValue.Append(@" ");
                returnValue.Append(ioIndex);
            }
            return returnValue.ToString  ( ) ;
            }

        /// <summary>
        /// Same shape as FormatSubHostSlot, but with the fixed tag "MM": slot "2 A" and IO index
        /// "Output" give "MM 2".
        /// </summary>
        private static string FormatAssignerSecondary(DomainName domainName)
        {
            StringBuilder retVal = new StringBuilder();
            retVal.Append("MM");
            retVal.Append(@" ");
            var parts = domainName.Slot.Split(' ');
            retVal.Append(parts.Length >= 1 ? parts[0] : domainName.Slot);

            var ioIndex = LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString(SubHostID.Aux, domainName.IOIndex);
            if (!string.IsNullOrEmpty(ioIndex))
            {
                retVal.Append(@" ");
                retVal.Append(ioIndex);
            }
            return retVal.ToString();
        }

        /// <summary>
        /// The slot needs at least three space-separated tokens, or the indexing throws and the
        /// caller's fallback applies. Slot "x 2 3" and IO index "5" give "TL5 (C2 3)".
        /// </summary>
        private static string FormatAutomationSecondary( DomainName domainName )
        {
            StringBuilder returnValue = new StringBuilder  ( ) ;
            returnValue.Append  ( "TL" ) ;
            returnValue.Append  ( domainName.IOIndex  ) ;
            returnValue.Append  ( @" (C" ) ;
            var parts = domainName.Slot.Split ( ' ' ) ;
            returnValue.Append  ( parts [ 1 ] ) ;
            returnValue.Append  ( @" " ) ;
            returnValue.Append ( parts [ 2 ] ) ;
            returnValue.Append ( @")" ) ;
            return returnValue.ToString  ( ) ;
        }

        /// <summary>
        /// A space is always written before the index, so an empty IO index leaves a trailing
        /// space. Slot "7 x" and IO index "Output" give "Chan 7 Op".
        /// </summary>
        private static string FormatConsolePrimary( DomainName domainName )
        {
            StringBuilder returnValue = new StringBuilder  ( ) ;
            returnValue.Append ( "Chan" ) ;
            returnValue.Append ( @" " ) ;
            var parts = domainName.Slot.Split ( ' ' ) ;
            returnValue.Append ( parts.Length >= 1 ? parts [ 0 ] : domainName.Slot ) ;
            returnValue.Append  ( @" " ) ;
            var fgiArg = LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString ( SubHostID.Channel , domainName.IOIndex ) ;
            returnValue.Append ( fgiArg ) ;
            return returnValue.ToString  ( ) ;
        }

        /// <summary>
        /// Slot "Rack 2, Slot 5 \nReverb" gives "Reverb (R2,S5)". Slot "Rack 2, Delay" gives
        /// "Delay". Any other text is returned unchanged.
        /// </summary>
        private static string FormatConsoleSecondary( DomainName domainName )
        {
            StringBuilder retVal = new StringBuilder  ( ) ;

            Regex myRegex = new Regex("Rack [0-9]+, Slot [0-9]+ \n");
            // Exactly one match is required; text repeating the pattern falls through to the next
            // check.
            if (myRegex.Matches(domainName.Slot).Count == 1)
            {
                string[] parts = domainName.Slot.Split('\n');
                var write = parts[1].TrimStart(' ');

                // Trimming first drops the space before the newline; the comma split then leaves "
                // Slot 5", whose leading space the replacement consumes.
                string[] parts2 = parts[0].TrimEnd(' ').Split(',');
                var rack = parts2[0].Replace("Rack ", "R");
                var slot = parts2[1].Replace(" Slot ", "S");

                retVal.Append(write);
                retVal.Append(" (");
                retVal.Append(rack);
                retVal.Append(",");
                retVal.Append(slot);
                retVal.Append(")");
                return retVal.ToString();
            }

            Regex myRegex2 = new Regex("Rack [0-9]+, ");
            // The text after the first comma, with leading spaces removed, becomes the whole
            // label.
            if (myRegex2.Matches(domainName.Slot).Count == 1)
            {
                string[] parts = domainName.Slot.Split(',');
                return parts[1].TrimStart(' ');
            }
            // Proceed with normal behaviour.
            return domainName.Slot;
        }

        /// <summary>
        /// Uses only the IO index; slot and sub-host are ignored, so index "3" gives "MADI 3".
        /// </summary>
        private static string FormatMadi( DomainName domainName )
        {
            StringBuilder retVal = new StringBuilder  ( ) ;
            retVal.Append  ( "MADI " ) ;
            retVal.Append  ( domainName.IOIndex  ) ;
            return retVal.ToString  ( ) ;
        }

        /// <summary>
        /// Master abbreviations apply: index "Monitor Output" with slot "1 x" gives
        /// "&lt;sub-host&gt; 1 Mon".
        /// </summary>
        private static string FormatPowerPrimary( DomainName domainName )
        {
            StringBuilder retVal = new StringBuilder  ( ) ;
            retVal.Append  ( domainName.SubHost  ) ;
            retVal.Append  ( " " ) ;
            string[] parts = domainName.Slot.Split ( ' ' ) ;
            retVal.Append ( parts.Length >= 1 ? parts[0]: domainName.Slot ) ;

            if ( LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString ( SubHostID.Master , domainName.IOIndex ) is var ioIndex
                && !string.IsNullOrEmpty ( ioIndex ) )
            {
                retVal.Append ( @" " ) ;
                retVal.Append ( ioIndex ) ;
            }
            return retVal.ToString  ( ) ;
        }

        /// <summary>
        /// Unlike most formatters, this one uses the whole slot rather than its first token. A
        /// space always precedes the index, which has "Insert" shortened to "Ins".
        /// </summary>
        private static string FormatPowerSecondary( DomainName domainName )
        {
            StringBuilder returnValue = new StringBuilder  ( ) ;
            returnValue.Append  ( "Mon" ) ;
            returnValue.Append  ( " " ) ;
            returnValue.Append  ( domainName.Slot ) ;
            returnValue.Append  ( " " ) ;
            var ioIndex = LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString ( SubHostID.MonitorSection , domainName.IOIndex ) ;
            returnValue.Append ( ioIndex ) ;
            return returnValue.ToString  ( ) ;
        }

        /// <summary>
        /// Slot "2" gives "PFL 2".
        /// </summary>
        private static string FormatStubPrimary( DomainName domainName )
        {
            StringBuilder retVal = new StringBuilder  ( ) ;
            retVal.Append  ( "PFL" ) ;
            retVal.Append  ( @" " ) ;
            retVal.Append  ( domainName.Slot  ) ;
            return retVal.ToString  ( ) ;
        }

        /// <summary>
        /// Uses DryChannel abbreviations: index "Record Send" adds " Rec", and "Output" adds
        /// nothing.
        /// </summary>
        private static string FormatStudioPrimary( DomainName domainName )
        {
            StringBuilder returnValue = new StringBuilder  ( ) ;
            returnValue.Append  ( domainName.SubHost  ) ;
            returnValue.Append  ( " " ) ;

            var split = domainName.Slot.Split ( ' ' ) ;
            returnValue.Append  ( split.Length >= 1 ? split [ 0 ] : domainName.Slot ) ;
            var ioIndex = LocalIoIndexNameDisplayHandler.GetLocalIOIndexCompactString ( SubHostID.DryChannel , domainName.IOIndex ) ;
            if ( ! string.IsNullOrEmpty ( ioIndex ) )
            {
                returnValue.Append ( @" " ) ;
                returnValue.Append ( ioIndex ) ;
            }

            return returnValue.ToString  ( ) ;
        }

        /// <summary>
        /// The whole slot follows the fixed prefix, so slot "B" gives "Studio Mon B".
        /// </summary>
        private static string FormatStudioSecondary(DomainName domainName)
        {
            StringBuilder retVal = new StringBuilder();
            retVal.Append("Studio Mon");
            retVal.Append(@" ");
            retVal.Append(domainName.Slot);
            return retVal.ToString();
        }

    }
}
