using System;
using Diagnostics.Properties;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.ServiceProxy.Proxy;
using PRIRORA.ServiceProxy.Virtual;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
	/// <summary>
	/// Interface for components tree data.
	/// </summary>
	public interface AddinTree
	{
		/// <summary>
		/// Gets the complete list of components.
		/// </summary>
		PaneList DisposeVector { get; }

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the component is suspended.
		/// </summary>
		bool Suspended { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the component is faulted.
		/// </summary>
		bool Faulted { get; set; }

		/// <summary>
		/// Disables device
		/// </summary>
		void DisableDevice();

		/// <summary>
		/// Gets or sets a value indicating whether the component is progressing.
		/// </summary>
		bool IncludeInProgress { get; set; }
	
		/// <summary>
		/// Gets or sets bitness
		/// </summary>
		PathScope ProcessBitness { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the component is waiting to be closed.
		/// </summary>
		bool Restarted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether restart has been requested for this component.
		/// </summary>
		bool RestartRequested { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Garbage Collection has been requested for this component.
		/// </summary>
		bool GarbageCollectionRequested { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether a GC Dump has been requested for this component.
		/// </summary>
		bool GcDumpRequested { get; set; }

		/// <summary>
		/// Gets or sets percentage of application closed 
		/// </summary>
		int PercentClosed { get; set; }

		/// <summary>
		/// Gets or sets local information Endpoint of the service.
		/// </summary>
		string LocalInformationEndpoint { get; set; }

		/// <summary>
		/// Adds given process information
		/// </summary>
		void AddForm(string infoForm);
	}

	/// <summary>
	/// Specifies which filestructure the piece of compnoent provider belongs to
	/// </summary>
	public enum PathScope
	{
		/// <summary>
		/// Represents default filestructure
		/// </summary>
		currentFilter,

		/// <summary>
		/// Repesents Genesys filestructure
		/// </summary>
		wrapperList,

		/// <summary>
		/// Represents N20 filestructure
		/// </summary>
		previousMessage
	}

	/// <summary>
	/// Started/Stopped indicator.
	/// </summary>
	public interface SymbolSet
	{
		/// <summary>
		/// Gets a value indicating whether component used only for testing purpose?.
		/// </summary>
		bool SortActivator { get; }

		/// <summary>
		/// Dispose current form.
		/// </summary>
		void PrintComponent();

		/// <summary>
		/// Execute closing task.
		/// </summary>
		void ReplaceResource();
	}
}
