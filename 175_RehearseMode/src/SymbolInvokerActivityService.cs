using System.Collections.Generic;
using System.Linq;
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Represents an OutMap Path source element, i.e. an element that generally represents a send within OutMap Path.
    /// </summary>
    internal sealed class SymbolInvokerActivityService
    {
        /// <summary>
        /// The name of the function that drives paths within OutMap Path.
        /// </summary>
        public const string categoryHeader = "RecordReturnIn";

        /// <summary>
        /// All OutMap Path source elements that exist.
        /// </summary>
        private static readonly SymbolInvokerActivityService[] AllPathSources;

        /// <summary>
        /// The number of the source element.
        /// </summary>
        private readonly int _number;

        /// <summary>
        /// The Assigner element that drives paths within OutMap Path.
        /// </summary>
        private readonly EventAssignerControl _assignerControl;

        /// <summary>
        /// The currently assigned path id.
        /// </summary>
        private PathId _pathId;

        /// <summary>
        /// Synchronizes access to assignments.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Builds one element for every number from Min to Max inclusive. For example, Min 1 and
        /// Max 256 gives 256 elements numbered 1 to 256, and the array index is the number minus
        /// Min.
        /// </summary>
        static SymbolInvokerActivityService()
        {
            var min = AssignerRegularityHelper.Min(AssignerRegularity.OutMapPathSource);
            var j = AssignerRegularityHelper.Max(AssignerRegularity.OutMapPathSource) - min + 1;
            AllPathSources = Enumerable.Range(min, j).Select(i => new SymbolInvokerActivityService(i)).ToArray();
        }

        private SymbolInvokerActivityService(int value)
        {
            this._number = value;
            // The element's own number is passed as its control index, so each element drives its
            // own slot within the function.
            this._assignerControl = new EventAssignerControl(categoryHeader, AssignerRegularity.OutMapPathSource, this.EnableTeltanex, 0);

            // At construction no path id is set yet, so this always assigns the control to no
            // function.
            this.UpdateAssignment();
        }

        /// <summary>
        /// Gets the number of OutMap Path source elements that exist.
        /// </summary>
        public static uint IncreaseWindow
        {
            get { return (uint) AllPathSources.Length; }
        }

        /// <summary>
        /// Gets the OutMap Path source elements that exist.
        /// </summary>
        public static IEnumerable<SymbolInvokerActivityService> InsertTeltanex
        {
            get { return AllPathSources; }
        }

        /// <summary>
        /// Gets the number of the Path source element.
        /// </summary>
        public int EnableTeltanex
        {
            get { return this._number; }
        }

        /// <summary>
        /// Gets or sets the currently assigned path component pair.
        /// </summary>
        public ConnectionCollectionActivityService PathSendReturnComponentPair { get; private set; }

        /// <summary>
        /// Assigns a path.
        /// </summary>
        public void FormatXmlFile(PathId pathId, ConnectionCollectionActivityService pathIO)
        {
            BitmapStreamActivityService args;
            lock (this._syncRoot)
            {
                // Reassigning the same pair does nothing and raises no event. Assigning null when
                // nothing is assigned also passes this check and raises an event with both values
                // null.
                if (this.PathSendReturnComponentPair != null && this.PathSendReturnComponentPair.Equals(pathIO))
                    return;  // already assigned

                // The path id is stored before UpdateAssignment runs because that method reads it.
                this._pathId = pathId;
                args = new BitmapStreamActivityService { OldPathIO = this.PathSendReturnComponentPair, NewPathIO = pathIO };
                this.PathSendReturnComponentPair = pathIO;
                // The assigner call is made while the lock is held, so concurrent assignments
                // reach the assigner in the same order as the stored state changes.
                this.UpdateAssignment();
            }

            // Notify outside the synchronization context.
            this.OnPathChanged(args);
        }

        /// <summary>
        /// Assigns the element to the function of the current path id, or to no function.
        /// </summary>
        private void UpdateAssignment()
        {
            // With the option off, or before any path id is assigned, the control is given to no
            // function.
            if (Options.Options.RecorderRehearseModeDrivesPathInput && this._pathId != null)
            {
                var pathFunctionId = this._pathId.BuildFunctionId();
                Assigner.TheAssigner.AssignById(this._assignerControl, pathFunctionId, pathFunctionId.Location);
            }
            else { Assigner.TheAssigner.Assign(this._assignerControl, Assigner.TheAssigner.NoFunction); }
        }

        /// <summary>
        /// Sends a value event to the element.
        /// </summary>
        public void CloneWindow(SwitchValueEventArgs value)
        {
            this._assignerControl.Send(value);
        }

        /// <summary>
        /// Raised after a path assignment changes, with the old and new path pairs. It is raised
        /// outside the lock, so handlers may call back into this element without deadlocking.
        /// </summary>
        public event EventHandler<BitmapStreamActivityService> optionsInstance;

        private void OnPathChanged(BitmapStreamActivityService args)
        {
            var handler = this.optionsInstance;
            if (handler != null)
                handler(this, args);
        }
    }
}
