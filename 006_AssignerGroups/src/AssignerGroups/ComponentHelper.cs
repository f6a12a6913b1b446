using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Assigner Control that swaps function groups when its LED switches on
    /// </summary>
    internal class ComponentHelper : AssignerControl
    {
        /// <summary>
        /// Reference to the LED driven group swapper
        /// </summary>
        private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;

        /// <summary>
        /// Reference to the Prepare event arguements
        /// </summary>
        private PrepareEventArgs prepareEventArgs;

        /// <summary>
        /// Track the state of the led
        /// </summary>
        private bool ledIsOn;

        /// <summary>
        /// Reference to the GroupSwapper
        /// </summary>
        private FunctionGroupSwapper functionGroupSwapper;

        /// <summary>
        /// Initializes a new instance of the ComponentHelper class
        /// </summary>
        /// <param name="name">The name of this module</param>
        /// <param name="regularity">The assigner's regularity</param>
        /// <param name="controlId">The assigner's control ID</param>
        /// <param name="functionId">The assigner's function ID</param>
        /// <param name="groupSwapper">The LED driven group swapper</param>
        public ComponentHelper( string name, AssignerRegularity regularity, int controlId, int functionId,
            LedDrivenGroupSwapper groupSwapper ) : base( name, regularity, controlId, functionId )
        {
            // Each instance owns its own FunctionGroupSwapper, created once here; the setter is
            // private so it is never replaced from outside.
            this.FunctionGroupSwapper = new FunctionGroupSwapper();
            this.ledDrivenGroupSwapper = groupSwapper;
        }

        /// <summary>
        /// Gets the LED's current state
        /// </summary>
        public bool LedIsOn
        {
            get
            {
                return this.ledIsOn;
            }

            private set
            {
                this.ledIsOn = value;
            }
        }

        /// <summary>
        /// Gets the swapper that should be designated
        /// </summary>
        public FunctionGroupSwapper FunctionGroupSwapper
        {
            get
            {
                return this.functionGroupSwapper;
            }

            private set 
            {
                functionGroupSwapper = value;
            }
        }

        /// <summary>
        /// Activates on a display command, parses for LED command and makes assignment
        /// </summary>
        /// <param name="e">Value event arguments</param>
        public override void Display( ValueEventArgs e )
        {
            // Read once into a local so the null check and the OutputValid check use the same
            // object even if Prepare replaces the field meanwhile.
            PrepareEventArgs myEventReceivedArgs = this.prepareEventArgs;
            // LED changes are acted on only after a Prepare has arrived and enabled target
            // updates; before any Prepare, Display does nothing.
            if ( myEventReceivedArgs != null && myEventReceivedArgs.OutputValid == OutputValidity.TargetUpdatesEnabled )
            {
                LedValueEventArgs myLedEventArgs = e as LedValueEventArgs;
                // Display values other than LED values are ignored.
                if ( myLedEventArgs != null )
                {
                    SetLedState(myLedEventArgs.LedStatus == LedStatus.On);
                }
            }
        }

        /// <summary>
        /// Activates on a prepare command, parses for LED command and makes assignment
        /// </summary>
        /// <param name="e">The prepare event arguments</param>
        public override void Prepare( PrepareEventArgs e )
        {
            this.prepareEventArgs = e;

            // When target updates are disabled the LED is treated as off, so a lit LED runs the
            // switch-off handling even though no Display reported it.
            if ( this.prepareEventArgs.OutputValid != OutputValidity.TargetUpdatesEnabled )
            {
                SetLedState(false);
            }
        }

        /// <summary>
        /// Makes assignment depending on state of LED
        /// </summary>
        /// <param name="ledOn">boolean to check if LED is on</param>
        private void SetLedState( bool ledOn )
        {
            // Acts only on a change of state, so repeated On or Off reports do not swap or switch
            // off again.
            if ( this.LedIsOn != ledOn )
            {
                this.LedIsOn = ledOn;

                // Only the switch to on swaps groups; the switch to off goes to the shared LED
                // driven swapper instead.
                if ( this.LedIsOn )
                {
                    this.FunctionGroupSwapper.Swap();
                }
                else
                {
                    SwitchLedOff();
                }
            }
        }

        /// <summary>
        /// Call method to turn off LED
        /// </summary>
        private void SwitchLedOff()
        {
            this.ledDrivenGroupSwapper.HandleLedSwitchOff();
        }
    }
}
