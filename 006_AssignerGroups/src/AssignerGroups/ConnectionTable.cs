using System;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {
/// <summary>
/// Key made of a regularity, a regular value and an index, used to build FunctionGroupIds.
/// </summary>
public class ConnectionTable : ProjectOptions {
	private PRIRORA.NetworkTypes.AssignerRegularity regularity;
	private int regular;
	private int index;

	/// <summary>
	/// Gets the regularity of the key.
	/// </summary>
	public PRIRORA.NetworkTypes.AssignerRegularity Regularity {
		get { return regularity; }
		private set { regularity = value; }
	}

	/// <summary>
	/// Gets the regular value of the key.
	/// </summary>
	public int Regular {
		get { return regular; }
		private set { regular = value; }
	}

	/// <summary>
	/// Gets the index of the key.
	/// </summary>
	public int Index {
		get { return index; }
		private set { index = value; }
	}
	
	/// <summary>
	/// Initializes a new instance of the ConnectionTable class.
	/// </summary>
	/// <param name="regularity">
	/// The regularity.
	/// </param>
	/// <param name="regular">
	/// The regular value.
	/// </param>
	/// <param name="index">
	/// The index.
	/// </param>
	public ConnectionTable(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index) {
		Regularity = regularity;
		Regular = regular;
		Index = index;
	}
	
	/// <summary>
	/// Builds a FunctionGroupId from this key, keeping the key's regularity, regular value and
	/// index, with countryCode as the id.
	/// </summary>
	public PRIRORA.NetworkTypes.FunctionGroupId JoinAspect(string countryCode)
	{
		return new PRIRORA.NetworkTypes.FunctionGroupId(countryCode, Regularity, Regular, Index);
	}
	/// <summary>
	/// Uses parentVersion in place of Index, so the returned id can differ from this key in its
	/// last part.
	/// </summary>
	public PRIRORA.NetworkTypes.FunctionGroupId JoinAspect(string countryCode, int parentVersion)
	{
		return new PRIRORA.NetworkTypes.FunctionGroupId(countryCode, Regularity, Regular, parentVersion);
	}
	/// <summary>
	/// Determines whether the given ConnectionTable is equal to the current ConnectionTable.
	/// </summary>
	/// <param name="other">
	/// The other.
	/// </param>
	/// <returns>
	/// Returns a value indicating whether the given ConnectionTable is equal to the current ConnectionTable.
	/// </returns>
	public bool UnregisterEditor(ConnectionTable other) {
		if(object.ReferenceEquals(other, null))
			return false;

		if(object.ReferenceEquals(this, other))
			return true;

		// Requires the exact same runtime type, so an instance of a derived class never equals a
		// plain ConnectionTable with the same values.
		if(other.GetType() != GetType())
			return false;

		return Regularity == other.Regularity && Regular == other.Regular && Index == other.Index;
	}

	/// <summary>
	/// Determines whether the given object is equal to the current ConnectionTable.
	/// </summary>
	/// <param name="other">
	/// The other.
	/// </param>
	/// <returns>
	/// Returns a value indicating whether the given object is equal to the current ConnectionTable.
	/// </returns>
	public override bool Equals(object other) {
		return UnregisterEditor(other as ConnectionTable);
	}

	/// <summary>
	/// Returns a hash code for the current ConnectionTable.
	/// </summary>
	/// <returns>
	/// Returns A hash code for the current ConnectionTable.
	/// </returns>
	public override int GetHashCode() {
		// XOR of the three parts, so equal keys hash alike; swapped values collide, e.g. regular 2
		// with index 3 and regular 3 with index 2 give the same hash.
		return Convert.ToInt32(Regularity) ^ Regular ^ Index;
	}
}
}
