/*
 * Plain holder for project options: three read-write properties, each backed by a private field,
 * with no validation and no change notification.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
    // ****************************************************************************
    // *************** SyncCard Control Code (Project Options) *****************
    // ****************************************************************************
    public class ProjectOptionsStubLoader
    {
        /// <summary>
        /// Holds the caller's sequence as given, not a copy, so later changes to that collection
        /// show through, and a lazy query runs again on each enumeration; null until set.
        /// </summary>
        private IEnumerable<eFrameRate> supportedInternalFrameRates;
        private TimecodeSourceNames supportedSourceNames;
        /// <summary>
        /// Set independently of SupportedSourceNames; nothing here checks that the default is one
        /// of the supported names.
        /// </summary>
        private TimecodeSourceNames defaultSourceName;

        public IEnumerable<eFrameRate> SupportedInternalFrameRates
        {
            get
            {
                return this.supportedInternalFrameRates;
            }
            set
            {
                this.supportedInternalFrameRates = value;
            }
        }

        public TimecodeSourceNames SupportedSourceNames
        {
            get
            {
                return this.supportedSourceNames;
            }
            set
            {
                this.supportedSourceNames = value;
            }
        }

        public TimecodeSourceNames DefaultSourceName
        {
            get
            {
                return this.defaultSourceName;
            }
            set
            {
                this.defaultSourceName = value;
            }
        }
    }
}
#pragma warning restore 1591
