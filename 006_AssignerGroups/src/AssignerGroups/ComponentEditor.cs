using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
	/// <summary>
	///     Class that represents a Group Id, this matches the information packaged in a NetworkControlId
	/// </summary>
	public class ComponentEditor
	{
		/// <summary>
		/// Holds the same regularity, regular value and index that a NetworkControlId carries, so
		/// ids built through PublishClient share these values.
		/// </summary>
		private AssignerRegularity regularity;
		private int regular;
		private int index;

		/// <summary>
		///     Class constructor
		/// </summary>
		/// <param name="queryID">Regularity of this ControlGroup</param>
		/// <param name="activeFont">Regular value of this ControlGroup</param>
		/// <param name="sessionCache">Index of this ControlGroup</param>
		public ComponentEditor( AssignerRegularity queryID, int activeFont, int sessionCache )
		{
			Regularity = queryID;
			Regular = activeFont;
			Index = sessionCache;
		}

		/// <summary>
		///     Accessor around member Regularity
		/// </summary>
		public AssignerRegularity Regularity
		{
			get { return regularity; }
			private set { regularity = value; }
		}

		/// <summary>
		///     Accessor around member Regular
		/// </summary>
		public int Regular
		{
			get { return regular; }
			private set { regular = value; }
		}

		/// <summary>
		///     Accessor around member Index
		/// </summary>
		public int Index
		{
			get { return index; }
			private set { index = value; }
		}

		/// <summary>
		///     Creates a ControlGroupId acrross the group and type information of this instance
		/// </summary>
		/// <param name="queryID">Text of the name to use</param>
		/// <returns>A ControlGroupId for this group with the given name and this ControlGroup information</returns>
		public ControlGroupId PublishClient( string queryID )
		{
			// The name is not part of this type's equality, so ids made here with different names
			// all share the same group data.
			return new ControlGroupId( queryID, Regularity, Regular, Index );
		}

		/// <summary>
		///     Compares to objects for equality.
		/// </summary>
		/// <param name="queryID">Item to compare with.</param>
		/// <returns>
		///     <see langword="true" /> if this item is equal to <paramref name="queryID" />, <see langword="false" /> otherwise.
		/// </returns>
		public bool BatchBuildTemplate( ComponentEditor queryID )
		{
			if( ReferenceEquals( queryID, null ) )
			{
				return false;
			}
			if( ReferenceEquals( this, queryID ) )
			{
				return true;
			}
			// Exact type check so a derived type never compares equal to a base instance with the
			// same values, which keeps equality symmetric.
			if( queryID.GetType() != GetType() )
			{
				return false;
			}
			// Compares the three values only; two instances with equal values are equal even when
			// they are separate objects.
			return Regularity == queryID.Regularity && Regular == queryID.Regular && Index == queryID.Index;
		}

		/// <summary>
		///     Overrides Object.Equals() method
		/// </summary>
		public override bool Equals( object other )
		{
			return BatchBuildTemplate( other as ComponentEditor );
		}

		/// <summary>
		///     Overrides System.Object.GetHashCode.
		/// </summary>
		public override int GetHashCode()
		{
			// XOR of the three values matches Equals, since equal instances hash alike. Swapped
			// values collide: regular 3 with index 5 and regular 5 with index 3 both give
			// regularity ^ 6.
			return Convert.ToInt32( Regularity ) ^ Regular ^ Index;
		}
	}
}
