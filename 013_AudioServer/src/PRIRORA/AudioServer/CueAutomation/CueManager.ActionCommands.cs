/*
 * Handles commands that set, delete, arm or one-shot the input and output actions attached to
 * cues, the column bypass flags, and entering and leaving preview mode. Each action command finds
 * the cue by unique id under a read on childFilter, changes its action configuration, rebuilds
 * that cue's entry with childData.BatchBuildRegistry, and then asks BatchBuildPartition to refresh
 * the affected views. Setting an event-driven action first clears the same event and module pair
 * from other cues. DisposeDevice saves snapshots, bypass flags and bypass arrays into fields, and
 * ReduceFile restores them from those fields, so the two must run as a pair in that order. Both
 * toggle valuesEnabled and raise DspConnectionPermittedChanged.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.EventManagement;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.LicenceViewer;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;

namespace PRIRORA.AudioServer.CueAutomation
{
	public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
	{
		/// <summary>
		/// Applies one input action command to a cue. Index 0 addresses the cue's trigger action
		/// held in TriggerTime, and index n above 0 addresses slot n-1 of cue.InputActions. Any
		/// error found while looking things up is traced and returns early, which skips both the
		/// registry rebuild and the view refresh at the end.
		/// </summary>
		public void ExecuteInputActionCmd(InputActionCmdEventArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}
			// Stays true for structural changes (set or delete), which also refresh the selected
			// cue's input action view; enable and one-shot changes clear it so only CueList is
			// refreshed.
			bool flag = true;
			using (this.childFilter.Read("ExecuteInputActionCmd"))
			{
				// The lookup and every edit below run under the same read on childFilter, which is
				// released by Dispose even when an exception leaves the block.
				Cue cue = this.FindCueByUniqueId(args.UniqueId);
				if (cue != null)
				{
					// A Set command carries the full settings; every other command kind works on
					// an action that already exists.
					if (args.Data is InputActionCmdDataSet)
					{
						InputActionEventArgs inputAction = ((InputActionCmdDataSet)args.Data).InputAction;
						if (inputAction == null)
						{
							managerList.TraceEvent(TraceEventType.Error, 0, "ExecuteInputActionCmd: Failed to find settings for InputAction Set command.");
							return;
						}
						// When SelectActivator gives no existing trigger, a new action is created
						// with cue.FireMe as its fire handler. Otherwise the existing one is
						// edited in place by its Uid, and the result is stored back as the cue's
						// TimecodeInputAction.
						if (args.InputActionIndex == 0)
						{
							PRIRORA.TalbeVik.InputActionLib.InputAction triggerAction = this.SelectActivator(args, cue);
							if (triggerAction == null)
							{
								triggerAction = InputActionManager.Create(inputAction, new PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler(cue.FireMe));
							}
							else
							{
								triggerAction = InputActionManager.Edit(triggerAction.Uid, inputAction);
							}
							cue.TriggerTime = (TimecodeInputAction)triggerAction;
						}
						else
						{
							// An index past the end of InputActions surfaces as
							// ArgumentOutOfRangeException from the configuration calls. It is
							// traced and the method returns without any refresh.
							try
							{
								// For event-driven actions the event and module pair is first
								// removed from every cue's input actions, so the new configuration
								// is not left duplicated elsewhere; a null module id is passed
								// when the message is not an EventModuleInfo.
								EventInputActionEventArgs eventInputActionEventArgs = inputAction as EventInputActionEventArgs;
								if (eventInputActionEventArgs != null)
								{
									EventModuleInfo eventModuleInfo = eventInputActionEventArgs.Message as EventModuleInfo;
									this.RemoveInputEventFromOtherQueues(eventInputActionEventArgs.Message.EventUniqueId, (eventModuleInfo != null) ? new int?(eventModuleInfo.EventModuleUniqueId) : null);
									int actionIndexFromEventModuleInfo = cue.InputActions.GetActionIndexFromEventModuleInfo(eventInputActionEventArgs.Message.EventUniqueId, (eventModuleInfo != null) ? new int?(eventModuleInfo.EventModuleUniqueId) : null);
									if (actionIndexFromEventModuleInfo != -1 && actionIndexFromEventModuleInfo != args.InputActionIndex - 1)
									{
										((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).DeconfigureAction(actionIndexFromEventModuleInfo);
									}
								}
								((MultiActionsConfiguration<PRIRORA.TalbeVik.InputActionLib.InputAction, InputActionHost, InputActionEventArgs>)cue.InputActions).ConfigureAction(args.InputActionIndex - 1, inputAction);
							}
							catch (ArgumentOutOfRangeException)
							{
								managerList.TraceEvent(TraceEventType.Error, 0, "Invalid index for InputAction Set command.");
								return;
							}
						}
					}
					else
					{
						// Delete, SetEnabled and SetOneShot all need an existing action, so a
						// missing one ends the command here.
						PRIRORA.TalbeVik.InputActionLib.InputAction inputAction2 = this.SelectActivator(args, cue);
						if (inputAction2 == null)
						{
							managerList.TraceEvent(TraceEventType.Error, 0, "ExecuteInputActionCmd: Failed to find InputAction to modify.");
							return;
						}
						if (args.Data is InputActionCmdDataDelete)
						{
							// Deleting the trigger clears TriggerTime before deleting the action
							// from InputActionManager, so the cue is not left holding a deleted
							// action.
							if (args.InputActionIndex == 0)
							{
								cue.TriggerTime = null;
								InputActionManager.Delete(inputAction2.Uid);
							}
							else
							{
								((MultiActionsConfiguration<PRIRORA.TalbeVik.InputActionLib.InputAction, InputActionHost, InputActionEventArgs>)cue.InputActions).DeconfigureAction(args.InputActionIndex - 1);
							}
						}
						else if (args.Data is InputActionCmdDataSetEnabled)
						{
							InputActionManager.SetArmed(inputAction2.Uid, ((InputActionCmdDataSetEnabled)args.Data).Enabled);
							flag = false;
						}
						else
						{
							// Any other command data type throws. The read on childFilter is still
							// released by the using block, but no refresh is requested.
							if (!(args.Data is InputActionCmdDataSetOneShot))
							{
								throw new ArgumentOutOfRangeException("args", "Invalid InputAction command");
							}
							InputActionManager.SetOneShot(inputAction2.Uid, ((InputActionCmdDataSetOneShot)args.Data).OneShot);
							flag = false;
						}
					}
					// Runs only on the success paths, after the cue's actions have changed and
					// while the read is still held.
					this.childData.BatchBuildRegistry(cue.UniqueId);
				}
				else
				{
					managerList.TraceEvent(TraceEventType.Error, 0, "ExecuteInputActionCmd: failed to find Cue.");
					return;
				}
			}
			// The view refresh is requested after the read on childFilter has been released.
			if (flag)
			{
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.CueList,
					CueManager.ItemsToUpdate.SelectedCueInputActions
				});
				return;
			}
			this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
			{
				CueManager.ItemsToUpdate.CueList
			});
		}

		/// <summary>
		/// Deconfigures any input action on any cue, the target cue included, that matches eventId
		/// and moduleId, and rebuilds each touched cue's registry entry. An eventId of int.MinValue
		/// is skipped entirely.
		/// </summary>
		private void RemoveInputEventFromOtherQueues(int eventId, int? moduleId)
		{
			if (eventId == int.MinValue)
			{
				return;
			}
			// When called from ExecuteInputActionCmd this takes a second, nested read on
			// childFilter while the outer read is still held.
			using (this.childFilter.Read("RemoveInputEventFromOtherQueues"))
			{
				foreach (Cue cue in this.nextPropStore)
				{
					// Each cue gives back at most one matching index from
					// GetActionIndexFromEventModuleInfo, or -1 when there is none.
					int actionIndexFromEventModuleInfo = cue.InputActions.GetActionIndexFromEventModuleInfo(eventId, moduleId);
					if (actionIndexFromEventModuleInfo != -1)
					{
						((MultiActionsConfiguration<PRIRORA.TalbeVik.InputActionLib.InputAction, InputActionHost, InputActionEventArgs>)cue.InputActions).DeconfigureAction(actionIndexFromEventModuleInfo);
						managerList.TraceEvent(TraceEventType.Information, 0, "Input Action with EventId {0} and ModuleId {1} has been removed from Cue {2} at index {3}.", new object[]
						{
							eventId,
							moduleId,
							cue.Name,
							actionIndexFromEventModuleInfo
						});
						this.childData.BatchBuildRegistry(cue.UniqueId);
					}
				}
			}
		}

		/// <summary>
		/// Sets a bypass flag for one input action column. Column 0 writes UncheckContext, any
		/// negative index goes to ConnectReference, and columns 1 to 3 write
		/// DisconnectControl[column-1]; for example, column 2 writes DisconnectControl[1].
		/// </summary>
		public void SkipInputActionColumn(SetSkipInputActionColumnEventArgs args)
		{
			// Paired with EditBuilder(false) in the finally block, so the closing call runs even
			// when the body throws.
			this.ClearReference();
			try
			{
				using (this.childFilter.Read("SkipInputActionColumn"))
				{
					if (args.ColumnIndex == 0)
					{
						this.UncheckContext = args.Skip;
					}
					else if (args.ColumnIndex < 0)
					{
						this.ConnectReference(args.Skip);
					}
					else if (args.ColumnIndex <= 3)
					{
						// Only this branch marks the project for saving and refreshes the
						// BypassInputActions view.
						this.DisconnectControl[args.ColumnIndex - 1] = args.Skip;
						this.NeedToSave = true;
						this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
						{
							CueManager.ItemsToUpdate.BypassInputActions
						});
					}
					else
					{
						// Column indexes above 3 are traced and change nothing.
						managerList.TraceEvent(TraceEventType.Error, 0, "SkipInputActionColumn: Bad column index {0}", new object[]
						{
							args.ColumnIndex
						});
					}
				}
			}
			finally
			{
				this.EditBuilder(false);
			}
		}

		/// <summary>
		/// Sets Armed on every configured input action of every cue. Empty hosts and hosts without
		/// an Action are skipped.
		/// </summary>
		private void SetInputActionsArmed(bool armed)
		{
			// The sweep over all cues and the refresh happen under the read lock on childFilter.
			using (this.childFilter.Read("ArmAllInputActions"))
			{
				foreach (Cue cue in this.nextPropStore)
				{
					foreach (InputActionHost inputActionHost in ((MultiActionsConfiguration<PRIRORA.TalbeVik.InputActionLib.InputAction, InputActionHost, InputActionEventArgs>)cue.InputActions).ActionHosts)
					{
						// The host is checked for null before its Action is read, so empty slots
						// in ActionHosts are tolerated.
						if (((inputActionHost != null) ? inputActionHost.Action : null) != null)
						{
							((ActionBase)inputActionHost.Action).Armed = armed;
						}
					}
				}
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.CueList,
					CueManager.ItemsToUpdate.SelectedCueInputActions
				});
			}
		}

		/// <summary>
		/// Disarms every input action on every cue.
		/// </summary>
		private void TestPane()
		{
			this.SetInputActionsArmed(false);
		}

		/// <summary>
		/// Arms every input action on every cue.
		/// </summary>
		private void RebuildPath()
		{
			this.SetInputActionsArmed(true);
		}

		/// <summary>
		/// Per-column bypass flags for output actions. Assigning a whole array marks the project
		/// for saving and refreshes BypassOutputActions, but writing a single element goes through
		/// the getter only.
		/// </summary>
		private bool[] BatchBuildIcon
		{
			get
			{
				return this.pathToken;
			}
			set
			{
				this.NeedToSave = true;
				this.pathToken = value;
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.BypassOutputActions
				});
			}
		}

		/// <summary>
		/// Writes the same bypass value into elements 0 to 8 of BatchBuildIcon, so the array must
		/// hold at least 9 entries; saving and the refresh are then requested explicitly.
		/// </summary>
		private void DeployVector(bool bypass)
		{
			for (int i = 0; i < 9; i++)
			{
				this.BatchBuildIcon[i] = bypass;
			}
			this.NeedToSave = true;
			this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
			{
				CueManager.ItemsToUpdate.BypassOutputActions
			});
		}

		/// <summary>
		/// Returns null when no cue has the given unique id.
		/// </summary>
		public MultiOutputActionsConfiguration GetOutputActions(int cueUniqueId)
		{
			Cue cue = this.FindCueByUniqueId(cueUniqueId);
			if (cue != null)
			{
				return cue.OutputActions;
			}
			return null;
		}

		/// <summary>
		/// Returns null when the cue is unknown; otherwise the result is whatever GetAction gives
		/// for actionIndex.
		/// </summary>
		public PRIRORA.TalbeVik.OutputActionLib.OutputAction FindOutputAction(int cueUniqueId, int actionIndex)
		{
			PRIRORA.IOActionManagement.MultiOutputActionsConfiguration outputActions = this.GetOutputActions(cueUniqueId);
			if (outputActions != null)
			{
				return ((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)outputActions).GetAction(actionIndex);
			}
			return null;
		}

		/// <summary>
		/// Output indexes are used directly as slot numbers, with no trigger slot in front of them.
		/// Indexes outside 0 to 8, or a null cue, give null.
		/// </summary>
		private PRIRORA.TalbeVik.OutputActionLib.OutputAction SelectOutputAction(OutputActionCmdEventArgs args, Cue cue)
		{
			if (cue != null && args.OutputActionIndex >= 0 && args.OutputActionIndex < 9)
			{
				return ((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).GetAction(args.OutputActionIndex);
			}
			return null;
		}

		/// <summary>
		/// Applies one output action command to a cue. It follows the same flow, refresh rules and
		/// early-return error handling as ExecuteInputActionCmd, except that OutputActionIndex
		/// addresses slot OutputActionIndex itself.
		/// </summary>
		public void ExecuteOutputActionCmd(OutputActionCmdEventArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}
			// Stays true for Set and Delete, which also refresh SelectedCueOutputActions; enable
			// and one-shot changes refresh CueList only.
			bool flag = true;
			using (this.childFilter.Read("ExecuteOutputActionCmd"))
			{
				Cue cue = this.FindCueByUniqueId(args.UniqueId);
				if (cue != null)
				{
					// Looked up before the branch because Delete, SetEnabled and SetOneShot need
					// it; a Set command does not read it.
					PRIRORA.TalbeVik.OutputActionLib.OutputAction action = this.SelectOutputAction(args, cue);
					if (args.Data is OutputActionCmdDataSet)
					{
						OutputActionEventArgs outputAction = ((OutputActionCmdDataSet)args.Data).OutputAction;
						if (outputAction != null)
						{
							// For an event-driven action, the pair is first removed from every
							// other cue. If this cue still holds it at a different slot, that slot
							// is deconfigured. For example, with the event at slot 2 and a Set for
							// slot 5, slot 2 is cleared and then slot 5 is configured.
							EventOutputActionEventArgs eventOutputActionEventArgs = outputAction as EventOutputActionEventArgs;
							if (eventOutputActionEventArgs != null)
							{
								EventModuleInfo eventModuleInfo = eventOutputActionEventArgs.Message as EventModuleInfo;
								this.RemoveOutputEventFromOtherQueues(cue.UniqueId, eventOutputActionEventArgs.Message.EventUniqueId, (eventModuleInfo != null) ? new int?(eventModuleInfo.EventModuleUniqueId) : null);
								int actionIndexFromEventModuleInfo = cue.OutputActions.GetActionIndexFromEventModuleInfo(eventOutputActionEventArgs.Message.EventUniqueId, (eventModuleInfo != null) ? new int?(eventModuleInfo.EventModuleUniqueId) : null);
								if (actionIndexFromEventModuleInfo != -1 && actionIndexFromEventModuleInfo != args.OutputActionIndex)
								{
									((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).DeconfigureAction(actionIndexFromEventModuleInfo);
								}
							}
							((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).ConfigureAction(args.OutputActionIndex, outputAction);
						}
						else
						{
							managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find settings for OutputAction Set command.");
							return;
						}
					}
					else
					{
						// A null action covers both an empty slot and an index outside 0 to 8.
						if (action == null)
						{
							managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find OutputAction to modify.");
							return;
						}
						if (args.Data is OutputActionCmdDataDelete)
						{
							((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).DeconfigureAction(args.OutputActionIndex);
						}
						else if (args.Data is OutputActionCmdDataSetEnabled)
						{
							OutputActionManager.SetArmed(action.Uid, ((OutputActionCmdDataSetEnabled)args.Data).Enabled);
							flag = false;
						}
						else
						{
							if (!(args.Data is OutputActionCmdDataSetOneShot))
							{
								throw new ArgumentOutOfRangeException("args", "Invalid OutputAction command");
							}
							OutputActionManager.SetOneShot(action.Uid, ((OutputActionCmdDataSetOneShot)args.Data).OneShot);
							flag = false;
						}
					}
					// Runs only on the success paths, while the read on childFilter is still held.
					this.childData.BatchBuildRegistry(cue.UniqueId);
				}
				else
				{
					managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue for OutputAction command.");
					return;
				}
			}
			// The view refresh is requested after the read has been released.
			if (flag)
			{
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.CueList,
					CueManager.ItemsToUpdate.SelectedCueOutputActions
				});
				return;
			}
			this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
			{
				CueManager.ItemsToUpdate.CueList
			});
		}

		/// <summary>
		/// Deconfigures the matching output action on every cue except cueUniqueId, and rebuilds
		/// the registry entry of each cue it changes. An eventId of int.MinValue is skipped.
		/// </summary>
		private void RemoveOutputEventFromOtherQueues(int cueUniqueId, int eventId, int? moduleId)
		{
			if (eventId == int.MinValue)
			{
				return;
			}
			using (this.childFilter.Read("RemoveInputEventFromOtherQueues"))
			{
				foreach (Cue cue in this.nextPropStore)
				{
					// The target cue is excluded here; its own duplicates are handled by the
					// caller, which knows which slot is about to be set.
					if (cue.UniqueId != cueUniqueId)
					{
						int actionIndexFromEventModuleInfo = cue.OutputActions.GetActionIndexFromEventModuleInfo(eventId, moduleId);
						if (actionIndexFromEventModuleInfo != -1)
						{
							((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).DeconfigureAction(actionIndexFromEventModuleInfo);
							managerList.TraceEvent(TraceEventType.Information, 0, "Output Action with EventId {0} and ModuleId {1} has been removed from Cue {2} at index {3}.", new object[]
							{
								eventId,
								moduleId,
								cue.Name,
								actionIndexFromEventModuleInfo
							});
							this.childData.BatchBuildRegistry(cue.UniqueId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Any negative column sets all nine output bypass flags through DeployVector. Columns 1 to
		/// 9 set a single flag, and other values change nothing and are not traced.
		/// </summary>
		public void SkipOutputActionColumn(SetSkipOutputActionColumnEventArgs args)
		{
			this.ClearReference();
			try
			{
				using (this.childFilter.Read("SkipOutputActionColumn"))
				{
					// Runs under a read on childFilter, which is opened after ClearReference and
					// closed before EditBuilder(false) in finally.
					if (args.ColumnIndex < 0)
					{
						this.DeployVector(args.Skip);
					}
					else if (args.ColumnIndex >= 1 && args.ColumnIndex <= 9)
					{
						// Columns 1 to 9 map to BatchBuildIcon[0..8]. Writing an element does not
						// run the property setter, so saving and the refresh are requested here.
						this.BatchBuildIcon[args.ColumnIndex - 1] = args.Skip;
						this.NeedToSave = true;
						this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
						{
							CueManager.ItemsToUpdate.BypassOutputActions
						});
					}
				}
			}
			finally
			{
				this.EditBuilder(false);
			}
		}

		/// <summary>
		/// Writes one fire point into the cue's OutputActionFirePoints. Only that array element is
		/// written: nothing is refreshed or flagged for saving here.
		/// </summary>
		public void SetCueOutputActionFirePoint(int uniqueId, int outputActionIndex, CueOutputActionFirePoint firePoint)
		{
			Cue cue = this.FindCueByUniqueId(uniqueId);
			if (cue != null)
			{
				// Valid indexes are 0 to 8, matching the nine output action slots used elsewhere
				// in this class.
				if (outputActionIndex >= 0 && outputActionIndex < 9)
				{
					cue.OutputActionFirePoints[outputActionIndex] = firePoint;
					return;
				}
				managerList.TraceEvent(TraceEventType.Error, 0, "SetCueOutputActionFirePoint: Invalid output action index {0}", new object[]
				{
					outputActionIndex
				});
				return;
			}
			else
			{
				managerList.TraceEvent(TraceEventType.Error, 0, "SetCueOutputActionFirePoint: Could not find Cue with unique ID {0}", new object[]
				{
					uniqueId
				});
			}
		}

		/// <summary>
		/// Sets Armed on every configured output action of every cue, skipping empty hosts, and
		/// then refreshes CueList and the selected cue's output actions.
		/// </summary>
		private void SetOutputActionsArmed(bool armed)
		{
			using (this.childFilter.Read("ArmAllOutputActions"))
			{
				foreach (Cue cue in this.nextPropStore)
				{
					foreach (OutputActionHost outputActionHost in ((MultiActionsConfiguration<PRIRORA.TalbeVik.OutputActionLib.OutputAction, OutputActionHost, OutputActionEventArgs>)cue.OutputActions).ActionHosts)
					{
						if (((outputActionHost != null) ? outputActionHost.Action : null) != null)
						{
							((ActionBase)outputActionHost.Action).Armed = armed;
						}
					}
				}
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.CueList,
					CueManager.ItemsToUpdate.SelectedCueOutputActions
				});
			}
		}

		/// <summary>
		/// Disarms every output action on every cue.
		/// </summary>
		private void DisposeAspect()
		{
			this.SetOutputActionsArmed(false);
		}

		/// <summary>
		/// Arms every output action on every cue.
		/// </summary>
		private void AddReference()
		{
			this.SetOutputActionsArmed(true);
		}

		/// <summary>
		/// Plain accessor over nextOptions with no locking or notification.
		/// </summary>
		public Snapshot IncomingPreviewChangesSnapshot
		{
			get
			{
				return this.nextOptions;
			}
			set
			{
				this.nextOptions = value;
			}
		}

		/// <summary>
		/// Plain accessor over uriCache with no locking or notification.
		/// </summary>
		public Snapshot IncomingPreviewProjectSnapshot
		{
			get
			{
				return this.uriCache;
			}
			set
			{
				this.uriCache = value;
			}
		}

		/// <summary>
		/// False while valuesEnabled is set, which DisposeDevice does on entering preview and
		/// ReduceFile undoes in its finally block.
		/// </summary>
		bool IGrantsDspConnectionPermission.DspConnectionPermitted
		{
			get
			{
				return !this.valuesEnabled;
			}
		}

		/// <summary>
		/// Handlers are stored in activeId, which DisposeDevice and ReduceFile invoke after
		/// changing valuesEnabled.
		/// </summary>
		public event Action DspConnectionPermittedChanged
		{
			add
			{
				// Lock-free add: combine with a snapshot of activeId and publish it only if
				// activeId still equals that snapshot. If another thread changed it meanwhile,
				// CompareExchange returns the newer value and the loop retries with it.
				Action action = this.activeId;
				Action action2;
				do
				{
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action>(ref this.activeId, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				// Same compare-and-swap retry as add, using Delegate.Remove instead.
				Action action = this.activeId;
				Action action2;
				do
				{
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action>(ref this.activeId, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Unique id of the cue at index nodeList, the current cue recorded when preview was
		/// entered. nodeList is reset to 0 when preview exits.
		/// </summary>
		public int PreviewActiveCueId
		{
			get
			{
				int uniqueId;
				using (this.childFilter.Read("CurrentPreviewCueId"))
				{
					uniqueId = this.nextPropStore[this.nodeList].UniqueId;
				}
				return uniqueId;
			}
		}

		/// <summary>
		/// Unique id of the cue at index generatorCount, the selected cue recorded when preview was
		/// entered.
		/// </summary>
		public int PreviewSelectedCueId
		{
			get
			{
				int uniqueId;
				using (this.childFilter.Read("SelectedPreviewCueId"))
				{
					uniqueId = this.nextPropStore[this.generatorCount].UniqueId;
				}
				return uniqueId;
			}
		}

		/// <summary>
		/// Creates the two snapshot holders that preview mode saves and loads, and ties input and
		/// output validity to the licence.
		/// </summary>
		internal void ExitDatabase()
		{
			this.outputSet = new global::AudioServer.PreviewProjectSnapshotProjectItem();
			this.handlerPosition = new global::AudioServer.ChangesSnapshotProjectItem(this.parentSession);
			LicenceViewer licenceViewer = PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.LicenceViewer;
			if (licenceViewer != null)
			{
				licenceViewer.ValueChanged += new EventHandler(this.AllocateFunction);
				// Called once right away so validity reflects the current licence before any
				// change event arrives. With no LicenceViewer, nothing is subscribed and validity
				// is not set here.
				this.AllocateFunction(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Both output and input validity follow whether the DynamicAutomation feature is licensed:
		/// valid when it is, invalid when it is not.
		/// </summary>
		private void AllocateFunction(object sender, EventArgs e)
		{
			bool flag = PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.LicenceViewer.GetLicensedFeatures().IsFeatureLicensed(LicenceManagerArgs.LicenceFeatures.LicensedFeature.DynamicAutomation);
			versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("Licensed Features Changed - IsValid {0}", flag));
			this.queryCache.SetOutputValidity(flag ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
			this.queryCache.SetInputValidity(flag ? InputValidity.InputValid : InputValidity.InputInvalid, true);
		}

		/// <summary>
		/// Enters preview mode. It saves everything ReduceFile later restores, forces all bypass
		/// flags on, and fires the selected cue when it differs from the current one.
		/// </summary>
		private void DisposeDevice()
		{
			versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("Enter Preview Mode Current - {0} at {1}, Selected - {2} at {3}", new object[]
			{
				this.CurrentCueId,
				this.nameCache,
				this.BuildBookmark,
				this.currentUserData
			}));
			// Environment.TickCount is in milliseconds, so tickCount2 - tickCount gives the time
			// taken to enter.
			int tickCount = Environment.TickCount;
			this.ClearReference();
			try
			{
				// Set and announced to DspConnectionPermittedChanged handlers before any state is
				// saved, so DspConnectionPermitted already reads false while the rest runs.
				this.valuesEnabled = true;
				Action action = this.activeId;
				if (action != null)
				{
					action();
				}
				// Background check and save stays suspended until the finally block of ReduceFile
				// resumes it under the same "Preview" key.
				Singleton<Project>.Instance.Server.BackgroundCtrl.SuspendBackgroundCheckAndSave(true, "Preview");
				long privateMemorySize = Process.GetCurrentProcess().PrivateMemorySize64;
				// The selected cue (CleanServer) and the current cue (Uncheck) are recorded before
				// anything is fired. ReduceFile restores Uncheck from nodeList and can reselect
				// via generatorCount.
				this.generatorCount = this.CleanServer;
				this.nodeList = this.Uncheck;
				// Snapshot data is stored in reasonLength and rootVersion, which ReduceFile loads
				// back and clears only when userDataSet is false.
				this.outputSet.Save(out this.reasonLength);
				this.handlerPosition.Save(out this.rootVersion);
				// A clone, so later edits to the current cue's EditSymbol during preview do not
				// change this copy.
				this.addressHeader = (Scene)this.nextPropStore[this.nodeList].EditSymbol.Clone();
				this.userDataEnabled = 0;
				// Each bypass flag is saved to a field before being forced to true; ReduceFile
				// writes the saved values back in the same pairs.
				this.filterList = this.TransitionBypass;
				this.TransitionBypass = true;
				this.valuesHeader = this.CrossfadeBypass;
				this.CrossfadeBypass = true;
				this.previousFilter = this.UncheckContext;
				this.UncheckContext = true;
				// Both bypass arrays are copied element by element into new arrays, so forcing
				// them on below does not overwrite the saved values.
				this.fontLength = new bool[this.DisconnectControl.Length];
				this.DisconnectControl.CopyTo(this.fontLength, 0);
				this.ConnectReference(true);
				this.variableInitialized = new bool[this.BatchBuildIcon.Length];
				this.BatchBuildIcon.CopyTo(this.variableInitialized, 0);
				this.DeployVector(true);
				// Fired instantly so the selected cue becomes the live preview cue; CueFireStats
				// records when the fire started.
				if (this.Uncheck != this.CleanServer)
				{
					versionEnabled.TraceEvent(TraceEventType.Information, 0, "Enter preview: Firing selected cue to become the preview cue.");
					this.CueFireStats = new CueFireStats
					{
						FireStart = Environment.TickCount
					};
					this.RequestFireCue(this.BuildBookmark, "Enter Preview Setting preview as selected cue", true, new FireMode?(FireMode.InstantFire), null, ThreadPriority.Normal);
				}
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.PreviewMode,
					CueManager.ItemsToUpdate.CueList,
					CueManager.ItemsToUpdate.UndoFire,
					CueManager.ItemsToUpdate.CurrentCueHasChanges
				});
				long privateMemorySize2 = Process.GetCurrentProcess().PrivateMemorySize64;
				int tickCount2 = Environment.TickCount;
				// Byte counts are divided by 1,000,000, so a growth of 25,000,000 bytes is logged
				// as 25 MB.
				versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("Memory increase was {0} MB, enter preview took {1}", (privateMemorySize2 - privateMemorySize) / 1000000L, tickCount2 - tickCount));
			}
			finally
			{
				this.EditBuilder(false);
			}
			// Cleared here; ReduceFile reads url to decide whether to reselect the recorded cue on
			// exit.
			this.url = false;
		}

		/// <summary>
		/// Leaves preview mode. It loads the saved snapshots, recalls the project and its changes,
		/// restores the saved bypass state, and then resumes background saving and DSP connection
		/// permission.
		/// </summary>
		private void ReduceFile()
		{
			versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("Exit Preview Mode Current - {0} at {1}, Selected - {2} at {3}", new object[]
			{
				this.CurrentCueId,
				this.nameCache,
				this.BuildBookmark,
				this.currentUserData
			}));
			int tickCount = Environment.TickCount;
			// Stays true from the start of exit until the end of the finally block.
			this.generatorInstance = true;
			this.ClearReference();
			try
			{
				long privateMemorySize = Process.GetCurrentProcess().PrivateMemorySize64;
				versionEnabled.TraceEvent(TraceEventType.Information, 0, "Loading snapshots");
				// Loads from the fields DisposeDevice saved into, so this must follow a matching
				// DisposeDevice.
				this.outputSet.Load(this.reasonLength);
				this.handlerPosition.Load(this.rootVersion);
				int tickCount2 = Environment.TickCount;
				// The recall step runs under a write on childFilter, unlike the command handlers,
				// which only read.
				using (this.childFilter.Write("RecallPreview"))
				{
					this.OrderSymbol(true, null);
				}
				versionEnabled.TraceEvent(TraceEventType.Information, 0, "Recall Project");
				this.PreviewModeStartup();
				int tickCount3 = Environment.TickCount;
				// The current cue recorded on entry is restored between the two preview recall
				// steps.
				this.Uncheck = this.nodeList;
				versionEnabled.TraceEvent(TraceEventType.Information, 0, "Recall Changes");
				this.PreviewModeLoadEnd();
				int tickCount4 = Environment.TickCount;
				// When url is set, the cue that was selected on entry is selected again under a
				// write on childFilter.
				if (this.url)
				{
					versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("Exited via Home selecting cue ID {0}", this.PreviewSelectedCueId));
					using (this.childFilter.Write("ExitPreviewMode"))
					{
						this.SelectCue(this.PreviewSelectedCueId);
					}
				}
				versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("After Home Current - {0} at {1}, Selected - {2} at {3}", new object[]
				{
					this.CurrentCueId,
					this.nameCache,
					this.BuildBookmark,
					this.currentUserData
				}));
				// Restores the values DisposeDevice saved. The arrays are copied back into the
				// existing instances, so the BatchBuildIcon setter does not run and the refresh
				// below covers the change.
				this.TransitionBypass = this.filterList;
				this.CrossfadeBypass = this.valuesHeader;
				this.UncheckContext = this.previousFilter;
				this.fontLength.CopyTo(this.DisconnectControl, 0);
				this.variableInitialized.CopyTo(this.BatchBuildIcon, 0);
				this.userDataEnabled = 0;
				this.BatchBuildPartition(new CueManager.ItemsToUpdate[]
				{
					CueManager.ItemsToUpdate.PreviewMode,
					CueManager.ItemsToUpdate.CueList,
					CueManager.ItemsToUpdate.CurrentCueHasChanges,
					CueManager.ItemsToUpdate.UndoFire
				});
				// The saved snapshot data is released unless userDataSet is set.
				if (!this.userDataSet)
				{
					this.rootVersion = null;
					this.reasonLength = null;
				}
				long privateMemorySize2 = Process.GetCurrentProcess().PrivateMemorySize64;
				int tickCount5 = Environment.TickCount;
				versionEnabled.TraceEvent(TraceEventType.Information, 0, string.Format("Memory decrease was {0} MB, and exit took {1}ms, Load Took {2}ms, Show took {3}ms, Changes took {4}ms", new object[]
				{
					(privateMemorySize2 - privateMemorySize) / 1000000L,
					tickCount5 - tickCount,
					tickCount2 - tickCount,
					tickCount3 - tickCount2,
					tickCount4 - tickCount3
				}));
			}
			finally
			{
				this.EditBuilder(false);
				// The finally block resumes background saving, clears valuesEnabled and notifies
				// handlers even when an exit step throws.
				Singleton<Project>.Instance.Server.BackgroundCtrl.SuspendBackgroundCheckAndSave(false, "Preview");
				this.valuesEnabled = false;
				Action action = this.activeId;
				if (action != null)
				{
					action();
				}
				this.generatorInstance = false;
			}
			// Clears the recorded indexes and the cloned scene, so PreviewActiveCueId and
			// PreviewSelectedCueId then read the cue at index 0.
			this.url = false;
			this.generatorCount = 0;
			this.nodeList = 0;
			this.addressHeader = null;
		}
	}
}
