/*
 * Drives a selectable aux panel with twelve aux detail entries, seven parameter-select switches
 * and an aux paging value. The panel-select switch is registered in SelectableViewControls under
 * "AuxSelected". Load opens one per-console assigner scope, prefixed by OptionalInstancePrefix.
 * Within it, scoped children load first, then the select switches are built under "AuxDetails."
 * and the paging value under "AuxNavigation.Paging". PageToAuxNumber moves the page through that
 * paging control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails.BusPaths;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class AuxVm : SelectablePanelViewModel
    {
        public AuxVm()
        {
            // PanelSelect is created inside the dictionary initializer, so it exists only through
            // this entry and is not added with AddChildren below.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "AuxSelected", PanelSelect = new LedSwitchAssignerControlViewModel() }
            };

            // AuxCount is read here in the constructor, so the entries are numbered 1 to 12, not 0
            // to 11.
            AddChildren(Auxes = new ObservableCollection<AuxDetailsVm>(Enumerable.Range(1, AuxCount)
                .Select(nameToken => new AuxDetailsVm { Number = nameToken })));
            AddChildren(
                SelectGain = new LedSwitchAssignerControlViewModel(),
                SelectPan = new LedSwitchAssignerControlViewModel(),
                SelectWidth = new LedSwitchAssignerControlViewModel(),
                SelectDivergence = new LedSwitchAssignerControlViewModel(),
                SelectFrontRear = new LedSwitchAssignerControlViewModel(),
                SelectDepth = new LedSwitchAssignerControlViewModel(),
                SelectLfeGain = new LedSwitchAssignerControlViewModel(),
                AuxPaging = new IntAssignerControlViewModel(initValue: 0)
            );
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }
        public ObservableCollection<AuxDetailsVm> Auxes { get; private set; }

        public int AuxCount => 12;

        public LedSwitchAssignerControlViewModel SelectGain { get; private set; }

        public LedSwitchAssignerControlViewModel SelectPan { get; private set; }

        public LedSwitchAssignerControlViewModel SelectWidth { get; private set; }

        public LedSwitchAssignerControlViewModel SelectDivergence { get; private set; }

        public LedSwitchAssignerControlViewModel SelectFrontRear { get; private set; }

        public LedSwitchAssignerControlViewModel SelectDepth { get; private set; }

        public LedSwitchAssignerControlViewModel SelectLfeGain { get; private set; }

        public IntAssignerControlViewModel AuxPaging { get; private set; }

        public LedSwitchAssignerControlViewModel Lock { get; set; }

        /// <summary>
        /// This prefix is read only when Load builds its scope, so it must be set before Load runs
        /// for it to take effect.
        /// </summary>
        public string OptionalInstancePrefix { get; set; }

        public override void Load()
        {
            base.Load();

            // The scope is disposed when the block ends, so every control must be built inside it.
            using (AssignerScope assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = OptionalInstancePrefix
            })
            {
                // Scoped children are loaded before the switches below are built, all under the
                // same scope and prefix.
                LoadAllScopedChildren(assignerScope);
                // The trailing dot in the extension separates the group from the control name,
                // giving names such as "AuxDetails.SelectGain".
                assignerScope.Extend("AuxDetails.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SelectGain, "SelectGain" },
                    { SelectPan, "SelectPan" },
                    { SelectWidth, "SelectWidth" },
                    { SelectDivergence, "SelectDivergence" },
                    { SelectFrontRear, "SelectFrontRear" },
                    { SelectDepth, "SelectDepth" },
                    { SelectLfeGain, "SelectLfeGain" }
                });
                assignerScope.Extend("AuxNavigation.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { AuxPaging, "Paging" }
                });
            }
        }

        /// <summary>
        /// The number is passed through unchecked; the aux entries themselves are numbered 1 to
        /// AuxCount.
        /// </summary>
        public void PageToAuxNumber(int auxNumber)
        {
            AuxPaging.RequestSetValue(auxNumber);
        }
    }
}
