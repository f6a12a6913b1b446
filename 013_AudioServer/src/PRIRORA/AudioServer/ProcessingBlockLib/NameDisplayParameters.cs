/*
 * Carries the inputs that name-display code reads as one object, filled once by the internal
 * constructor and read through internal properties: the name function, its current value, the
 * default and master names, regularity data and input route names.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class NameDisplayParameters
    {
        /// <summary>
        /// constructor
        /// </summary>
        internal NameDisplayParameters(NameGenericFunction nameGenFunc, NameValueEventArgs value, string defaultLongName, string defaultShortName,
            string masterLongName, string masterShortName, bool isSlaveRegularity, AssignerRegularity nameFuncRegularity, int nameFuncRegular, List<DomainDisplayNames> inputRouteNames)
        {
            NameGenericFunction = nameGenFunc;
            CurrentDisplayVal = value;
            DefaultLongName = defaultLongName;
            DefaultShortName = defaultShortName;
            MasterLongName = masterLongName;
            MasterShortName = masterShortName;
            IsSlaveRegularity = isSlaveRegularity;
            NameFuncRegularity = nameFuncRegularity;
            NameFuncRegular = nameFuncRegular;
            InputRouteNames = inputRouteNames;
        }

        /// <summary>
        /// StandardNameDisplay uses this to find the single master and the containing block's
        /// format component info.
        /// </summary>
        internal NameGenericFunction NameGenericFunction { get; set; }

        /// <summary>
        /// Its LongNameEditStatus decides whether the function's own LongName or the default and
        /// master names are shown.
        /// </summary>
        internal NameValueEventArgs CurrentDisplayVal { get; set; }

        internal string DefaultLongName { get; set; }

        internal string DefaultShortName { get; set; }

        /// <summary>
        /// These are used for a slave whose master name exists but was not edited by the user.
        /// </summary>
        internal string MasterLongName { get; set; }

        internal string MasterShortName { get; set; }

        /// <summary>
        /// This gates both the master lookup and the format component label.
        /// </summary>
        internal bool IsSlaveRegularity { get; set; }

        internal AssignerRegularity NameFuncRegularity { get; set; }

        internal int NameFuncRegular { get; set; }

        /// <summary>
        /// The list reference is stored as passed, so later changes to the caller's list show here.
        /// </summary>
        internal List<DomainDisplayNames> InputRouteNames { get; set; }
    }
}
