/*
 * Formats routable resources as text lines in which the domain name is padded with spaces to a
 * shared column width and followed by the object in parentheses. The static overload measures
 * every domain name, builds an instance whose Justification is that width, and maps each resource
 * through the instance overload.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;

namespace DspIO
{
	class MemoryResolverDirectoryManager
	{
		private ushort justification;

		public ushort	Justification
		{
			get
			{
				return this.justification;
			}
			set
			{
				this.justification = value;
			}
		}






		public string ReplaceDomain <TDspObject> (MenuQueueDirectoryManager <TDspObject> resource)
			where TDspObject : class, IRoutable
		{
			var	name	=	resource.DomainName.ToString ();
			// Width is an int, so a name longer than Justification gives a negative value and no
			// padding; for example Justification 8 and "abc" give five spaces before " (obj)".
			var	width	=	this.Justification - name.Length; 
			var	space	=	(width > 0) ? new string (' ', width) : string.Empty;

			return string.Format ("{0}{1} ({2})", name, space, resource.DspObject);
		}



		public static IEnumerable <string> ReplaceDomain <TDspObject> (IList <MenuQueueDirectoryManager <TDspObject>> resources)
			where TDspObject : class, IRoutable
		{
			PriroraAssert.Assert (resources != null);
			PriroraAssert.Assert (PriroraAssert.ForAll (resources, v => v != null));

			var	names	=	from	resource	in	resources
							select	resource.DomainName.ToString ();

			var	maxColWidth		=	Helper.Longest (names).Length;
			// The returned sequence is lazy, so each line is formatted when the caller enumerates
			// it.
			var	space			=	new MemoryResolverDirectoryManager () {Justification = (ushort) maxColWidth};

			return resources.Select (space.ReplaceDomain<TDspObject>);
		}
	}
}
