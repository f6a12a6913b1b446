using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents the base class of an input or output routing activator.
    /// </summary>
    /// <typeparam name="TInput">The type of underlying input <see cref="Node"/> (Source)</typeparam>
    /// <typeparam name="TOutput">The type of underlying output. <see cref="Node"/> (Destination)</typeparam>
    internal abstract class PaneLoaderServerLayout<TInput, TOutput>: MethodSettingsServerLayout<TInput, TOutput>
        where TInput : class, FormSetServerLayout
        where TOutput : class, FormSetServerLayout
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="signals">Associated signals controller</param>
        protected PaneLoaderServerLayout(Signals signals) : base(signals){}

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public override TreeNodeListServerLayout<TInput> DisconnectAspect
        {
            // Derived classes must override this if callers need the input collection. The base
            // getter always throws.
            get { throw new NotSupportedException();  }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public override TreeNodeListServerLayout<TOutput> QuoteReference
        {
            // The same applies to the output collection: the base getter always throws.
            get { throw new NotSupportedException(); }
        }
    }
}
