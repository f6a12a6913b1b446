using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.Routing
{
	public static class RoutingDomainExtensions
	{
		/// <summary>
		/// List extension that removes the items whose address is not found in the argument.
		/// </summary>
		/// <returns>The items removed from the list</returns>
		public static RoutingDomain[] RemoveOrphans( this List<RoutingDomain> list, IEnumerable<RoutingDomain> argument )
		{
			string[] argumentAddresses = argument.Select( routingDomain => routingDomain.AddressString ).ToArray( );
			// Matching is by AddressString. Every list item whose address is absent is removed,
			// including duplicates.
			var removeItems = list.Where( n => !argumentAddresses.Contains( n.AddressString ) ).ToArray( );
			if ( removeItems.Length > 0 )
				foreach ( var removeItem in removeItems )
					list.Remove( removeItem );
			return removeItems;
		}

		/// <summary>
		/// List extension that adds adoptees to the given list.
		/// </summary>
		/// <param name="list">A list to add adoptees to.</param>
		/// <param name="argument">The IEnumerable containing new child nodes. An adopted child node is added at the IEnumerable's index; if the node collides with an existing node, the existing node is shifted up one.</param>
		/// <returns> Array of successfully adopted nodes </returns>
		public static RoutingDomain[] AddAdoptees( this List<RoutingDomain> list, IEnumerable<RoutingDomain> argument )
		{
			string[] existingAddresses = list.Select( routingDomain => routingDomain.AddressString ).ToArray( );
			var adoptees = argument.Select( ( domain, index ) => new { domain, index } )
				.Where( indexedDomain => !existingAddresses.Contains( indexedDomain.domain.AddressString ) )
				.ToArray( );
			if ( adoptees.Length > 0 ) foreach ( var adoptee in adoptees )
			{
				// The list receives a deep clone, but the returned array holds the original
				// argument items.
				RoutingDomain childDomain = (RoutingDomain)adoptee.domain.DeepClone( );
				// Adoptees are handled in ascending argument index, so earlier inserts shift later
				// positions. For example, list [A,C] and argument [A,B,C,D] give B inserted at 1,
				// making [A,B,C], then D appended because 3 equals Count.
				if ( adoptee.index >= list.Count ) list.Add( childDomain );
				else list.Insert( adoptee.index, childDomain );
			}
			return adoptees.Select( adoptee => adoptee.domain ).ToArray( );
		}

		/// <summary>
		/// This method picks a sequence of RoutingDomains that may be used to build a contiguous routing path, given a target and its lineage.
		/// </summary>
		/// <param name="target">A RoutingDomain with a SourceAddress</param>
		/// <param name="lineageOfTarget">The lineage of target</param>
		/// <returns>The IEnumerable who's items, respectively, define a schema traversable by XAddress</returns>
		public static IEnumerable<RoutingDomain> PickRoutableRange( this RoutingDomain target, IEnumerable<RoutingDomain> lineageOfTarget )
		{
			RoutingDomain[] lineageArray = lineageOfTarget.ToArray( );
			// Because this method uses yield, neither ArgumentException is thrown when it is
			// called; both are thrown on the first MoveNext of the result.
			if ( lineageArray.All( d => d.AddressString != target.AddressString ) ) throw new ArgumentException( "Provided lineage does not contain target", "lineageOfTarget" );
			// The parent is searched only among lineage entries that come before the target.
			// Nested.Contains matches by equality, not by AddressString.
			var parentOfTarget = lineageArray.TakeWhile( d => d.AddressString != target.AddressString ).FirstOrDefault( d => d.Nested != null && d.Nested.Contains( target ) );
			if ( parentOfTarget == null ) throw new ArgumentException( "Provided lineage does not contain parent of target", "lineageOfTarget" );
			IEnumerable<RoutingDomain> brotherDomain = null;
			switch ( parentOfTarget.Arrangement )
			{
				case PRIRORA.NetworkTypes.IODevice.Arrangement.Contiguous:
					// SkipWhile keeps the target itself as the first element, so the target is
					// returned too if it passes the routable filter.
					brotherDomain = parentOfTarget.Nested.SkipWhile( child => child.AddressString != target.AddressString );
					break;
				default:
					RoutingDomain grandparent = lineageArray.TakeWhile( ancestor => ancestor.AddressString != parentOfTarget.AddressString ).FirstOrDefault( ancestor => ancestor.Nested != null && ancestor.Nested.Contains( parentOfTarget ) );
					if ( grandparent != null ) {
						// The search starts at parentOfTarget itself, matched by reference, so the
						// parent's following siblings and the parent are included.
						var oldSiblings = grandparent.Nested.SkipWhile( n => n != parentOfTarget );
						var newSiblings = PaneTokenPaneSite.RebuildNode( PaneTokenPaneSite.RebuildNode( oldSiblings.Select( siblingOfParent => siblingOfParent.Nested.FirstOrDefault( d => d.DisplayName == target.DisplayName ) ) ).SelectMany( cousinOfTarget => cousinOfTarget.Nested ) );
						brotherDomain = newSiblings;
					} else {
						// With no grandparent, the result is an empty sequence.
						yield break;
					}
					break;
			}
			foreach ( var domain in brotherDomain.Where( d => d.SubjectIsRoutable && !d.SubjectIsRouted ) )
				yield return domain;
		}
	}
} // namespace PRIRORA.NetworkTypes.Routing
