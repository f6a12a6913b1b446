using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.Remote.Services
{
	namespace Logicals
	{
        public static class LogicalsFilteringExtensions
        {
			public static Slot[] FilterLogicalsByIoStyle(this Slot[] logicals, RoutingAssignerArgs.IoStyle ioStyle)
			{
				// None means no filtering; the original array instance itself is returned, not
				// a copy.
				if (ioStyle == RoutingAssignerArgs.IoStyle.None)
				{
					return logicals;
				}

				// A logical passes only if every sub-domain has the requested style. One with no
				// sub-domains passes, because All is true on an empty sequence.
				return logicals
					.Where(component => component.SubDomains.All(group => group.Address.IOStyle == ioStyle))
					.ToArray();
			}

			public static IEnumerable<Slot> FilterLogicalsByTags(this Slot[] logicals, string[] tagNames, bool invertFilter)
			{
				// With no tag names, auxiliaries are dropped. With tag names, auxiliaries are kept
				// if they match.
				IEnumerable<Slot> answer = ((tagNames != null)
					? logicals.Where(logical => logical.HasTags(tagNames))	// Perform a filter when tagNames is set
					: logicals.Where(IsNotAuxiliary));						// Return all but those with GlobalTagReference objects (which are auxiliaries)
				if (invertFilter)
				{
					// With inversion on, everything not selected above is returned. Except also
					// removes duplicate entries, and the result is evaluated lazily.
					return logicals.Except(answer);
				}
				return answer;
			}

			private static bool IsNotAuxiliary(Slot logical)
			{
				PRIRORA.SolraLor.Tagging.ITag[] tags = logical.Tags;
				// A null tag array counts as not auxiliary.
				return(tags == null || !tags.OfType<PRIRORA.SolraLor.Tagging.GlobalTagReference>().Any());
			}
		}
	}
}
