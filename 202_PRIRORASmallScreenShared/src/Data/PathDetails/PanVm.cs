/*
 * Builds the model for a pan panel from a panel-select switch, a panner display, a theta-pan model
 * and a set of label displays plus the theta-pan mode switch. The theta-pan model reads the
 * panner's GraphHeight and GraphBottomTop values when it is built. The labels and the mode switch
 * are named once, as property expressions in a shared list. The constructor uses that list to
 * create their instances and add them as children. Load uses the same list to bind them to
 * assigner controls inside a per-console scope.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.ThetaPan;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Helpers;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class PanVm : SelectablePanelViewModel
    {
        #region Public Properties

        public LedSwitchAssignerControlViewModel PanelSelect { get; }
        public PannerVm PanDisplay { get; }

        public ThetaPanViewModel ThetaPan { get; }
        public LedSwitchAssignerControlViewModel ThetaPanMode { get; private set; }

        public LabelDisplayViewModel LeftRightLabel { get; private set; }
        public LabelDisplayViewModel WidthLabel { get; private set; }
        public LabelDisplayViewModel DivergenceLabel { get; private set; }
        public LabelDisplayViewModel FrontRearLabel { get; private set; }
        public LabelDisplayViewModel DepthLabel { get; private set; }
        public LabelDisplayViewModel FrontRearDivergenceLabel { get; private set; }
        public LabelDisplayViewModel LfeGainLabel { get; private set; }
        public LabelDisplayViewModel BottomTopLabel { get; private set; }
        public LabelDisplayViewModel HeightLabel { get; private set; }

        /// <summary>
        /// Optional prefix string for cpp instance and tag variables
        /// </summary>
        public string OptionalInstancePrefix { get; set; }

        #endregion Public Properties

        /// <summary>
        /// The same list feeds both helper calls, so a label property left out of it is neither
        /// created in the constructor nor bound in Load.
        /// </summary>
        private readonly List<Expression<Func<IBuildsAssignerControl>>> _labelExprs;

        #region Constructors

        public PanVm( string prefix = "Pan." )
        {
            _labelExprs = new List<Expression<Func<IBuildsAssignerControl>>>() {
                ( () => LeftRightLabel ),
                ( () => WidthLabel ),
                ( () => DivergenceLabel ),
                ( () => FrontRearLabel ),
                ( () => DepthLabel ),
                ( () => FrontRearDivergenceLabel ),
                ( () => LfeGainLabel ),
                ( () => BottomTopLabel ),
                ( () => HeightLabel ),
                ( () => ThetaPanMode )
            };

            // PanelSelect is assigned inside the initializer and registered under the
            // "PanSelected" key.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "PanSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };

            // C# evaluates arguments left to right, so PanDisplay is assigned before ThetaPan's
            // constructor reads PanDisplay.GraphHeight and PanDisplay.GraphBottomTop. Swapping the
            // two arguments would read a null PanDisplay.
            AddChildren( PanDisplay = new PannerVm( false ), ThetaPan = new ThetaPanViewModel( true, true, PanDisplay.GraphHeight, PanDisplay.GraphBottomTop ) );
            AddChildren( VmHelpers.BuildListOfNewInstances( _labelExprs ) );
        }

        public override void Load()
        {
            base.Load();
            // A null OptionalInstancePrefix concatenates as empty, which gives the prefix "Pan.".
            // A prefix of "Left." gives "Left.Pan.".
            using ( var _ = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = OptionalInstancePrefix + "Pan."
            } )
            {
                // Label controls are built from the expression list before the scoped children are
                // loaded.
                _.BuildAssignerControls( VmHelpers.BuildVMsAndControlsDictionary( _labelExprs, "" ) );
                LoadAllScopedChildren( _ );
            }
        }

        #endregion Constructors
    }
}
