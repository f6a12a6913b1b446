#region using

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Options;

#endregion

namespace PRIRORA.NetworkTypes.LicenceManagerArgs
{
	/// <summary>
	/// This class is a file transfer friendly, immutable, DataContract. 
	/// This is the flattened data for a single displayable line of information corresponding to an LicenceContainer.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	[ProtoBuf.ProtoContract]
	public class LicenceDetailDisplayValues : System.IEquatable<LicenceDetailDisplayValues>
	{
		/// <summary>
		/// Public accessor of this object's key.
		/// This attribute displays the Host ID of a specific licence. Field is set by the console.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(1)]
		public string Key { get; private set; }

		/// <summary>
		/// Public accessor of the feature names.
		/// This attribute displays the Feature name eg DynamicAutomation . Field is set by the console.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(2)]
		public string Feature { get; private set; }

		/// <summary>
		/// Public accessor of the version number.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(3)]
		public int Version { get; private set; }

		/// <summary>
		/// Public accessor of the expiry date.
		/// This attribute displays the licence validity. Field is set by the console.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(4)]
		public System.DateTime ExpiryDate { get; private set; }

		/// <summary>
		/// Public accessor for seeing if a licence value is valid. 
		/// This attribute displays the validity of a licence and is set by components processing licences.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(5)]
		public bool IsValid { get; private set; }

		/// <summary>
		/// Public accessor to see if the licence has expired.
		/// This attribute displays if the licence has been expired and is set by components processing licences.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(6)]
		public bool IsExpired { get; private set; }

		/// <summary>
		/// Public accessor of the start date.
		/// This attribute displays the date from which the licence applies.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(7)]
		public System.DateTime StartDate { get; private set; }

		/// <summary>
		/// Public accessor of the IsPerpetualLicence.
		/// This attribute displays if the licence is perpetual.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(8)]
		public bool IsPerpetualLicence { get; private set; }

		/// <summary>
		/// Public accessor of the IsPartialHardwareMatch property.
		/// This attribute displays if the license has been partially matched and is set by components processing licences.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(9)]
		public bool IsPartialHardwareMatch { get; private set; }

		/// <summary>
		/// Public accessor of the ValidityDetails property.
		/// This attribute displays the user-readable message provided by the licensing software when the licence was last processed.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(10)]
		public string ValidityDetails { get; private set; }


		/// <summary>
		/// Public constructor of the object, with no arguments.
		/// </summary>
		public LicenceDetailDisplayValues()
		{
		}

		/// <summary>
		/// Public constructor where all parameters of the object are populated. 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="feature"></param>
		/// <param name="version"></param>
		/// <param name="expiry"></param>
		/// <param name="isValid"></param>
		/// <param name="isExpired"></param>
		/// <param name="start"></param>
		/// <param name="isPerpetual"></param>
		/// <param name="isPartialHardwareMatch"></param>
		/// <param name="validityDetails"></param>
		public LicenceDetailDisplayValues(
			string key,
			string feature,
			int version,
			System.DateTime expiry,
			bool isValid,
			bool isExpired,
			System.DateTime start,
			bool isPerpetual,
			bool isPartialHardwareMatch,
			string validityDetails
		)
		{
			Key = key;
			Feature = feature;
			Version = version;
			ExpiryDate = expiry;
			IsValid = isValid;
			IsExpired = isExpired;
			StartDate = start;
			IsPerpetualLicence = isPerpetual;
			IsPartialHardwareMatch = isPartialHardwareMatch;
			ValidityDetails = validityDetails;
		}

