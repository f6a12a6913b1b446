namespace SystemStartSequencer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows.Forms;

	using Utils;

	/// <summary>
	/// The system start sequencer.
	/// </summary>
	[System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
	public class MenuItemType : PRIRORA.SystemStartSequencerService.ISystemStartSequencer
	{
		private readonly Dictionary<string, DomainInfo> domains = new Dictionary<string, DomainInfo>();

		private readonly Dictionary<string, PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback> callbacks =
			new Dictionary<string, PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback>();

		/// <summary>
		/// Protected, so instances come from a subclass. WCF keeps one instance with single
		/// concurrency, but the events and tasks also reach the dictionaries from other threads,
		/// hence the explicit locks.
		/// </summary>
		protected MenuItemType()
		{
			// The service is initialised before its events are hooked, and handlers are attached
			// before discovery starts, so early endpoint deliveries are not missed.
			PRIRORA.UtilsLib.Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.InitService();

			PRIRORA.UtilsLib.Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.Delegate
				.ExitRequested += OnExitRequested;

			PRIRORA.UtilsLib.Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.Delegate
				.StackDumpRequested += OnStackDumpRequested;

			PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.DeliverLocalEndpoints += OnDeliverLocalEndpoints;
			PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.StartLocalDiscovery();
		}

		private static readonly PRIRORA.Severity.SeverityTraceSource traceSource =
			new PRIRORA.Severity.SeverityTraceSource("SystemStartSequencer", SourceLevels.Information, true, false);

		public delegate void ToolbarCollection(int closePercent);

		public event AssistantTree firstOutput;

		public event ToolbarCollection queryAvailable;

		#region Event handling

		private void OnExitRequested(
			object sender,
			PRIRORA.SystemStartSequencerPelberiaLib.ExitRequestedEventArgs e)
		{
			traceSource.TraceEvent(TraceEventType.Information, 0, "Shutdown Request Recieved");

			// This runs before the exit branch, for shutdown and plain exit alike.
			PRIRORA.UtilsLib.ProcessUtil.ViewEmulator();

			if (e.Shutdown)
			{
				RequestExitAndShutdown(true);
			}
			else
			{
				RequestExit(true);
			}
		}

		private void OnStackDumpRequested(object sender, EventArgs e)
		{
			traceSource.TraceEvent(TraceEventType.Information, 0, "StackDump Request Recieved");

			RequestCompleteStackDump();
		}

		#endregion

		/// <summary>
		/// Starts each system in turn and waits for it to be alive before starting the next
		/// </summary>
		public void BuildAddin()
		{
			var client = GetDomains();

			foreach (var index in client)
			{
				// Each domain's BuildAddin is called in turn, in the order the domain dictionary
				// enumerates.
				index.BuildAddin();
				Console.WriteLine();
			}
		}

		/// <summary>
		/// Send the apps stack dump
		/// </summary>
		/// <param name="previousCaption">The app id.</param>
		public void SortOptions(string previousCaption)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", previousCaption);

			PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback callback;
			var lockTaken = false;
			try
			{
				// The lock covers only the lookup; the remote call below runs without it, so a
				// slow client does not block the others.
				System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);
				this.callbacks.TryGetValue(previousCaption, out callback);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.callbacks);
				}
			}

			if (callback != null)
			{
				callback.PrintStacktraceToLogfile();
			}
			else
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"AskAppToDumpStack: failed to find app with App ID {0}",
					previousCaption);
			}
		}

		/// <summary>
		/// Ask the application to perform a garbage collection.
		/// </summary>
		/// <param name="previousCaption">The app id.</param>
		public void ProcessMenuItem(string previousCaption)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", previousCaption);

			PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback callback;
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);
				this.callbacks.TryGetValue(previousCaption, out callback);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.callbacks);
				}
			}

			if (callback != null)
			{
				callback.ForceGarbageCollection();
			}
			else
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"AskAppToGarbageCollect: failed to find app with App ID {0}",
					previousCaption);
			}
		}

		private DomainInfo GetOrAddDomain(string appId)
		{
			DomainInfo domain;
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.domains, ref lockTaken);

				if (!this.domains.TryGetValue(appId, out domain))
				{
					domain = new DomainInfo(appId);
					this.domains.Add(appId, domain);
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.domains);
				}
			}

			return domain;
		}

		/// <summary>
		/// Finds the domain info of an application.
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <returns>DomainInfo, or null if not known</returns>
		private DomainInfo FindDomain(string appId)
		{
			DomainInfo info;
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.domains, ref lockTaken);

				this.domains.TryGetValue(appId, out info);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.domains);
				}
			}

			return info;
		}

		/// <summary>
		/// Registers the callback channel of the calling application.
		/// </summary>
		/// <param name="appId">this application</param>
		private void RegisterCallback(string appId)
		{
			PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback callback;
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);
				// Outside a WCF call there is no operation context, so calls from inside this
				// process register nothing and any earlier callback for the id stays in place.
				if (System.ServiceModel.OperationContext.Current != null)
				{
					callback =
						System.ServiceModel.OperationContext.Current
							.GetCallbackChannel<PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback>();
					if (callback != null)
					{
						// A later registration replaces the stored channel, so the newest
						// connection of an app is the one used.
						if (this.callbacks.ContainsKey(appId))
						{
							this.callbacks[appId] = callback;
						}
						else
						{
							this.callbacks.Add(appId, callback);
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.callbacks);
				}
			}
		}

		/// <summary>
		/// Perform a ping
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <param name="is64BitProcess">The is 64 bit process.</param>
		public void Ping(string appId, bool is64BitProcess)
		{
			// The callback is registered before the domain is touched, so an app that only pings
			// can still be reached for dumps, GC and close.
			this.RegisterCallback(appId);

			var editorContext = this.GetOrAddDomain(appId);

			editorContext.ProcessBitness = is64BitProcess
											   ? GroupInvoker.Is64BitProcess
											   : GroupInvoker.Is32BitProcess;
			editorContext.SortOptions();
		}

		/// <summary>
		/// Perform a ping from the GUI of an application.
		/// </summary>
		/// <param name="appId">The app id.</param>
		public void PingGui(string appId)
		{
			this.RegisterCallback(appId);
			this.GetOrAddDomain(appId).ProcessMenuItem();
		}

		/// <summary>
		/// Think of this as an extended ping
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <param name="is64BitProcess">The is 64 bit process.</param>
		/// <param name="percent">The percentage started.</param>
		public void StartProgress(string appId, bool is64BitProcess, int percent)
		{
			// The domain is created before the callback is registered. Either order gives the same
			// entries, since both steps add an entry when one is missing.
			this.GetOrAddDomain(appId);

			this.RegisterCallback(appId);
			this.CopySolution(appId, is64BitProcess ? GroupInvoker.Is64BitProcess : GroupInvoker.Is32BitProcess, percent);
		}

		/// <summary>
		/// This is an 'Out of bounds' message that alerts the SSS that one of the applications it started has failed.
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <param name="ex">The ex.</param>
		public void FlagError(string appId, string ex)
		{
			// Faulted is set before the callback is registered, so the flag stands even if
			// registration finds no channel.
			var faultedDomain = this.GetOrAddDomain(appId);
			faultedDomain.Faulted = true;

			this.RegisterCallback(appId);

			traceSource.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);

			// A plain substring test on the error text decides this branch; any message mentioning
			// that exception type name starts a full collection in every other app.
			if (ex.Contains("System.OutOfMemoryException"))
			{
				// The requests run on a pool thread, so FlagError returns to the faulting app
				// without waiting on the other apps.
				System.Threading.Tasks.Task.Factory.StartNew(() =>
					{
						try
						{
							// Paired with ViewEmulator in the finally block, so the pair is
							// balanced even when a request throws.
							ActivityHelper.ReducePane("FlagError.GC2");

							// Ask the other apps to do a full GC
							var domainList = this.GetDomains();
							// GetDomains always returns a list, so this branch only separates an
							// empty list from a filled one by way of the loop; the else path is
							// never reached.
							if (domainList != null)
							{
								// The faulted app itself is skipped; only the others are flagged
								// and told to collect.
								foreach (var childItem in domainList.Where(domain => domain.Id != appId))
								{
									traceSource.TraceEvent(
										TraceEventType.Verbose,
										0,
										"FlagError: send garbage collection request for app with ID \"{0}\"",
										childItem.Id);

									childItem.GarbageCollectionRequested = true;
									ConditionScope.FreeSelection.BatchBuildControl(childItem.Id);
								}
							}
							else
							{
								traceSource.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
							}
						}
						catch (Exception ex1)
						{
							traceSource.TraceEvent(
								TraceEventType.Error,
								0,
								"Failed to ask apps to perform GC2 because {0}",
								ex1);
						}
						finally
						{
							ActivityHelper.ViewEmulator();
						}
					});
			}
		}

		/// <summary>
		/// Records the start progress of an application and reports the total progress.
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <param name="bitness">The process bitness.</param>
		/// <param name="percentStarted">The percentage started.</param>
		internal void CopySolution(string appId, GroupInvoker bitness, int percentStarted)
		{
			var reference = this.GetOrAddDomain(appId);
			reference.PercentStarted = percentStarted;

			traceSource.TraceEvent(
				TraceEventType.Verbose,
				0,
				"Application {0} reports {1}% started{2}",
				appId,
				percentStarted,
				reference.IncludeInProgress ? "" : " (but is excluded from progress)");

			// IdUnavailable leaves the bitness already recorded for the app as it was, so a report
			// without bitness cannot overwrite a known value.
			if (bitness != GroupInvoker.IdUnavailable)
			{
				reference.ProcessBitness = bitness;
			}

			// foreach application currently running we find out its progress
			var applications = this.GetDomains();
			var includeInProgress = applications.Where(input => input.IncludeInProgress).ToList();

			// Integer division, so the mean rounds down: apps at 100, 50 and 0 give 150 / 3 = 50,
			// and 100, 100 and 1 give 201 / 3 = 67. If no domain is included in progress, the
			// total is reported as zero.
			var percentOfAll = includeInProgress.Count() == 0
								   ? 0
								   : includeInProgress.Sum(input => input.PercentStarted) / includeInProgress.Count();

			// The start event fires only when the reporting app counts toward progress, but every
			// registered callback still gets the total below.
			if (this.firstOutput != null && reference.IncludeInProgress)
			{
				this.firstOutput(percentOfAll);
			}

			this.NotifyTotalStartupProgress(percentOfAll);
		}

		private void NotifyTotalStartupProgress(int totalPercent)
		{
			var lockTaken = false;
			try
			{
				// The callback lock is held while each remote TotalStartupProgress call runs, so a
				// slow client delays every other lookup or registration on this dictionary until
				// the loop ends.
				System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);

				// Update each app with the total progress
				var staleIds = new List<string>();
				foreach (var entry in this.callbacks)
				{
					try
					{
						entry.Value.TotalStartupProgress(totalPercent);
					}
					catch (Exception ex)
					{
						traceSource.TraceEvent(
							TraceEventType.Error,
							0,
							"NotifyTotalStartupProgress: failed to notify app with App ID \"{0}\": {1}",
							entry.Key,
							ex);
						staleIds.Add(entry.Key);
					}
				}

				foreach (var staleId in staleIds)
				{
					this.callbacks.Remove(staleId);
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.callbacks);
				}
			}
		}

		/// <summary>
		/// Records the close progress of an application and reports the total progress.
		/// </summary>
		/// <param name="appId">The app id.</param>
		/// <param name="is64BitProcess">The is 64 bit process.</param>
		/// <param name="percent">The percentage closed.</param>
		public void CloseProgress(string appId, bool is64BitProcess, int percent)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Application {0} reports {1}% closed", appId, percent);

			this.RegisterCallback(appId);

			// record the close progress of the application
			var reference = this.GetOrAddDomain(appId);
			reference.PercentClosed = percent;

			// foreach application currently running we find out its progress
			var applications = this.GetDomains();

			// The same floor average, but over every known domain with no IncludeInProgress
			// filter, so excluded apps still weigh on the close total. With no domains the count
			// is zero and the division throws; GetOrAddDomain above adds at least the caller, so
			// that case does not arise here.
			var percentOfAll = applications.Sum(input => input.PercentClosed) / applications.Count();
			PRIRORA.UtilsLib.Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.Delegate
				.UpdateExitProgress(percentOfAll);

			// notify listeners of the total close progress
			var closeCallback = this.queryAvailable;
			if (closeCallback != null)
			{
				closeCallback(percentOfAll);
			}
		}

		/// <summary>
		/// This is called by each application to identify its local information endpoint
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="localInformationEndpoint">The application's local information endpoint</param>
		public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
		{
			try
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"Application {0} informs local information endpoint \"{1}\"",
					appId,
					localInformationEndpoint);

				this.RegisterCallback(appId);

				// associate the local information endpoint with the application
				var domainInfo = this.GetOrAddDomain(appId);
				domainInfo.LocalInformationEndpoint = localInformationEndpoint;
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "InformLocalInformationEndpoint: Failed with: {0}", ex);
			}
		}

		/// <summary>
		/// Gets the current known endpoints
		/// </summary>
		/// <returns>List of endpoints</returns>
		private List<string> GetLocalEndpoints()
		{
			var domainList = this.GetDomains();
			var endpoints =
				domainList.Where(input => !string.IsNullOrWhiteSpace(input.LocalInformationEndpoint))
					.Select(input => input.LocalInformationEndpoint)
					.ToList();

			// The extra endpoint set through UnregisterReference is always appended last, after
			// the application endpoints.
			if (!string.IsNullOrWhiteSpace(this.additionalLocalEndpoint))
			{
				endpoints.Add(this.additionalLocalEndpoint);
			}

			return endpoints;
		}

		/// <summary>
		/// Notify application of all current local endpoints
		/// </summary>
		/// <param name="appId">The application id</param>
		public void RequestLocalEndpoints(string appId)
		{
			try
			{
				this.RegisterCallback(appId);

				// The endpoints are gathered on the calling thread, so the task sends the list as
				// it stood when the request arrived.
				var localInformationEndpoints = this.GetLocalEndpoints();

				// With no endpoints known, nothing is sent and the caller gets no reply.
				if (localInformationEndpoints.Any())
				{
					System.Threading.Tasks.Task.Factory.StartNew(
						() =>
							{
								try
								{
									ActivityHelper.ReducePane("RequestLocalEndpoints");

									var lockTaken = false;
									PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback callback;
									try
									{
										System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);

										this.callbacks.TryGetValue(appId, out callback);
									}
									finally
									{
										if (lockTaken)
										{
											System.Threading.Monitor.Exit(this.callbacks);
										}
									}

									if (callback != null)
									{
										callback.InformLocalEndpoints(localInformationEndpoints);
									}
									else
									{
										traceSource.TraceEvent(
											TraceEventType.Error,
											0,
											"RequestLocalEndpoints: failed to find app with App ID \"{0}\"",
											appId);
									}
								}
								catch (Exception ex)
								{
									traceSource.TraceEvent(
										TraceEventType.Error,
										0,
										"RequestLocalEndpoints: Failed calling client: {0}",
										ex);
									// The rethrow leaves the exception inside the task, where
									// nothing observes it; the outer catch only covers errors
									// raised before the task starts.
									throw;
								}
								finally
								{
									ActivityHelper.ViewEmulator();
								}
							});
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", ex);
			}
		}

		private void OnDeliverLocalEndpoints(object sender, EventArgs e)
		{
			PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.InformLocalEndpoints(this.GetLocalEndpoints());
		}

		private string additionalLocalEndpoint;

		/// <summary>
		/// Sets an additional local endpoint that is delivered with the applications' endpoints.
		/// </summary>
		/// <param name="previousCaption">The endpoint.</param>
		public void UnregisterReference(string previousCaption)
		{
			this.additionalLocalEndpoint = previousCaption;
		}

		/// <summary>
		/// Request application to perform a garbage collection and then send a GC dump
		/// </summary>
		/// <param name="appId">The application id</param>
		public virtual void RequestGcDump(string appId)
		{
			// GC dumps are only honoured when either ProcessUtil flag is set; otherwise the
			// request is logged and dropped.
			if (!PRIRORA.UtilsLib.ProcessUtil.IncreaseDisk && !PRIRORA.UtilsLib.ProcessUtil.ShowMethod)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.",
					appId);
				return;
			}

			// FindDomain does not add an entry, so unknown ids are reported as errors instead of
			// creating empty domains.
			var childItem = this.FindDomain(appId);

			if (childItem != null)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"RequestGcDump: GC dump request for app with ID \"{0}\" received.",
					appId);
				// The flag is set before the batch call so that the processing started for this id
				// sees it.
				childItem.GcDumpRequested = true;
				ConditionScope.FreeSelection.BatchBuildControl(appId);
			}
			else
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"RequestGcDump: no application with ID \"{0}\" was found.",
					appId);
			}
		}

		/// <summary>
		/// The request stack dump.
		/// </summary>
		/// <param name="previousCaption">The application id.</param>
		public virtual void OrderSymbol(string previousCaption)
		{
			this.SortOptions(previousCaption);
		}

		/// <summary>
		/// Request all applications to send a stack dump
		/// </summary>
		public virtual void RequestCompleteStackDump()
		{
			var lockTaken = false;
			try
			{
				// The domain lock stays held while each app is asked for its stack; OrderSymbol
				// then takes the callback lock inside it. Any code that takes these two locks in
				// the opposite order risks a deadlock.
				System.Threading.Monitor.Enter(this.domains, ref lockTaken);

				// Only domains counted in progress are asked; the others get no dump request.
				foreach (var childItem in this.domains.Values.Where(domain => domain.IncludeInProgress))
				{
					this.OrderSymbol(childItem.Id);
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.domains);
				}
			}

			// Other sequencers are asked after the local apps, outside the domain lock.
			PRIRORA.UtilsLib.Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance
				.RequestStackDumpOfOtherSystemStartSequencers();
		}

		/// <summary>
		/// The request exit.
		/// </summary>
		/// <param name="isRemote">The is remote.</param>
		public virtual void RequestExit(bool isRemote)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestExit: isRemote {0}", isRemote);
		}

		/// <summary>
		/// The request exit and shutdown.
		/// </summary>
		/// <param name="isRemote">The is remote.</param>
		public virtual void RequestExitAndShutdown(bool isRemote)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
		}

		/// <summary>
		/// Request application to restart immediately
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="reason">The reason for the restart</param>
		public void RequestRestart(string appId, string reason)
		{
			var childItem = this.FindDomain(appId);

			if (childItem != null)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.",
					appId,
					reason);
				childItem.RestartRequested = true;
				ConditionScope.FreeSelection.BatchBuildControl(appId);
			}
			else
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"RequestRestart: no application with ID \"{0}\" was found.",
					appId);
			}
		}

		/// <summary>
		/// Get my reference.
		/// </summary>
		/// <param name="previousCaption">The app id.</param>
		/// <returns>AssistantScope</returns>
		public AssistantScope UncheckActivity(string previousCaption)
		{
			return this.GetOrAddDomain(previousCaption);
		}

		private List<DomainInfo> GetDomains()
		{
			// A copy is returned so callers can enumerate without holding the lock while domains
			// are added.
			var returnMe = new List<DomainInfo>();
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.domains, ref lockTaken);

				returnMe.AddRange(this.domains.Values);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.domains);
				}
			}

			return returnMe;
		}

		/// <summary>
		/// Applies the toggle to every known application.
		/// </summary>
		public void ToggleQueue()
		{
			foreach (var domain in this.GetDomains())
			{
				domain.ProcessOptions();
			}
		}

		/// <summary>
		/// Updates every known application.
		/// </summary>
		public void BatchBuildControl()
		{
			foreach (var domain in this.GetDomains())
			{
				domain.ListReference();
			}
		}

		/// <summary>
		/// Notifies the application that it is to close.
		/// </summary>
		/// <param name="previousCaption">The app id.</param>
		public void PublishDisk(string previousCaption)
		{
			PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback callback;
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);
				this.callbacks.TryGetValue(previousCaption, out callback);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.callbacks);
				}
			}

			if (callback != null)
			{
				// A missing callback is only logged; the app is not told to close.
				callback.Close();
			}
			else
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"NotifyClose: failed to find app with App ID {0}",
					previousCaption);
			}
		}

		/// <summary>
		/// Notifies the application that closing begins.
		/// </summary>
		/// <param name="previousCaption">The app id.</param>
		public void IncreaseDisk(string previousCaption)
		{
			PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback callback;
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(this.callbacks, ref lockTaken);
				this.callbacks.TryGetValue(previousCaption, out callback);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(this.callbacks);
				}
			}

			if (callback != null)
			{
				callback.BeginClose();
			}
			else
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"NotifyBeginClose: failed to find app with App ID \"{0}\"",
					previousCaption);
			}
		}
	}
}
