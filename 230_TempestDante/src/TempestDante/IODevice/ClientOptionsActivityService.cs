/*
 * Funnels device update and construction work through one PcQueue, created with normal thread
 * priority. As a shared MEF part, every importer enqueues onto this same queue.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// This class prevents threads from hijacking each others' actions.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ClientOptionsActivityService
	{
		private readonly PcQueue queue = new PcQueue("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue", traceSource, ThreadPriority.Normal);
		/// <summary>
		/// Being static, this is initialized before the instance field above, so the queue receives
		/// a non-null trace source despite the declaration order.
		/// </summary>
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue");

		[ImportingConstructor]
		private ClientOptionsActivityService()
		{
		}

		public void LoadActivity(Action action)
		{
			queue.EnqueueTask(action);
		}
	}
}
