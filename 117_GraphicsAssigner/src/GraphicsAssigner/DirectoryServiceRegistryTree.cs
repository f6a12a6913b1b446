using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// A group of LED switches that behave as radio buttons; at most one is on, and by default a
    /// selected button cannot be turned off.
    /// </summary>
    public class DirectoryServiceRegistryTree
    {
        private readonly Dictionary<int, DeploymentScopeRegistryTree> urlList;

        private bool cancelInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryServiceRegistryTree"/> class.
        /// </summary>
        /// <param name="name">
        /// The base name of the functions.
        /// </param>
        /// <param name="numerals">
        /// Number of radiobuttons to generate.
        /// </param>
        /// <param name="version">
        /// Firmware version of the functions.
        /// </param>
        /// <param name="change">
        /// Change number of the functions' category.
        /// </param>
        /// <param name="initialValue">
        /// Initial value of selected item.
        /// </param>
        /// <param name="ledColor">
        /// Color of the ledView for these functions.
        /// </param>
        public DirectoryServiceRegistryTree(string name, int numerals, AssignerRegularity version = AssignerRegularity.General, int change = 0, int? initialValue = null, LedColourType ledColor = LedColourType.Green)
        {
            // Buttons are keyed from 1 to numerals, so an initialValue of 0 or above numerals
            // leaves none selected, and numerals of 0 makes an empty group.
            this.urlList = Enumerable.Range(1, numerals).ToDictionary(
                item => item,
                item => new DeploymentScopeRegistryTree(new FunctionId(name, version, change, item), initialValue.HasValue && initialValue.Value == item, this.UnregisterEditor, ledColor));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryServiceRegistryTree"/> class.
        /// </summary>
        /// <param name="version">
        /// Firmware version of the functions.
        /// </param>
        /// <param name="change">
        /// Change number of the functions' category.
        /// </param>
        /// <param name="number">
        /// Function number to start at.
        /// </param>
        /// <param name="initialValue">
        /// Initial value of selected item.
        /// </param>
        /// <param name="ledColor">
        /// Color of the ledView for these functions.
        /// </param>
        /// <param name="names">
        /// Names for radio buttons.
        /// </param>
        public DirectoryServiceRegistryTree(AssignerRegularity version = AssignerRegularity.General, int change = 0, int number = 0, int? initialValue = null, LedColourType ledColor = LedColourType.Green, params string[] names)
        {
            // Each name keeps its position plus one as its key, and the buttons are given
            // consecutive function numbers from the starting number.
            this.urlList = Enumerable.Range(1, names.Length).ToDictionary(
                item => item,
                item => new DeploymentScopeRegistryTree(new FunctionId(names[item - 1], version, change, number + item - 1), initialValue.HasValue && initialValue.Value == item, this.UnregisterEditor, ledColor));
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow empty selection.
        /// </summary>
        public bool AllowNoSelection
        {
            get { return this.cancelInitialized; }
            set { this.cancelInitialized = value; }
        }

        /// <summary>
        /// Method performed when referenced radiobutton is selected.
        /// </summary>
        /// <param name="checkbox">
        /// Radiobutton changing check-status.
        /// </param>
        /// <param name="newCheck">
        /// The new radiobutton check-status.
        /// </param>
        private void UnregisterEditor(DeploymentScopeRegistryTree checkbox, bool newCheck)
        {
            // Requests that would not change a button are ignored.
            if (checkbox.JoinDiskAndTestStream == newCheck)
            {
                return;
            }

            // Turning off the selected button is refused unless empty selection is allowed.
            if (checkbox.JoinDiskAndTestStream && !this.AllowNoSelection)
            {
                return;
            }

            // All other buttons are cleared before the target is set, so no two buttons are on at
            // the same time.
            foreach (var otherCheckbox in this.urlList.Values.Where(other => !ReferenceEquals(other, checkbox)))
            {
                otherCheckbox.JoinDiskAndTestStream = false;
            }

            checkbox.JoinDiskAndTestStream = newCheck;
        }

        /// <summary>
        /// A single radio button that sends every state change to the group's callback and never
        /// changes its own state on input.
        /// </summary>
        private class DeploymentScopeRegistryTree : AssignerFunction
        {
            private readonly Action<DeploymentScopeRegistryTree, bool> nodeSet;

            public DeploymentScopeRegistryTree(FunctionId functionId, bool initialValue, Action<DeploymentScopeRegistryTree, bool> nodeSet, LedColourType ledColor = LedColourType.Green)
                : base(functionId, DisplayAs.Led, initialValue ? LedValueEventArgs.On : LedValueEventArgs.Off, InputValidity.Range, OutputValidity.Range, DisplayUnits.Unitless, ledColor)
            {
                this.nodeSet = nodeSet;
            }

            private LedValueEventArgs DisposeMenuItemAndTestStream
            {
                // The state is read from the last value sent to the displays, not from a separate
                // field.
                get { return this.LastDisplayedValue as LedValueEventArgs; }
            }

            public bool JoinDiskAndTestStream
            {
                // This needs the base to keep a last displayed LED value; it was seeded in the
                // constructor.
                get { return this.DisposeMenuItemAndTestStream.LedStatus == LedStatus.On; }

                set
                {
                    var newState = value ? LedStatus.On : LedStatus.Off;

                    if (this.DisposeMenuItemAndTestStream.LedStatus == newState)
                    {
                        // Nothing to do.
                        return;
                    }

                    this.SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }

            /// <summary>
            /// Input handling method.
            /// </summary>
            /// <param name="e">
            /// Event arguments containing input.
            /// </param>
            protected override void Input(ValueEventArgs e)
            {
                var inputAsSwitch = e as SwitchValueEventArgs;

                if (inputAsSwitch == null)
                {
                    return;
                }

                switch (inputAsSwitch.SwitchValue)
                {
                    case SwitchEventType.Two:
                    {
                        // A press asks the group for the opposite state; the group may still
                        // refuse to clear the selected button.
                        this.nodeSet(this, !this.JoinDiskAndTestStream);
                        break;
                    }

                    case SwitchEventType.Four:
                    {
                        // A press asks for on only when the button is off, so repeats do not reach
                        // the group.
                        if (!this.JoinDiskAndTestStream)
                        {
                            this.nodeSet(this, true);
                        }

                        break;
                    }

                    case SwitchEventType.Five:
                    {
                        // A release asks for off; the group honours it only when empty selection
                        // is allowed.
                        if (this.JoinDiskAndTestStream)
                        {
                            this.nodeSet(this, false);
                        }

                        break;
                    }
                }
            }
        }
    }
}
