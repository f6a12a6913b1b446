/*
 * Builds Dante ConMon clients. CheckMenu asks a caller-supplied factory for a ClientConfig,
 * handing it this class's shared trace source, then creates a Client from the imported environment
 * and vendor message handlers. Each client gets a fresh keepalive environment whose updates go to
 * a new queue, and its processing threads are built by LoadCondition, which registers each one
 * with ThreadManager.
 */
namespace PRIRORA.TempestDante
{
	using System;
	using System.ComponentModel.Composition;
	using System.Diagnostics;
	using System.Threading;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.ConMon;
	using PRIRORA.DanteDotNet.Routing;
	using PRIRORA.UtilsLib;
	using PRIRORA.Severity;

	#region Base Class/Interface
	/// <remarks>
	/// Divide-and-conquer teclet
	/// </remarks>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class CommandServiceConditionInfo
	#endregion
	{
		private static readonly SeverityTraceSource activeManager = new SeverityTraceSource("TempestDante.ConMonClient", SourceLevels.Information);

		#region LoadCondition()
		private static Thread LoadCondition(string activeManager, ThreadStart wrapperSet)
		{
			// The thread is background, so it does not keep the process alive, and runs above
			// normal priority; this method itself does not start it.
			var produceValueAndoptionsCollection = new Thread(wrapperSet)
			{
				Name = activeManager,
				IsBackground = true,
				Priority = ThreadPriority.AboveNormal
			};

			ThreadManager.Add(produceValueAndoptionsCollection);

			return produceValueAndoptionsCollection;
		}
		#endregion

		#region FormatLine()
		internal static KeepaliveEnvironment FormatLine()
		{
			// A new queue is made on each call, so every client's keepalive environment posts to
			// its own queue through the EnqueueTask delegate.
			var taskPayloadValue = new PcQueue("TempestDante KeepAlive updates handler queue", activeManager);
			var optionsCollection = new KeepaliveEnvironment(activeManager, taskPayloadValue.EnqueueTask);

			return optionsCollection;
		}
		#endregion


		#region CheckMenu()
		public Client CheckMenu(Func<SeverityTraceSource, ClientConfig> activeManager)
		{
			// The config is disposed as soon as this method returns, after the Client has been
			// built from it.
			using (var paramsValue = activeManager(CommandServiceConditionInfo.activeManager))
			{
				
				var optionsCollection = new Client(paramsValue, wrapperSet)
				{
					BuildProcessingThread = LoadCondition,
					StartedProcessingInLineCallback = ThreadManager.Add,
					VendorMessageHandlers = outputDisposed,
					FenrovoVendorMessagesHandler = new DevicesStatusUpdateHandler(CommandServiceConditionInfo.activeManager),
					KeepaliveEnvironment = FormatLine()
				};

				return optionsCollection;
			}
		}
		#endregion

		private readonly PRIRORA.DanteDotNet.Environment wrapperSet;
		private readonly VendorMessageHandlerCollection outputDisposed;

		#region Constructors
		[ImportingConstructor]
		private CommandServiceConditionInfo(EnvironmentAccessor activeManager, VendorMessageHandlerCollection wrapperSet)
		{
			this.wrapperSet = activeManager.Environment;
			outputDisposed = wrapperSet;
		}

		#endregion
	}
}
