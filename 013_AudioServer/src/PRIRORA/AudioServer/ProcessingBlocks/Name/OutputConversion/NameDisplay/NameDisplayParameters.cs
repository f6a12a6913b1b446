/*
 * Holds, unchanged, the values that name-display code needs to work out a display name. These are
 * the name function, its current value, the default and master long and short names, slave status,
 * regularity and regular, and the input route names. Everything is set once in the constructor and
 * exposed through read-only properties.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

using AudioServer;
using PRIRORA.AudioServer.ProcessingBlockLib;

namespace PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay
{
    public class NameDisplayParameters
    {
        /// <summary>
        /// Nothing is checked for null. isSlaveRegularity is stored as given and is not derived
        /// from nameFuncRegularity.
        /// </summary>
        internal NameDisplayParameters(NameGenericFunction nameFunction, NameValueEventArgs currentDisplayVal,
            string defaultLongName, string defaultShortName, string masterLongName,
            string masterShortName, bool isSlaveRegularity, AssignerRegularity nameFuncRegularity, int nameFuncRegular,
            List<DomainDisplayNames> inputRouteNames)
        {
            this.nameFunction = nameFunction;
            this.currentDisplayVal = currentDisplayVal;
            this.defaultLongName = defaultLongName;
            this.defaultShortName = defaultShortName;
            this.masterLongName = masterLongName;
            this.masterShortName = masterShortName;
            this.isSlaveRegularity = isSlaveRegularity;
            this.nameFuncRegularity = nameFuncRegularity;
            this.nameFuncRegular = nameFuncRegular;
            this.inputRouteNames = inputRouteNames;
        }

        internal NameGenericFunction NameGenericFunction
        {
            get { return nameFunction; }
        }

        internal NameValueEventArgs CurrentDisplayVal
        {
            get { return currentDisplayVal; }
        }


        internal string DefaultLongName
        {
            get { return defaultLongName; }
        }

        internal string DefaultShortName
        {
            get { return defaultShortName; }
        }

        internal string MasterLongName
        {
            get { return masterLongName; }
        }

        internal string MasterShortName
        {
            get { return masterShortName; }
        }

        internal bool IsSlaveRegularity
        {
            get { return isSlaveRegularity; }
        }

        internal AssignerRegularity NameFuncRegularity
        {
            get { return nameFuncRegularity; }
        }

        internal int NameFuncRegular
        {
            get { return nameFuncRegular; }
        }

        /// <summary>
        /// Returns the same list object the caller passed in, so additions or removals made by
        /// either side are visible to the other.
        /// </summary>
        internal List<DomainDisplayNames> InputRouteNames
        {
            get { return inputRouteNames; }
        }

        private readonly NameGenericFunction nameFunction;

        private readonly NameValueEventArgs currentDisplayVal;

        private readonly string defaultLongName;

        private readonly string defaultShortName;

        private readonly string masterLongName;

        private readonly string masterShortName;

        private readonly bool isSlaveRegularity;

        private readonly AssignerRegularity nameFuncRegularity;

        private readonly int nameFuncRegular;
        /// <summary>
        /// Only the reference is read-only; the list contents can still change.
        /// </summary>
        private readonly List<DomainDisplayNames> inputRouteNames;
    }
}
