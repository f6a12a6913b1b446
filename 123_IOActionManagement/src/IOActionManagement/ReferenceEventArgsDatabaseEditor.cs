/*
 * Fires timecode input actions whose timecode matches the incoming one. It keeps a private
 * snapshot of the registered actions, treated as ascending by timecode, and caches two windows
 * over it: the run of equal timecodes just behind the current position and the run just ahead.
 * Input that hits either window fires that run and slides both windows by one run without
 * searching, while any jump outside them falls back to a full scan and rebuilds the windows. Every
 * add or removal refreshes the snapshot and clears both windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class ReferenceEventArgsDatabaseEditor : RegistryScopeDatabaseEditor<TimecodeInputAction>
    {
        private static readonly Lazy<ReferenceEventArgsDatabaseEditor> namesInstance = new Lazy<ReferenceEventArgsDatabaseEditor>(() => new ReferenceEventArgsDatabaseEditor());
        /// <summary>
        /// The previous window is the run behind the current position, and the next window below is
        /// the run ahead. Either one is null when no such run exists or after a reset.
        /// </summary>
        private ReferenceEventArgsDatabaseEditor.AspectSetDatabaseEditor variableHandle;
        private ReferenceEventArgsDatabaseEditor.AspectSetDatabaseEditor idAvailable;
        /// <summary>
        /// This list is replaced wholesale rather than edited whenever the registry changes.
        /// </summary>
        private List<TimecodeInputAction> addressAvailable = new List<TimecodeInputAction>();
        private readonly object outputID = new object();

        public static ReferenceEventArgsDatabaseEditor GenerateStore
        {
            get
            {
                return namesInstance.Value;
            }
        }

        protected override void DisconnectStub(TimecodeInputAction outputID)
        {
            if(outputID == null)
                throw new ArgumentNullException("timecodeInputAction");
            lock(this.outputID)
                this.addressAvailable = new List<TimecodeInputAction>(this.ExtractBuilder);
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(ReplaceResource);
            // The windows must be cleared because their Lower and Count indexes refer to the old
            // snapshot. Without this, GetRange could return the wrong actions.
            this.SaveTreeNode();
        }

        protected override void TestEmulator(TimecodeInputAction outputID)
        {
            bool j;
            lock(this.outputID)
            {
                this.addressAvailable = new List<TimecodeInputAction>(this.ExtractBuilder);
                j = this.addressAvailable.Count == 0;
            }
            // The listener is detached only when the last action has been removed.
            if(j)
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(ReplaceResource);
            this.SaveTreeNode();
        }

        private void SaveTreeNode()
        {
            lock(this.outputID)
            {
                this.variableHandle = null;
                this.idAvailable = null;
            }
        }

        public void ReplaceResource(object outputID, TimecodeInputEventArgs firstLog)
        {
            ReferenceEventArgsDatabaseEditor.ToolbarEditorDatabaseEditor j = new ReferenceEventArgsDatabaseEditor.ToolbarEditorDatabaseEditor();
            if(firstLog == null || firstLog.Data == null)
                throw new ArgumentNullException("input");
            j.outputID = firstLog.Data as Timecode;
            List<TimecodeInputAction> k = null;
            lock(this.outputID)
            {
                // Nothing fires when no actions are registered or the input data is not a
                // Timecode.
                if(this.addressAvailable.Count == 0 || j.outputID == (Timecode)null)
                    return;
                // Forward step: the input equals the next run, so that run fires and becomes the
                // previous window. The run starting after its Upper becomes the next window, or
                // null past the end of the list.
                if(this.idAvailable != null && j.outputID == this.idAvailable.Data)
                {
                    k = this.addressAvailable.GetRange(this.idAvailable.Lower, this.idAvailable.Count);
                    this.variableHandle = this.idAvailable;
                    int n = this.idAvailable.Upper + 1;
                    this.idAvailable = n < this.addressAvailable.Count ? this.AddEmulator(n, ( Timecode ) (( InputAction ) this.addressAvailable.ElementAt(n)).Data) : null;
                }
                else if(this.variableHandle != null && j.outputID == this.variableHandle.Data)
                {
                    // Backward step: the input equals the previous run, which fires and becomes
                    // the next window. The run ending just before its Lower becomes the new
                    // previous window.
                    k = this.addressAvailable.GetRange(this.variableHandle.Lower, this.variableHandle.Count);
                    this.idAvailable = this.variableHandle;
                    int o = this.variableHandle.Lower - 1;
                    this.variableHandle = o >= 0 ? this.UpdateMenuItem(o, ( Timecode ) (( InputAction ) this.addressAvailable.ElementAt(o)).Data) : null;
                }
                else if(this.idAvailable != null && j.outputID > this.idAvailable.Data || (this.variableHandle != null && j.outputID < this.variableHandle.Data || this.variableHandle == null && this.idAvailable == null))
                {
                    // Jump: the input lies beyond the next window or before the previous one, or
                    // no window is cached. Every action with an equal timecode is collected by a
                    // full scan, and the windows are rebuilt around the input. An input strictly
                    // between the two windows matches no branch and fires nothing.
                    k = this.addressAvailable.FindAll(j.ExtractControl).ToList();
                    this.CopyWindow(j.outputID);
                }
            }
            // Actions fire outside the lock, so their handlers run without blocking snapshot
            // refreshes or other timecode input.
            if(k == null || k.Count <= 0)
                return;
            ReferenceEventArgsDatabaseEditor.ReducePlugin(k, firstLog);
        }

        private void CopyWindow(Timecode outputID)
        {
            lock(this.outputID)
            {
                // For snapshot timecodes 10, 20, 20, 30 and input 25, the scan stops at index 3,
                // giving previous run 1..2 and next run 3..3. An input below 10 leaves only a next
                // run from index 0, and an input above 30 leaves only a previous run ending at
                // index 3.
                Timecode lower = ( Timecode ) (( InputAction ) this.addressAvailable[0]).Data;
                Timecode upper = ( Timecode ) (( InputAction ) this.addressAvailable[this.addressAvailable.Count - 1]).Data;
                if(outputID < lower)
                {
                    this.variableHandle = null;
                    this.idAvailable = this.AddEmulator(0, lower);
                }
                else if(outputID > upper)
                {
                    this.idAvailable = null;
                    this.variableHandle = this.UpdateMenuItem(this.addressAvailable.Count - 1, upper);
                }
                else
                {
                    for(int n = 0; n < this.addressAvailable.Count; ++n)
                    {
                        Timecode data = ( Timecode ) (( InputAction ) this.addressAvailable[n]).Data;
                        // Index n is never 0 here, since the input is at least the first timecode.
                        // When the input equals the last timecode, no entry is greater and both
                        // windows keep their current values.
                        if(data > outputID)
                        {
                            Timecode previous = ( Timecode ) (( InputAction ) this.addressAvailable[n - 1]).Data;
                            this.variableHandle = n != 0 ? this.UpdateMenuItem(n - 1, previous) : null;
                            this.idAvailable = this.AddEmulator(n, data);
                            break;
                        }
                    }
                }
            }
        }

        private ReferenceEventArgsDatabaseEditor.AspectSetDatabaseEditor AddEmulator(
            int outputID,
            Timecode firstLog)
        {
            int j = outputID;
            lock(this.outputID)
            {
                // Walks forward while timecodes equal firstLog. For 10, 20, 20, 30 and start 1,
                // the loop stops at index 3, giving Lower 1, Count 2 and Upper 2.
                for(; j < this.addressAvailable.Count && ( Timecode ) (( InputAction ) this.addressAvailable[j]).Data == firstLog; ++j)
                {
                }
            }
            return new ReferenceEventArgsDatabaseEditor.AspectSetDatabaseEditor(outputID, j - outputID, firstLog);
        }

        private ReferenceEventArgsDatabaseEditor.AspectSetDatabaseEditor UpdateMenuItem(int outputID, Timecode firstLog)
        {
            int j = outputID;
            lock(this.outputID)
            {
                // Walks backward the same way: from index 2 in 10, 20, 20, 30, the loop stops at
                // 0, giving Lower 1 and Count 2.
                for(; j >= 0 && ( Timecode ) (( InputAction ) this.addressAvailable[j]).Data == firstLog; --j)
                {
                }
            }
            return new ReferenceEventArgsDatabaseEditor.AspectSetDatabaseEditor(j + 1, outputID - j, firstLog);
        }

        private static void ReducePlugin(List<TimecodeInputAction> outputID, TimecodeInputEventArgs firstLog)
        {
            if(outputID == null || outputID.Count == 0)
                return;
            // Null entries are skipped, and each remaining action fires with the original input
            // event arguments.
            foreach(InputAction inputAction in outputID.Where<TimecodeInputAction>(action => action != null))
                inputAction.Fire(firstLog);
        }

        /// <summary>
        /// Describes one run of consecutive snapshot entries that share a timecode. Upper is
        /// derived as Lower plus Count minus one, so Lower 3 with Count 2 gives Upper 4.
        /// </summary>
        private class AspectSetDatabaseEditor
        {
            private int outputID;
            private int firstLog;
            private int timerHandle;
            private Timecode namesInstance;

            public AspectSetDatabaseEditor(int outputID, int firstLog, Timecode timerHandle)
            {
                this.Lower = outputID;
                this.Count = firstLog;
                this.Upper = outputID + firstLog - 1;
                this.Data = timerHandle;
            }

            public int Lower
            {
                get
                {
                    return this.outputID;
                }
                private set
                {
                    this.outputID = value;
                }
            }

            public int Upper
            {
                get
                {
                    return this.firstLog;
                }
                private set
                {
                    this.firstLog = value;
                }
            }

            public int Count
            {
                get
                {
                    return this.timerHandle;
                }
                private set
                {
                    this.timerHandle = value;
                }
            }

            public Timecode Data
            {
                get
                {
                    return this.namesInstance;
                }
                private set
                {
                    this.namesInstance = value;
                }
            }
        }

        /// <summary>
        /// Carries the incoming timecode so that its ExtractControl method can serve as the FindAll
        /// predicate selecting actions with an equal timecode.
        /// </summary>
        private sealed class ToolbarEditorDatabaseEditor
        {
            public Timecode outputID;

            public bool ExtractControl(TimecodeInputAction outputID)
            {
                return ( Timecode ) (( InputAction ) outputID).Data == this.outputID;
            }
        }
    }
}
