/*
 * Holds soft key function assignments, keyed first by SoftKeyGroupId and then by an int index, for
 * sending as a value event argument. The copying constructor rebuilds every entry.
 * GetNonNullFunctionIdDictionary patches null groups in place, and ToString prints one line per
 * assignment.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
	[DataContract]
    [ProtoContract]
	public class SoftKeyFunctionAssignmentsValueEventArgs : ValueEventArgs
	{
		/// <summary>
		/// Copies both dictionary levels and makes a new NetworkFunctionId for each entry, passing
		/// that value's Location. A null argument, a null inner dictionary or a null value throws
		/// NullReferenceException.
		/// </summary>
		public SoftKeyFunctionAssignmentsValueEventArgs(Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> funcIdDictionary)
		{
			FunctionIdDictionary = new Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>>();

			foreach (var dict in funcIdDictionary)
			{
				var oDict = new Dictionary<int, NetworkFunctionId>();

				foreach (var funcId in dict.Value)
				{
					oDict[funcId.Key] = new NetworkFunctionId(funcId.Value, intermediateLocation: funcId.Value.Location);
				}
				
				FunctionIdDictionary.Add(dict.Key, oDict);
			}
		}

		public SoftKeyFunctionAssignmentsValueEventArgs()
		{
			FunctionIdDictionary = new Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>>();
		}

		[DataMember]
        [ProtoMember(1)]
		public Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> FunctionIdDictionary { get; set; }

		/// <summary>
		/// Changes the stored dictionary itself and returns that same object, not a copy; every
		/// group whose value was null ends up sharing one empty instance.
		/// </summary>
		public Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> GetNonNullFunctionIdDictionary()
		{
			var nullFunctionId = new Dictionary<int, NetworkFunctionId>();

			// ToList snapshots the keys, so the loop never enumerates the dictionary it is writing
			// to.
			foreach (var group in FunctionIdDictionary.Keys.ToList())
			{
				if (FunctionIdDictionary[group] == null)
					FunctionIdDictionary[group] = nullFunctionId;
			}

			return FunctionIdDictionary;

		}

	    public override string ToString()
	    {
	        StringBuilder outputStringBuild = new StringBuilder();

	        foreach (var groupIdAssignments in FunctionIdDictionary)
	        {
	            foreach (var softKeyBankContent in FunctionIdDictionary[groupIdAssignments.Key])
	            {
	                outputStringBuild.AppendFormat(CultureInfo.InvariantCulture, $"{groupIdAssignments.Key}:{softKeyBankContent.Key} => {softKeyBankContent.Value}\n");
	            }
	        }

	        return outputStringBuild.ToString();
	    }
    }
}
