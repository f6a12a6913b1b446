/*
 * Carries a list of strings as a value, which can be null. It provides a search for the longest
 * entry within a length limit, a clone that copies the list, and log text that handles a null
 * list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ProtoBuf;
using PRIRORA.UtilsLib;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Both KnownType and ProtoInclude name the subclass, so each serializer can handle it. Tag 100
    /// must not clash with member 1.
    /// </summary>
    [DataContract]
    [KnownType(typeof(FunctionLabelStringListValueEventArgs))]
    [ProtoContract]
    [ProtoInclude(100, typeof(FunctionLabelStringListValueEventArgs))]
    public class StringListValueEventArgs : ValueEventArgs
    {
        public StringListValueEventArgs(List<string> stringListValue)
        {
            StringListValue = stringListValue;
        }
        
        public StringListValueEventArgs()
        {
            StringListValue = null;
        }

        /// <summary>
        /// The value being reported/assigned/answered
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public List<string> StringListValue { get; set; }

        /// <summary>
        /// A limit of int.MaxValue accepts every length, so this finds the longest entry overall.
        /// </summary>
        public string LongestString()
        {
            return StringNotLongerThan(int.MaxValue);
        }

        /// <summary>
        /// The first entry of the greatest length wins, because the test is strictly greater. For
        /// example, ["ab","abcd","xyz"] with a limit of 3 goes from "" to "ab", skips "abcd" as too
        /// long, and takes "xyz". An empty or null list gives an empty string, but a null entry
        /// throws when its Length is read.
        /// </summary>
        public string StringNotLongerThan(int maxChars)
        {
            if (StringListValue==null)
            {
                return string.Empty;
            }

            return StringListValue.Aggregate(string.Empty, (longestSoFar, curLegend) => (curLegend.Length>longestSoFar.Length && curLegend.Length<=maxChars) ? curLegend : longestSoFar);
        }

        /// <summary>
        /// Gives the clone a new list holding the same string references, so adding or removing
        /// items in either list does not affect the other. When the list is null, the clone keeps
        /// whatever base.Clone set.
        /// </summary>
        public override object Clone()
        {
            object result = base.Clone();
            var slresult = result as StringListValueEventArgs;

            if (StringListValue!=null)
            {
                slresult.StringListValue = new List<string>(StringListValue.Count);
                StringListValue.ForEach(item => slresult.StringListValue.Add(item));
            }
            return slresult;
        }

        public override string ToString()
        {
            if (StringListValue == null)
            {
                return base.ToString() + " (null list)";
            }

            return base.ToString() + " " + StringListValue.AsString(false, true, " ", null, null);
        }
    }
}
