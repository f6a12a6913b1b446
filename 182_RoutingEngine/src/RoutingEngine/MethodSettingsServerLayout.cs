using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents an I/O routing activator.
    /// Aggregates an <see cref="InputrouterActivator"/> and an <see cref="OutputrouterActivator"/>
    /// </summary>
    /// <typeparam name="TInput">Type of the underlying input <see cref="Node"/> (Source)</typeparam>
    /// <typeparam name="TOutput">Type of the underlying output <see cref="Node"/> (Destination)</typeparam>
    public abstract class MethodSettingsServerLayout<TInput, TOutput>
        where TInput : class, FormSetServerLayout
        where TOutput : class, FormSetServerLayout
    {
        /// <summary>
        /// Set once by the constructor and exposed read-only through DisableWindow.
        /// </summary>
        private readonly Signals signals;

        /// <summary>
        /// Gets the underlying <see cref="InputrouterActivator"/>.
        /// </summary>
        public abstract TreeNodeListServerLayout<TInput> DisconnectAspect { get; }

        /// <summary>
        /// Gets the underlying <see cref="OutputrouterActivator"/>.
        /// </summary>
        public abstract TreeNodeListServerLayout<TOutput> QuoteReference { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="signals">Associated <see cref="Signals"/> object</param>
        protected MethodSettingsServerLayout(Signals signals)
        {
            // The value is stored as given, so DisableWindow returns null if null was passed.
            this.signals = signals;
        }

        /// <summary>
        /// Gets the associated <see cref="Signals"/> instance.
        /// </summary>
        public Signals DisableWindow
        {
            get { return signals; }
        }
    }
}
