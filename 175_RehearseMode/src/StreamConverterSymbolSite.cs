/*
 * Holds one object for each record-return stream number, created once by the static constructor,
 * with each object owning an assigner control for its stream. ProcessDrive records which path and
 * component pair a module serves, re-points its assigner control at that path's function, and
 * raises rootCategory with the old and new pair. The assignment follows the path only when the
 * RecorderRehearseModeDrivesPathInput option is set and a path has been given. Otherwise the
 * control is assigned no function, as it is at construction.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.RehearseMode;

    internal sealed class StreamConverterSymbolSite
    {
        public const string activeSession = "RecordReturnIn";
        private static readonly StreamConverterSymbolSite[] modules;
        private readonly object syncRoot = new object();
        private readonly int moduleNumber;
        private readonly EventAssignerControl assignerControl;
        private PathId firstPath;
        private StreamHelperSymbolSite pathSendReturnComponentPair;
        static StreamConverterSymbolSite()
        {
            // Example: if the regularity range ran from 5 to 8, modulesCount would be 4 and the
            // modules would be numbered 5, 6, 7 and 8. The private constructor keeps these the
            // only instances.
            int streamIndex = AssignerRegularityHelper.Min(AssignerRegularity.RecordReturnInData0);
            int modulesCount = AssignerRegularityHelper.Max(AssignerRegularity.RecordReturnInData0) - streamIndex + 1;

            modules = Enumerable.Range(streamIndex, modulesCount).Select(number => new StreamConverterSymbolSite(number)).ToArray();
        }

        private StreamConverterSymbolSite(int moduleNumber)
        {
            this.moduleNumber = moduleNumber;
            this.assignerControl = new EventAssignerControl(
                StreamConverterSymbolSite.activeSession,
                AssignerRegularity.RecordReturnInData0,
                this.ConnectPane,
                0);
            this.UpdateAssignment();
        }

        /// <summary>
        /// Gets the number of RecordReturnInModules.
        /// </summary>
        public static uint UncheckAssembly => (uint) modules.Length;
        /// <summary>
        /// Gets RecordReturnInModules.
        /// </summary>
        public static IEnumerable<StreamConverterSymbolSite> IncreaseSolution => modules;

        /// <summary>
        /// Gets the module number.
        /// </summary>
        public int ConnectPane => this.moduleNumber;

        /// <summary>
        /// Gets the StreamHelperSymboSite which this RecordReturnInModule contributes pathway to.
        /// </summary>
        public StreamHelperSymbolSite PathSendReturnComponentPair
        {
            get
            {
                return this.pathSendReturnComponentPair;
            }

            private set
            {
                this.pathSendReturnComponentPair = value;
            }
        }

        /// <summary>
        /// Dynamic path config.
        /// </summary>
        public void ProcessDrive(PathId pathId, StreamHelperSymbolSite pathIO)
        {
            ActionQueueSymbolSite pathChangedEventArgs;

            lock (this.syncRoot)
            {
                // Repeating the current pair changes nothing and raises no event. A null pair is
                // not short-circuited, so passing null twice raises the event each time.
                if (this.PathSendReturnComponentPair != null && this.PathSendReturnComponentPair.Equals(pathIO))
                {
                    return;
                }

                // The path is stored before UpdateAssignment, so the new function id is built from
                // it.
                this.firstPath = pathId;

                pathChangedEventArgs = new ActionQueueSymbolSite
                {
                    OldPathIO = this.PathSendReturnComponentPair,
                    NewPathIO = pathIO
                };

                this.PathSendReturnComponentPair = pathIO;

                this.UpdateAssignment();
            }

            // Raised after the lock is released, so handlers run without syncRoot held.
            this.OnPathChanged(pathChangedEventArgs);
        }

        private void UpdateAssignment()
        {
            // firstPath is replaced by every accepted ProcessDrive call, including one with a null
            // pair, so the assignment follows the last path given.
            if (Options.Options.RecorderRehearseModeDrivesPathInput && this.firstPath != null)
            {
                NetworkFunctionId functionId = this.firstPath.BuildFunctionId();
                Assigner.TheAssigner.AssignById(this.assignerControl, functionId, functionId.Location);
            }
            else
            {
                Assigner.TheAssigner.Assign(this.assignerControl, Assigner.TheAssigner.NoFunction);
            }
        }

        public void UnregisterXmlFile(SwitchValueEventArgs value)
        {
            this.assignerControl.Send(value);
        }

        public event EventHandler<ActionQueueSymbolSite> rootCategory;
        private void OnPathChanged(ActionQueueSymbolSite e)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler unsubscribes in between.
            EventHandler<ActionQueueSymbolSite> handler = this.rootCategory;
            handler?.Invoke(this, e);
        }
    }
}
