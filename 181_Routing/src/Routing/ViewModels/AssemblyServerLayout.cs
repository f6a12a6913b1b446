/*
 * Base view model for parts that reach a network service. Subclasses supply a trace source.
 * SortContext gets a TService from DiskEditorServerLayout.LoadPage at the fixed LiveAudioServer
 * component type, and it throws InvalidOperationException instead of returning null.
 */
namespace Routing.ViewModels
{
    using NetworkClient;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.UIFramework;
    using System;
    using System.Diagnostics;

    public abstract class AssemblyServerLayout : ViewModel
    {
		protected abstract TraceSource Trace
		{
			get;
		}

        protected AssemblyServerLayout()
        {
        }

		internal static NetworkComponentType ServiceLocation
		{
			get { return NetworkComponentType.LiveAudioServer; }
		}

		protected static TService SortContext<TService, TEndpoints>(TEndpoints manualRoutingEndpoints)
			where TService : class
        {
			var v = DiskEditorServerLayout.LoadPage<TService, TEndpoints>(AssemblyServerLayout.ServiceLocation, manualRoutingEndpoints);

            if (v == null)
            {
                throw new InvalidOperationException();
            }

            return v;
        }
    }
}