		/// <summary>
		/// Compares against another instance for equality.
		/// </summary>
		/// <param name="other"></param>
		/// <returns>Returns true if the other object is exactly equal.</returns>
		public bool Equals(LicenceDetailDisplayValues other)
		{
			// A null argument is never equal to an instance.
			if (other == null)
			{
				return false;
			}
			else if (ReferenceEquals(this, other))
			{
				return true;
			}
			else 
			{
				// Strings are compared ordinally and so case-sensitively. ExpiryDate and StartDate
				// match on calendar day only, so two times on the same day count as equal.
				return Key.Equals(other.Key, System.StringComparison.Ordinal) &&
				Feature.Equals(other.Feature, System.StringComparison.Ordinal) &&
				Version == other.Version &&
				ExpiryDate.Year == other.ExpiryDate.Year &&
				ExpiryDate.Month == other.ExpiryDate.Month &&
				ExpiryDate.Day == other.ExpiryDate.Day &&
				IsValid.Equals(other.IsValid) &&
				IsExpired.Equals(other.IsExpired) &&
				StartDate.Year == other.StartDate.Year &&
				StartDate.Month == other.StartDate.Month &&
				StartDate.Day == other.StartDate.Day &&
				IsPerpetualLicence.Equals(other.IsPerpetualLicence) &&
				IsPartialHardwareMatch.Equals(other.IsPartialHardwareMatch) &&
				ValidityDetails.Equals(other.ValidityDetails, System.StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// Compares two LicenceDetailDisplayValues for equality.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns>Returns true if the two LicenceDetailDisplayValues are equal. Returns false if they are not.</returns>
		public static bool operator ==(LicenceDetailDisplayValues left, LicenceDetailDisplayValues right)
		{
			// The static object.Equals returns true when both are null and false when only one is.
			// Otherwise it calls the virtual Equals(object), so the operators need no null checks
			// of their own.
			return Equals(left, right);
		}

		/// <summary>
		/// Compares two LicenceDetailDisplayValues for inequality.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns>Returns false if the two LicenceDetailDisplayValues are equal. Returns true if they are not.</returns>
		public static bool operator !=(LicenceDetailDisplayValues left, LicenceDetailDisplayValues right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// Builds a short string representation of this object.
		/// </summary>
		/// <returns>Shortform string representing this object.</returns>
		public string ToShortString()
		{
			// Minutes are kept but seconds are always written as 00. For example, 14:37:52 prints
			// as "_14_37_00". InvariantCulture keeps the digits and separators the same on every
			// machine.
			return new StringBuilder(128)
				.Append("[")
				.Append(Key)
				.Append(",")
				.Append(Feature)
				.Append(",From:")
				.Append(StartDate.ToString("yyyy_MM_dd_HH_mm_00", System.Globalization.CultureInfo.InvariantCulture))
				.Append(",To:")
				.Append(ExpiryDate.ToString("yyyy_MM_dd_HH_mm_00", System.Globalization.CultureInfo.InvariantCulture))
				.Append(",Perp:")
				.Append(IsPerpetualLicence)
				.Append(",Val:")
				.Append(IsValid)
				.Append(",Part:")
				.Append(IsPartialHardwareMatch)
				.Append(",Exp:")
				.Append(IsExpired)
				.Append("]")
				.ToString();
		}

		/// <summary>
		/// A looser comparison than Equals: Version, StartDate and IsPerpetualLicence are ignored.
		/// Expiry still matches on calendar day only.
		/// </summary>
		public bool Version1ToVersion2Equals(LicenceDetailDisplayValues other)
		{
			if (other == null)
			{
				return false;
			}

			// The runtime types must match exactly, so a derived instance never matches a base
			// instance here, unlike in Equals.
			if (other.GetType() != GetType())
			{
				return false;
			}

			return Key.Equals(other.Key, System.StringComparison.Ordinal) &&
			       Feature.Equals(other.Feature, System.StringComparison.Ordinal) &&
			       ExpiryDate.Year == other.ExpiryDate.Year &&
			       ExpiryDate.Month == other.ExpiryDate.Month &&
			       ExpiryDate.Day == other.ExpiryDate.Day &&
			       IsValid.Equals(other.IsValid) &&
			       IsExpired.Equals(other.IsExpired) &&
			       IsPartialHardwareMatch.Equals(other.IsPartialHardwareMatch) &&
			       ValidityDetails.Equals(other.ValidityDetails, System.StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The type pattern also fails for null, so a null argument returns false.
			if (!(obj is LicenceDetailDisplayValues other))
			{
				return false;
			}

			return Equals(other);
		}

		public override int GetHashCode()
		{
            unchecked
            {
                // Fields are folded in with the usual multiply-by-397-then-XOR pattern. Unchecked
                // lets the multiplications wrap on overflow instead of throwing.
                int hashCode = (Key != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(Key) : 0);

                hashCode = (hashCode*397) ^ (Feature != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(Feature) : 0);
                hashCode = (hashCode*397) ^ Version;
                hashCode = (hashCode*397) ^ ExpiryDate.GetHashCode();
                hashCode = (hashCode*397) ^ IsValid.GetHashCode();
                hashCode = (hashCode*397) ^ IsExpired.GetHashCode();
                hashCode = (hashCode*397) ^ StartDate.GetHashCode();
                hashCode = (hashCode*397) ^ IsPerpetualLicence.GetHashCode();
                hashCode = (hashCode*397) ^ IsPartialHardwareMatch.GetHashCode();
                hashCode = (hashCode*397) ^ (ValidityDetails != null ? ValidityDetails.GetHashCode() : 0);

                return hashCode;
            }
		}
	}

	[System.Runtime.Serialization.DataContract]
	[ProtoBuf.ProtoContract]
	public class LicenceDetailsListValueEventArgs : ValueEventArgs
	{
		#region IValueEventArgs

		/// <summary>
		/// The contained list can be changed after construction, so this payload is not treated as
		/// immutable.
		/// </summary>
		public override bool CanBeConsideredImmutable { get { return false; } }
		#endregion

		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(1)]
		public List<LicenceDetailDisplayValues> LicenceDetailList { get; private set; }

		[System.Runtime.Serialization.DataMember]
		[ProtoBuf.ProtoMember(2)]
		public string ConsoleId { get; private set; }


		/// <summary>
		/// Public constructor where all parameters of the object are populated. 
		/// </summary>
		/// <param name="licences"></param>
		/// <param name="consoleId"></param>
		public LicenceDetailsListValueEventArgs(List<LicenceDetailDisplayValues> licences, string consoleId)
		{
			// The list is stored by reference, not copied, and may be null if null is passed.
			LicenceDetailList = licences;
			ConsoleId = consoleId;
		}

		public LicenceDetailsListValueEventArgs()
		{
			// The parameterless constructor is used by the serializers. It starts with an empty
			// list, so a default-built payload has a non-null list.
			LicenceDetailList = new List<LicenceDetailDisplayValues>();
		}
	}
}
