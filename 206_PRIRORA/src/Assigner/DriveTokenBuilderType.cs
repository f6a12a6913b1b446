/*
 * Keeps the proxy controls for one assigner subscriber and gives out integer control handles for
 * them. PrintPage creates or reuses a control keyed by the function ID's 64-bit hash. PublishQueue
 * maps a handle back to its control, and ChangeNode expires a control and frees its slot for
 * reuse. A handle is the control's index in the controls list plus 101, and freed indices wait in
 * a queue until PrintPage takes them again. One lock object guards all collection state, and
 * RegisterReference ends the object's use by releasing every control, dropping the subscriber info
 * and removing the diagnostic commands added in the constructor.
 */
using PRIRORA.AssignerService;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Assigner
{
    internal class DriveTokenBuilderType
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo", true);

        /// <summary>
        /// Offset added to a list index to form a control handle, so the first handle is 101.
        /// PublishQueue subtracts this constant, while PrintPage and ChangeNode use the literal
        /// 101, so the two must stay equal.
        /// </summary>
        public const int parentName = 101;
        private AssignerServiceSubscriberInfo subscriberInfo;
        private readonly string diagName;
        private readonly CmdLevel parentLevel;
        private CmdLevel subscriberLevel;
        /// <summary>
        /// Slot list indexed by handle minus 101. When a control expires its slot is set to null
        /// and the index is queued in spareIndices, so the number of null slots and the number of
        /// queued indices stay equal.
        /// </summary>
        private readonly List<ViewSerializerBuilderType> controls = new List<ViewSerializerBuilderType>();
        private readonly Queue<int> spareIndices = new Queue<int>();
        /// <summary>
        /// Current control for each function, keyed by FunctionId.HashU64. Older controls for the
        /// same hash that were replaced by PrintPage wait in retiredControls instead.
        /// </summary>
        private readonly Dictionary<ulong, ViewSerializerBuilderType> controlsByFunction = new Dictionary<ulong, ViewSerializerBuilderType>();
        /// <summary>
        /// Controls that PrintPage took out of the dictionary because the function handle changed.
        /// They keep their list slot until ChangeNode matches both of their handles.
        /// </summary>
        private readonly List<ViewSerializerBuilderType> retiredControls = new List<ViewSerializerBuilderType>();
        private readonly object syncRoot = new object();
        private bool active = true;

        public DriveTokenBuilderType(AssignerServiceSubscriberInfo subscriberInfo, CmdLevel parentLevel)
        {
            this.subscriberInfo = subscriberInfo;
            // Cached once, so traces and ToString still have a name after RegisterReference sets
            // subscriberInfo to null.
            this.diagName = this.subscriberInfo.ConnectionData.DiagName();
            this.parentLevel = parentLevel;
            this.RegisterCommands(parentLevel);
        }

        public bool DeleteFunction => active;
        public AssignerServiceSubscriberInfo BuildImage => subscriberInfo;

        public void RegisterReference()
        {
            // Must run before the lists are cleared, because ReleaseAllControls walks the controls
            // list to reach each control.
            this.ReleaseAllControls();
            lock (syncRoot)
            {
                this.controlsByFunction.Clear();
                this.controls.Clear();
                this.retiredControls.Clear();
                this.spareIndices.Clear();
            }
            // After this, FreeTemplate skips the subscriber details and ToString prints nothing
            // for the service info.
            this.subscriberInfo = null;
            this.active = false;
            this.UnregisterCommands();
        }

        /// <summary>
        /// Maps a handle to its control: 101 maps to index 0, so with four slots the valid handles
        /// are 101 to 104. It returns null and traces an error when the handle is below 101, past
        /// the end of the list, or names a freed slot.
        /// </summary>
        public ViewSerializerBuilderType PublishQueue(int controlHandle)
        {
            lock (syncRoot)
            {
                controlHandle -= parentName;
                if (controlHandle >= 0 && controlHandle < this.controls.Count)
                {
                    if (this.controls[controlHandle] != null)
                    {
                        return this.controls[controlHandle];
                    }
                    // The number traced here is the index after subtracting the offset, not the
                    // handle the caller passed.
                    trace.TraceEvent(TraceEventType.Error, 0, "FindProxyControl: Proxy control for client {0}({1}) control handle {2} is null.", new object[]
					{
						this.subscriberInfo.ClientInstanceId,
						this.subscriberInfo.Name,
						controlHandle
					});
                    return null;
                }
                trace.TraceEvent(TraceEventType.Error, 0, "FindProxyControl: Proxy control handle for client {0}({1}) is out or range at {2}.", new object[]
				{
					this.subscriberInfo.ClientInstanceId,
					this.subscriberInfo.Name,
					controlHandle
				});
                return null;
            }
        }

        /// <summary>
        /// Returns the control for a function, creating one when needed, and sets controlHandle. A
        /// dictionary hit whose CopyAspectAndClearCommand equals functionHandle is reused with its
        /// existing handle. A hit with a different function handle is moved to retiredControls and
        /// a new control is made, so two controls for one function can coexist until ChangeNode
        /// expires the old one.
        /// </summary>
        public ViewSerializerBuilderType PrintPage(FunctionId functionId, int functionHandle, out int controlHandle)
        {
            lock (syncRoot)
            {
                this.controlsByFunction.TryGetValue(functionId.HashU64, out ViewSerializerBuilderType viewSerializerBuilderType);
                if (viewSerializerBuilderType != null)
                {
                    if (viewSerializerBuilderType.CopyAspectAndClearCommand != functionHandle)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "DIFFERENT FHANDLE Reconnect to existing proxy control for client {0}({1}) function {2}", new object[]
						{
							this.subscriberInfo.ClientInstanceId,
							this.subscriberInfo.Name,
							functionId
						});
                        this.controlsByFunction.Remove(functionId.HashU64);
                        this.retiredControls.Add(viewSerializerBuilderType);
                    }
                    else
                    {
                        viewSerializerBuilderType.ReduceAddinAndClearCommand();
                        if (trace.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "Reconnect to existing proxy control for client {0}({1}) function {2}", new object[]
							{
								this.subscriberInfo.ClientInstanceId,
								this.subscriberInfo.Name,
								functionId
							});
                        }
                        controlHandle = viewSerializerBuilderType.RemoveDriveAndClearCommand;
                        return viewSerializerBuilderType;
                    }
                }
                // flag marks a reused slot, which is overwritten in place instead of appended.
                // Example: with 3 entries and no spare index the handle is 104 and the control is
                // appended at index 3. If index 1 had been freed, the handle is 102 and slot 1 is
                // replaced.
                bool flag = false;
                if (this.spareIndices.Count == 0)
                {
                    controlHandle = this.controls.Count + 101;
                }
                else
                {
                    controlHandle = this.spareIndices.Dequeue() + 101;
                    flag = true;
                }
                viewSerializerBuilderType = new ViewSerializerBuilderType(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, controlHandle, functionHandle, this);
                if (flag)
                {
                    this.controls[controlHandle - 101] = viewSerializerBuilderType;
                }
                else
                {
                    this.controls.Add(viewSerializerBuilderType);
                }
                // Add cannot meet a duplicate key here, because a same-handle hit returned above
                // and a different-handle hit was removed.
                this.controlsByFunction.Add(functionId.HashU64, viewSerializerBuilderType);
                return viewSerializerBuilderType;
            }
        }

        /// <summary>
        /// Expires the control that holds both the given control handle and function handle. The
        /// dictionary entry for the hash is removed only when both handles match. Otherwise
        /// retiredControls is searched for the same pair, so an older control replaced by PrintPage
        /// can still be expired.
        /// </summary>
        public void ChangeNode(int controlHandle, int functionHandle, FunctionId functionId)
        {
            lock (syncRoot)
            {
                bool flag = false;
                this.controlsByFunction.TryGetValue(functionId.HashU64, out ViewSerializerBuilderType viewSerializerBuilderType);
                if (viewSerializerBuilderType != null)
                {
                    if (viewSerializerBuilderType.CopyAspectAndClearCommand == functionHandle && viewSerializerBuilderType.RemoveDriveAndClearCommand == controlHandle)
                    {
                        this.controlsByFunction.Remove(functionId.HashU64);
                    }
                    else
                    {
                        viewSerializerBuilderType = null;
                    }
                }
                if (viewSerializerBuilderType == null)
                {
                    viewSerializerBuilderType = this.retiredControls.Find((ViewSerializerBuilderType opi) => opi.CopyAspectAndClearCommand == functionHandle && opi.RemoveDriveAndClearCommand == controlHandle);
                    if (viewSerializerBuilderType != null)
                    {
                        this.retiredControls.Remove(viewSerializerBuilderType);
                        flag = true;
                    }
                }
                if (viewSerializerBuilderType != null)
                {
                    viewSerializerBuilderType.ReduceAddinAndClearCommand();
                    // The slot is freed only if it still holds this very control. If it does not,
                    // the control has already left its collection above, and the error trace names
                    // which collection it came from.
                    if (object.ReferenceEquals(this.controls[viewSerializerBuilderType.RemoveDriveAndClearCommand - 101], viewSerializerBuilderType))
                    {
                        this.controls[viewSerializerBuilderType.RemoveDriveAndClearCommand - 101] = null;
                        // The next PrintPage dequeues this index and issues the same handle, index
                        // plus 101, again.
                        this.spareIndices.Enqueue(viewSerializerBuilderType.RemoveDriveAndClearCommand - 101);
                        // The expired handle pair is passed back to the subscriber only when
                        // CallbackVersion() returns 4 or more. For lower values the slot is freed
                        // without that call.
                        if (this.subscriberInfo.CallbackVersion() >= 4)
                        {
                            this.subscriberInfo.BatchReturnExpiredFunctionHandle(viewSerializerBuilderType.CopyAspectAndClearCommand, viewSerializerBuilderType.RemoveDriveAndClearCommand);
                        }
                        viewSerializerBuilderType.ReplaceMethodAndClearCommand();
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.", new object[]
						{
							flag ? "found in retire list" : "found in dictionary",
							this.diagName
						});
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}", new object[]
					{
						functionId,
						this.diagName,
						controlHandle,
						functionHandle
					});
                }
            }
        }

        /// <summary>
        /// Makes the same two calls that expiry makes on every occupied slot, but leaves the slots,
        /// dictionary and spare queue untouched. RegisterReference clears those afterward.
        /// </summary>
        private void ReleaseAllControls()
        {
            lock (syncRoot)
            {
                foreach (ViewSerializerBuilderType viewSerializerBuilderType in this.controls)
                {
                    if (viewSerializerBuilderType != null)
                    {
                        viewSerializerBuilderType.ReduceAddinAndClearCommand();
                        viewSerializerBuilderType.ReplaceMethodAndClearCommand();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the slot list into an array while the lock is held, optionally narrowed by
        /// filter, so later changes do not affect the result. Freed slots stay in the sequence as
        /// null entries, so the filter and the caller receive them as well.
        /// </summary>
        internal AssignableControl[] DetachContext(ResultOutput.Filter<AssignableControl> filter)
        {
            AssignableControl[] result;
            lock (this.syncRoot)
            {
                IEnumerable<AssignableControl> enumerable = this.controls.AsEnumerable<AssignableControl>();
                result = ((filter == null) ? enumerable.ToArray<AssignableControl>() : filter(enumerable).ToArray<AssignableControl>());
            }
            return result;
        }

        private void RegisterCommands(CmdLevel level)
        {
            // Example: the name joins a Sub prefix, the endpoint machine name in lower case, the
            // endpoint type's short name and the instance ID, with underscores between them.
            string name = "Sub_" + this.subscriberInfo.ConnectionData.EndpointMachineName.ToLower() + "_" + this.subscriberInfo.ConnectionData.EndpointType.ShortEnumName() + "_" + this.subscriberInfo.ConnectionData.InstanceId;
            // Kept in a field so UnregisterCommands can remove exactly this level from
            // parentLevel. The level holds Show, bound to ShowInfo, and LPCons, whose command
            // object is given this instance.
            this.subscriberLevel = new CmdLevel(name, "Assigner subscriber diagnostics");
            this.subscriberLevel.AddCmd(new Cmd("Show", "Show infomation on this subscriber", new CmdDelegate(this.ShowInfo)));
            this.subscriberLevel.AddCmd(new ServerEditorBuilderType("LPCons", "[options] List proxy controls (case sensitive). Help for options.", null, this).Cmd);
            level.AddCmd(this.subscriberLevel);
        }

        private void UnregisterCommands()
        {
            this.parentLevel.RemoveCmd(this.subscriberLevel);
        }

        private void ShowInfo()
        {
            System.Console.WriteLine("Subscriber info for {0}", this.diagName);
            this.FreeTemplate(" ");
            System.Console.WriteLine();
        }

        /// <summary>
        /// Prints counts for the control collections and then the subscriber details one indent
        /// level deeper. The counts are copied under the lock and printed after it is released, so
        /// console output never holds the lock. List length minus the occupied count should equal
        /// the spare queue length.
        /// </summary>
        public void FreeTemplate(string indent)
        {
            int count;
            int count2;
            int num;
            int count3;
            int count4;
            lock (this.syncRoot)
            {
                count = this.controlsByFunction.Count;
                count2 = this.controls.Count;
                num = this.controls.Count((ViewSerializerBuilderType opi) => opi != null);
                count3 = this.spareIndices.Count;
                count4 = this.retiredControls.Count;
            }
            System.Console.WriteLine(indent + "Proxy control dictionary count [" + count + "]");
            System.Console.WriteLine(indent + "Proxy control list length [" + count2 + "]");
            System.Console.WriteLine(indent + "Proxy control list locations which have a control [" + num + "]");
            System.Console.WriteLine(indent + "Spare proxy control index queue length [" + count3 + "]");
            System.Console.WriteLine(indent + "Retire list length [" + count4 + "]");
            System.Console.WriteLine(indent + "Info on AssignerServiceSubscriberInfo:");
            indent += "  ";
            this.subscriberInfo?.Show(indent);
        }

        public override string ToString()
        {
            // Short diagnostic text built from the cached name, the current dictionary count and
            // the subscriber info's own string form.
            return string.Concat(new object[]
			{
				this.diagName,
				" Pctrls=",
				this.controlsByFunction.Count,
				" ServiceInfo=",
				this.subscriberInfo
			});
        }
    }
}
