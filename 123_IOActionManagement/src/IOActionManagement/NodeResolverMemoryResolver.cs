/*
 * Gives the same single shared resolver for EventOutputAction, created lazily on first access,
 * with construction closed to other code.
 */
using System;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
	internal class NodeResolverMemoryResolver : VectorServiceMemoryResolver<EventOutputAction>
	{
		private NodeResolverMemoryResolver () : base ()
		{}

		/// <summary>
		/// Every SaveView read returns this one object, even when the first reads happen
		/// concurrently.
		/// </summary>
		private static readonly Lazy<NodeResolverMemoryResolver> lastUri = new Lazy<NodeResolverMemoryResolver>(() => new NodeResolverMemoryResolver());
		public static NodeResolverMemoryResolver SaveView 
		{
			get 
			{
				return lastUri.Value;
			}
		}
	}
}
