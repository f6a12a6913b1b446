/*
 * Carries a list of strings as an event value and can pick out the longest entry, optionally under
 * a length cap. Clone relies on base.Clone for the shared fields and then gives the copy its own
 * list, so editing one list does not change the other. The parameterless constructor leaves the
 * list null, and the lookup and ToString handle that case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[ProtoInclude(100, typeof(FunctionLabelStringListValueEventArgs))]
	[KnownType(typeof(FunctionLabelStringListValueEventArgs))]
	[DataContract]
	public class StringListValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public List<string> StringListValue { get; private set; }

		public StringListValueEventArgs(List<string> stringListValue)
		{
			StringListValue = stringListValue;
		}

		public StringListValueEventArgs()
		{
			StringListValue = null;
		}

		public string LongestString() => StringNotLongerThan(int.MaxValue);

		public string StringNotLongerThan(int maxChars)
		{
			if (StringListValue == null)
				return string.Empty;

			// Aggregate starts with the first entry and replaces the candidate only with a
			// strictly longer entry of at most maxChars characters, so ties keep the earlier
			// entry; an empty, non-null list makes Aggregate throw InvalidOperationException.
			return StringListValue.Aggregate((longestSoFar, curLegend) =>
				curLegend.Length > longestSoFar.Length && curLegend.Length <= maxChars ? curLegend : longestSoFar);
		}

		public override object Clone()
		{
            var result = base.Clone();

            var slresult = result as StringListValueEventArgs;

            // When the source list is null the clone keeps whatever base.Clone gave it; otherwise
            // it gets a new list holding the same strings in the same order.
            if (StringListValue != null)
            {
                slresult.StringListValue = new List<string>(StringListValue.Count);
                StringListValue.ForEach(
                    delegate (string item)
                    {
                        slresult.StringListValue.Add(item);
                    }
                    );
            }

            return slresult;
		}

		public override string ToString()
		{
			if (StringListValue == null)
				return base.ToString() + " (null list)";
			return base.ToString() + " " + StringListValue.AsString(false, true, " ", null, null);
		}
	}
}
