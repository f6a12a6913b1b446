using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Provides a LED to indicate whether the user has selected a fader path. 
    /// If this LED is ON, any fader paths brought up on the local panel
    /// can then have their selection status toggled by a response to the 'Selected' assigner value 
    /// </summary>
    public class SelectFocusFaderPathFunction : AssignerFunction
    {
        private int _selectedFaderPathRegular;
        private AssignerRegularity _selectedFaderPathRegularity;

        /// <summary>
        /// The helper control listens to the networked system-wide "FocusFaderPath" function, so
        /// every panel learns the same focus path; this function's own LED is not driven from here.
        /// </summary>
        public SelectFocusFaderPathFunction(string name, AssignerRegularity regularity, int regular, int index = 0)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch)
        {
            EventAssignerControl aec = new EventAssignerControl("SelectFocusFaderPathFn.Helper", regularity, regular, index);
            aec.DisplayChanged += OnFocusFaderPathChanged;
            Assigner.TheAssigner.AssignById(aec, new NetworkFunctionId("FocusFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.UseFunctionAtControlLocation));
        }

        /// <summary>
        /// A selected fader path has been sent to us - note its regularity and regular number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFocusFaderPathChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regKindEvent = e as RegularityRegularValueEventArgs;
            if (regKindEvent == null)
            {
                return;
            }
            // Regular is stored before regularity, and Input reads both without a lock, so a
            // toggle racing this update can pair the new regularity with the old regular.
            _selectedFaderPathRegular = regKindEvent.Regular;
            _selectedFaderPathRegularity = regKindEvent.Regularity;
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sve = e as SwitchValueEventArgs;
            // Only a toggle press acts, and only once a focus path has arrived; before that the
            // regularity field holds its default value, which Input treats as "nothing to select"
            // only if that default is Unknown.
            if (sve == null || sve.SwitchValue != SwitchEventType.Press || _selectedFaderPathRegularity == AssignerRegularity.NotSet)
            {
                return;
            }

            // Always passes true, so a press selects the focus path rather than flipping its
            // current state.
            MasterSelectedPathBlock.GetBlock().GetIsSelectedFunction(_selectedFaderPathRegularity, _selectedFaderPathRegular).InputSelect(true);
        }
    }
}
