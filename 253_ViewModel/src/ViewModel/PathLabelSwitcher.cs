/*
 * Keeps the latest display label for each path, keyed by regularity and index, and announces
 * changes through PathLabelChanged. BuildAssignerControls may run only once. For every index of
 * each given regularity, it creates an event assigner control, hooks its DisplayChanged event and
 * registers the control with the shared assigner. When a control's display changes, the handler
 * stores the new text under the sender's Regularity and Regular and then raises PathLabelChanged
 * outside the lock. Reads use the same lock as writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    sealed class PathLabelSwitcher
    {
        private const string LabelControlName = "PathLabel";
        private const string LabelAssignerControlName = "PathLabelControl";
        private const AssignerFunctionLocation Location = AssignerFunctionLocation.SoftKey;

        private readonly Dictionary
            <Tuple<AssignerRegularity, int>, string> _pathLabels = new
                Dictionary<Tuple<AssignerRegularity, int>, string>();

        /// <summary>
        /// Set only after the loop completes, so a second call to BuildAssignerControls throws
        /// instead of registering the controls again.
        /// </summary>
        private bool _configured;

        public void BuildAssignerControls(IEnumerable
            <AssignerRegularity> regularities)
        {
            if (_configured)
                throw new InvalidOperationException
                    ("Assigner controls already built");

            foreach (AssignerRegularity regularity in regularities)
            {
                // Both bounds are inclusive. For example, a regularity with Min 1 and Max 4 yields
                // four controls, for indices 1 to 4.
                for (int i = regularity.Min();
                    i <= regularity.Max(); i++)
                {
                    var assignerControl = new
                        PRIRORA.AssignerLib.EventAssignerControl(LabelAssignerControlName, regularity, i);

                    assignerControl.DisplayChanged += assignerControl_DisplayChanged;

                    var assignerControlId = new
                        FunctionId(LabelControlName, regularity, i);

                    PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(
                        assignerControl, assignerControlId, Location);
                }
            }

            _configured = true;
        }

        public event EventHandler<PathSpecifierEventArgs> PathLabelChanged;

        public Dictionary<Tuple<AssignerRegularity, int>, string> AllLabels
        {
            get
            {
                // The copy is made under the lock, so the caller gets a snapshot that later
                // SetLabel calls will not change.
                lock(_pathLabels)
                {
                    var labelCopy = new Dictionary<Tuple<AssignerRegularity, int>, string>
                    (_pathLabels);

                    return labelCopy;
                }
            }
        }

        public string GetLabel(
            AssignerRegularity regularity, int index)
        {
            var target = Tuple.Create(regularity, index);
            string result;

            lock (_pathLabels)
            {
                // Yields null when no label has been stored for that regularity and index pair.
                result = _pathLabels.TryGetValue(target, out result) ? result : null;
            }

            return result;
        }

        private void SetLabel(
            AssignerRegularity regularity, int index, string label)
        {
            var search = Tuple.Create(regularity, index);
            lock (_pathLabels)
            {
                _pathLabels[search] = label;
            }

            // Raised after the lock is released, so handlers that call GetLabel or AllLabels run
            // without it being held.
            OnPathLabelChanged(new PathSpecifierEventArgs(
                regularity, index));
        }

        void assignerControl_DisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // This is a direct cast, so event args of any other type throw InvalidCastException
            // here.
            PRIRORA.NetworkTypes.NameValueEventArgs DisplayTarget = (PRIRORA.NetworkTypes.NameValueEventArgs)e;
            string Label =  DisplayTarget.ToDisplayString();

            PRIRORA.AssignerLib.AssignableControl receiver = (PRIRORA.AssignerLib.AssignableControl)sender;
            SetLabel(receiver.Regularity, receiver.Regular, Label);
        }

        private void OnPathLabelChanged(PathSpecifierEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a subscriber detaches between them.
            var handler = PathLabelChanged;
            if (handler == null)
                return;

            handler(this, e);
        }
    }
}
