/*
 * Builds a stem panel view model holding twelve stem detail view models numbered 1 to 12, seven
 * LED switch controls and an integer paging control. The constructor registers all of them as
 * children. Load loads the scoped children under a per-channel root scope, then builds the
 * switches under a StemDetails. scope and the paging control under a StemNavigation. scope.
 * PageToStemNumber moves through the stems by requesting a value on that paging control.
 * OptionalInstancePrefix is read only when Load creates the root scope.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Stem
{
    public class StemVm : SelectablePanelViewModel
    {
        public ObservableCollection<StemDetailsVm> Stems { get; private set; }

        public int StemCount => 12;

        public LedSwitchAssignerControlViewModel SelectGain { get; private set; }
        public LedSwitchAssignerControlViewModel SelectPan { get; private set; }
        public LedSwitchAssignerControlViewModel SelectWidth { get; private set; }
        public LedSwitchAssignerControlViewModel SelectDivergence { get; private set; }
        public LedSwitchAssignerControlViewModel SelectFrontRear { get; private set; }
        public LedSwitchAssignerControlViewModel SelectDepth { get; private set; }
        public LedSwitchAssignerControlViewModel SelectLfeGain { get; private set; }

        public IntAssignerControlViewModel StemPaging { get; private set; }

        public LedSwitchAssignerControlViewModel Lock { get; set; }

        public string OptionalInstancePrefix { get; set; }

        public StemVm()
        {
            AddChildren(Stems = new ObservableCollection<StemDetailsVm>(Enumerable.Range(1, StemCount).Select(n => new StemDetailsVm { Number = n })));

            // Each property is assigned inside the array initializer, so the control kept in the
            // property is the same instance registered as a child; paging starts at value 0.
            AddChildren( new UIFramework.ViewModel[] {
                SelectGain      = new LedSwitchAssignerControlViewModel(),
                SelectPan       = new LedSwitchAssignerControlViewModel(),
                SelectWidth     = new LedSwitchAssignerControlViewModel(),
                SelectDivergence= new LedSwitchAssignerControlViewModel(),
                SelectFrontRear = new LedSwitchAssignerControlViewModel(),
                SelectDepth = new LedSwitchAssignerControlViewModel(),
                SelectLfeGain   = new LedSwitchAssignerControlViewModel(),
                StemPaging      = new IntAssignerControlViewModel(0) } );
        }

        public override void Load()
        {
            base.Load();

            var rootScope = new AssignerScope { Regularity = AssignerRegularity.PerChan, Regular = 1, Index = 0, NamePrefix = OptionalInstancePrefix };
            LoadAllScopedChildren(rootScope);

            // Both scopes derive from the same root, which carries OptionalInstancePrefix.
            var stemDetailsScope = rootScope.Extend("StemDetails.");
            var stemNavigationScope = rootScope.Extend("StemNavigation.");

            // Each control is a dictionary key, so a control listed twice would throw while the
            // dictionary is built; the value is the name the control is built under within the
            // scope.
            stemDetailsScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { SelectGain, "SelectGain" },
                { SelectPan, "SelectPan" },
                { SelectWidth, "SelectWidth" },
                { SelectDivergence, "SelectDivergence" },
                { SelectFrontRear, "SelectFrontRear" },
                { SelectDepth, "SelectDepth" },
                { SelectLfeGain, "SelectLfeGain" },
            });
            stemNavigationScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { StemPaging, "Paging" }
            });
        }

        /// <summary>
        /// The number goes straight to the paging control as a set request, with no check here
        /// against StemCount.
        /// </summary>
        public void PageToStemNumber(int stemNumber)
        {
            StemPaging.RequestSetValue(stemNumber);
        }
    }
}
