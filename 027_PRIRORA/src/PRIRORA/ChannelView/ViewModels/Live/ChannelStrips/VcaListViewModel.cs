/*
 * Builds a view model for a VCA list strip out of three LED assigner controls and six titled
 * groups of assigned paths, all registered as children when it is constructed. LoadInScope binds
 * the three LED controls to fixed names in an assigner scope and hands each group a scope extended
 * by its own prefix. A double-touch detector, created alongside the children and exposed as a
 * property, turns a double touch-up into a press on the expansion toggle.
 */
#region Using Directives

using System.Collections.Generic;
using PRIRORA.GUIUtils;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using ChannelView.ViewModels.Live.Common;

#endregion

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class VcaListViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// One trace source is shared by every instance; it is passed to the double-touch detector
        /// in the constructor.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("VcaListViewModel");
        private readonly DeriveIfDoubleTouchUpFromTouchUp mDeriveIfDoubleTouchUpFromTouchUp;
        private readonly LedSwitchAssignerControlViewModel mVcaListVisibilityViewModel;
        private readonly LedSwitchAssignerControlViewModel mToggleExpansionViewModel;
        private readonly LedAssignerControlViewModel mVcaAutoExpandViewModel;
        private readonly AssignedPathRegularsWithTitleViewModel mVcaChannelAssignedItemsViewModel;
        private readonly AssignedPathRegularsWithTitleViewModel mVcaStemAssignedItemsViewModel;
        private readonly AssignedPathRegularsWithTitleViewModel mVcaAuxAssignedItemsViewModel;
        private readonly AssignedPathRegularsWithTitleViewModel mVcaMasterAssignedItemsViewModel;
        private readonly AssignedPathRegularsWithTitleViewModel mVcaTalkbackAssignedItemsViewModel;
        private readonly AssignedPathRegularsWithTitleViewModel mVcaMatrixChannelAssignedItemsViewModel;

        public VcaListViewModel()
        {
            // Each field is assigned inside the array initializer, so every child is stored and
            // registered in one step, in the order listed. Channel, Stem, Aux and Master groups
            // get true as the second argument, while Talkback and Matrix Channel get false.
            AddChildren(new UIFramework.ViewModel[]
            {
                mVcaListVisibilityViewModel = new LedSwitchAssignerControlViewModel(),
                mToggleExpansionViewModel = new LedSwitchAssignerControlViewModel(),
                mVcaAutoExpandViewModel = new LedAssignerControlViewModel(),
                mVcaChannelAssignedItemsViewModel = new AssignedPathRegularsWithTitleViewModel("Channel", true),
                mVcaStemAssignedItemsViewModel = new AssignedPathRegularsWithTitleViewModel("Stem", true),
                mVcaAuxAssignedItemsViewModel = new AssignedPathRegularsWithTitleViewModel("Aux", true),
                mVcaMasterAssignedItemsViewModel = new AssignedPathRegularsWithTitleViewModel("Master", true),
                mVcaTalkbackAssignedItemsViewModel = new AssignedPathRegularsWithTitleViewModel("Talkback", false),
                mVcaMatrixChannelAssignedItemsViewModel = new AssignedPathRegularsWithTitleViewModel("Matrix Channel", false)
            });
            // The detector calls DeployEditorAndAddCommand when it reports a double touch-up,
            // which in turn only presses ToggleExpansion.
            mDeriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(Severity)
            {
                ActionToPerformOnDoubleTouchUp = DeployEditorAndAddCommand,
            };
        }

        /// <summary>
        /// Returns the single detector instance built in the constructor, never a new one.
        /// </summary>
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get
            {
                return mDeriveIfDoubleTouchUpFromTouchUp;
            }
        }

        public LedSwitchAssignerControlViewModel VcaListVisibility
        {
            get { return mVcaListVisibilityViewModel; }
        }

        public LedSwitchAssignerControlViewModel ToggleExpansion
        {
            get { return mToggleExpansionViewModel; }
        }

        public LedAssignerControlViewModel VcaAutoExpand
        {
            get { return mVcaAutoExpandViewModel; }
        }

        public AssignedPathRegularsWithTitleViewModel VcaChannelAssignedItems
        {
            get { return mVcaChannelAssignedItemsViewModel; }
        }

        public AssignedPathRegularsWithTitleViewModel VcaStemAssignedItems
        {
            get { return mVcaStemAssignedItemsViewModel; }
        }

        public AssignedPathRegularsWithTitleViewModel VcaAuxAssignedItems
        {
            get { return mVcaAuxAssignedItemsViewModel; }
        }

        public AssignedPathRegularsWithTitleViewModel VcaMasterAssignedItems
        {
            get { return mVcaMasterAssignedItemsViewModel; }
        }

        public AssignedPathRegularsWithTitleViewModel VcaTalkbackAssignedItems
        {
            get { return mVcaTalkbackAssignedItemsViewModel; }
        }

        public AssignedPathRegularsWithTitleViewModel VcaMatrixChannelAssignedItems
        {
            get { return mVcaMatrixChannelAssignedItemsViewModel; }
        }

        #region ILoadsInAssignerScope Members

        /// <summary>
        /// Needs the constructor's children to exist, since it reads every property. The six groups
        /// share one type, so each gets a scope extended by its property name plus a trailing dot
        /// to keep their entries apart; for example, the Stem group loads under the scope extended
        /// by "VcaStemAssignedItems.".
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The three LED controls are keyed by their instances, which are distinct objects, so
            // the dictionary initializer cannot hit a duplicate key; the string values are the
            // names they are built under.
            assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>()
                    {
                        {VcaListVisibility, "VcaListVisibility"},
                        {ToggleExpansion, "ToggleExpansion"},
                        {VcaAutoExpand, "VcaAutoExpand"},
                    });

            // Groups are loaded one after another in the same order they were added as children.
            VcaChannelAssignedItems.LoadInScope(assignerScope.Extend("VcaChannelAssignedItems."));
            VcaStemAssignedItems.LoadInScope(assignerScope.Extend("VcaStemAssignedItems."));
            VcaAuxAssignedItems.LoadInScope(assignerScope.Extend("VcaAuxAssignedItems."));
            VcaMasterAssignedItems.LoadInScope(assignerScope.Extend("VcaMasterAssignedItems."));
            VcaTalkbackAssignedItems.LoadInScope(assignerScope.Extend("VcaTalkbackAssignedItems."));
            VcaMatrixChannelAssignedItems.LoadInScope(assignerScope.Extend("VcaMatrixChannelAssignedItems."));
        }

        #endregion

        /// <summary>
        /// Reached only through the detector's double touch-up action; despite its name it opens no
        /// editor here and just sends a single press to the expansion toggle.
        /// </summary>
        private void DeployEditorAndAddCommand()
        {
            ToggleExpansion.SendPress();
        }
    }
}
