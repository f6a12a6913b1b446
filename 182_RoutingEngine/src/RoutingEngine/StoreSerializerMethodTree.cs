using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A structure used to encapsulate the <see cref="IRoutingContext"/>, <see cref="Route"/>
    /// pair for the purposes of error and diagnostic reporting.
    /// </summary>
    /// <remarks>
    /// Disposing it releases the references to the <see cref="Route"/> and the <see cref="IRoutingContext"/>.
    /// </remarks>
    internal sealed class StoreSerializerMethodTree : IDisposable
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="StoreSerializerMethodTree"/> class.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="context"></param>
        public StoreSerializerMethodTree(Route route, IRoutingContext context)
        {
            // The references are held only so the route can be traced and reported; neither object
            // is owned or disposed here.
            Route   = route;
            Context = context;
        }

        /// <summary>
        /// Gets the <see cref="Route"/> of which to (re-)set tally.
        /// </summary>
        public Route Route { get; private set; }

        /// <summary>
        /// Gets the <see cref="IRoutingContext"/> of which to (re-)set tally.
        /// </summary>
        public IRoutingContext Context { get; private set; }

        /// <summary>
        /// Gets the <see cref="PRIRORA.SolraLor.NetManager"/> which must be used to query <see cref="Route"/>
        /// instances.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        private NetManager NetManager
        {
            // A disposed instance has a null context, so reading this property afterwards throws
            // instead of returning null.
            get
            {
                IRoutingContext context = Context;
                if (context == null)
                {
                    throw new ObjectDisposedException("RouteStateChanger has been disposed");
                }

                return context.NetManager;
            }
        }

        /// <summary>
        /// Provides a nice textual representation of itself.
        /// </summary>
        /// <returns>
        /// A nice textual representation of itself.
        /// </returns>
        public override string ToString()
        {
            // This is evaluated each time the object is formatted into a trace message, so it must
            // not be used after Dispose.
            return Route.ToDecoratedString(NetManager, DecoratedStringFlags.Normal);
        }

        /// <summary>
        /// Releases the references to the route and the context.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose managed resources here.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Disposing only drops the references; it does not dispose the route or the context.
            // Calling it twice does no harm.
            if (disposing)
            {
                Context = null;
                Route   = null;
            }
        }
    }
}
