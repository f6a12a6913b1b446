/*
 * Abstract base for IRepresentsNameValue whose long name, short name and format component each
 * return an empty string.
 */
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;

namespace PRIRORA.DisplayUtils
{
    internal abstract class EmptyNameValue: IRepresentsNameValue
    {
        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected EmptyNameValue()
        {
        }

        public string LongName
        { get { return String.Empty; } }

        public string ShortName
        { get { return String.Empty; } }
        public string FormatComponent
        { get { return String.Empty; } }
    }
}
