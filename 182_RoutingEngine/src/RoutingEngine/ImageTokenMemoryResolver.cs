using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.RoutingEngine
{
	internal abstract class ImageTokenMemoryResolver<TIn, TOut> : RoutableIORegistry<TIn, TOut>
		where TIn : class, IRoutable where TOut : class, IRoutable
	{
		//This class protects the two abstract properties in the base that don't
		//have a meaning in this client; it's an Non-Consuming,
		//Non-Generating Module
		protected ImageTokenMemoryResolver(Signals signals)
			: base(signals)
		{
		}

		/// <summary>
		/// Both registries are unused here, so reading either throws NotSupportedException.
		/// </summary>
		public override Registry<TIn> Sources
		{
			get { throw new System.NotSupportedException(); }
		}

		public override Registry<TOut> Dests
		{
			get { throw new System.NotSupportedException(); }
		}
	}
}
