using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Register of GroupSelectionFunctions of which only one is switched on at a time.
    /// </summary>
    public class DialogTable
    {
        /// <summary>
        /// May stay null; callers must check before use.
        /// </summary>
        private ToolbarSettings _selectOnSwitchOffFunction;
        private readonly List<ToolbarSettings> _selectionFunctions = new List<ToolbarSettings>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogTable"/> class.
        /// </summary>
        public DialogTable()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="ToolbarSettings"/> to activate when a selected function is switched off.
        /// </summary>
        internal ToolbarSettings SelectOnSwitchOffFunction
        {
            get { return _selectOnSwitchOffFunction; }
            set { _selectOnSwitchOffFunction = value; }
        }

        /// <summary>
        /// Registers a <see cref="ToolbarSettings"/>.
        /// </summary>
        /// <param name="selectionFunction">GroupSelectionFunction to register.</param>
        public void SearchPartition(ToolbarSettings selectionFunction)
        {
            this._selectionFunctions.Add(selectionFunction);
        }

        /// <summary>
        /// Called by a GroupSelectionFunction on activation to switch off all other registered GroupSelectionFunctions.
        /// </summary>
        /// <param name="selectionFunction">GroupSelectionFunction which has been activated.</param>
        public void DeployIcon(ToolbarSettings selectionFunction)
        {
            // Compared by reference, so only the activating instance is skipped; any other
            // registered instance, even one equal to it, is switched off.
            var unchoosenSelectionFunctionsToSwitchOff =
                this._selectionFunctions.Where(switchMachine => !ReferenceEquals(switchMachine, selectionFunction));
            foreach (var switchMachine in unchoosenSelectionFunctionsToSwitchOff)
            {
                // Called for every other member whether lit or not; InsertComponent itself ignores
                // those already off.
                switchMachine.InsertComponent();
            }
        }
    }
}
