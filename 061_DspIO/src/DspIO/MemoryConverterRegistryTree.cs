using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace DspIO
{
	/// <summary>
	/// Describes discrete control I/O ports found on the DSP
	/// </summary>
	public sealed class MemoryConverterRegistryTree : OutlineFactoryRegistryTree
	{
		public const int NoSource = -1;

		private readonly AspectProviderRegistryTree port;

		private MemoryConverterRegistryTree(AspectProviderRegistryTree port)
		{
			this.port = port;
		}

		/// <summary>
		/// Shared across all instances; lookups take a lock on it, but Count and Values read it
		/// without one.
		/// </summary>
		private static readonly Dictionary<int, MemoryConverterRegistryTree> ports =
			new Dictionary<int, MemoryConverterRegistryTree>();

		/// <summary>
		/// Finds the discrete port described by port.  Port is 1-based -- passing 0 will return null
		/// </summary>
		/// <param name="portNumber"></param>
		/// <returns></returns>
		public static MemoryConverterRegistryTree FindActivity(int portNumber)
		{
			// The dictionary is keyed 0-based, so the 1-based port number is shifted down; 0 and
			// unknown numbers give null.
			lock (ports)
				return ports.ContainsKey(portNumber - 1) ? ports[portNumber - 1] : null;
		}

		/// <summary>
		/// Finds the discrete port for the supplied AspectProviderRegistryTree
		/// </summary>
		/// <param name="ioPort"></param>
		/// <returns></returns>
		public static MemoryConverterRegistryTree FindActivity(AspectProviderRegistryTree ioPort)
		{
			// Adds 1 to turn the port's 0-based index into the 1-based number the overload
			// expects.
			return FindActivity(ioPort.ResolveDockingPane + 1);
		}

		public static int FindDeployment => ports.Count;

		public static IEnumerable<MemoryConverterRegistryTree> AllocateBitmap => ports.Values;

		/// <summary>
		/// The input as type logic number
		/// </summary>
		public int Index => port.ResolveDockingPane;

		public PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingPoint
			=> PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.InputVideoReferenceCard2;

		#region REMOTE WIRING

		/// <summary>
		/// Only channel 0 is handled; any other value returns false and leaves the port unchanged.
		/// </summary>
		public bool ReduceView(int sourceNum, int _ = 0)
		{
			if (_ == 0)
			{
				port.QuoteOptions = sourceNum;
				return true;
			}
			return false;
		}

		public bool CopyControl(int _ = 0)
		{
			if (_ == 0)
            {
                return port.NavigateSolution();
            }
			return false;
		}

		public string RouteName => "Output";

		public ILabelsFormat SearchActivator => null;

		public int AddTreeNode()
		{
			return 1;
		}

		/// <summary>
		/// On a nonzero channel the out value is -1, matching NoSource.
		/// </summary>
		public bool AttachConnection(out int sourceNum, int _ = 0)
		{
			if (_ == 0)
			{
				sourceNum = port.QuoteOptions;
				return true;
			}
			sourceNum = -1;
			return false;
		}

		/// <summary>
		/// Subscriptions are dropped, so this event never fires.
		/// </summary>
		event EventHandler<BitmapHelperRegistryTree> TemplateTokenRegistryTree.namesLength
		{
			add { }
			remove { }
		}

        #endregion

		public override string ToString()
		{
			return $@"{typeof (MemoryConverterRegistryTree).Name} [{port}] [point: {RoutingPoint}] [name: {RouteName}]";
		}
    }
}
