/*
 * Describes a route's destination and looks up assigner names for both ends of a route through the
 * shared assigner. A destination is resolved by its Id and Index under the companion-input
 * assignment type. A source is resolved by its Id and Name under the cii-input type. Both lookups
 * pass zero as the last argument, and either gives null when no assigner is found.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;


namespace RecallableRouting
{
	public class RouteDestination
	{
        public RouteDestination( string id, string index, string name )
		{
			Id = id;
			Index = index;
			Name = name;
		}

        public string Id { get; set; }
		public string Index { get; set; }
		public string Name { get; set; }
	}

	public static class RouteAssignerExtensions
	{
        public static string DestAssigner(this RouteDestination destination)
        {
            var regularity = AssignerRegularity.CompanionInput;
            return Assigner.GetAssigner(destination.Id, regularity.ToAssignmentType(), destination.Index,
                0)?.AssignerName;
        }

        public static string SourceAssigner(this RouteSource source)
        {
            var regularity = AssignerRegularity.CiiInput;
            return Assigner.GetAssigner(source.Id, regularity.ToAssignmentType(), source.Name,
                0)?.AssignerName;
        }
	}
}
