/*
 * Pairs a real-valued assigner control with a label display and acts as one buildable assigner
 * control. Building it extends the scope by the given control name and builds the two children
 * under it with the suffixes ".Real" and ".Label". Destroying it tears them down in that same
 * order.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data
{
    public class RealAndLabelViewModel : ContainerViewModel, IBuildsAssignerControl
    {
        public RealAndLabelViewModel()
        {
            AddChildren(
                Real = new RealAssignerControlViewModel(),
                Label = new LabelDisplayViewModel()
            );
        }

        public RealAssignerControlViewModel Real { get; private set; }

        public LabelDisplayViewModel Label { get; private set; }

        #region Implementation of IBuildsAssignerControl

        /// <summary>
        /// The extended scope lives only for this call and is disposed before returning.
        /// </summary>
        public bool BuildAssignerControl(AssignerScope assignerScope, string controlName)
        {
            using (AssignerScope assignerScopeExtended = assignerScope.Extend(controlName))
            {
                assignerScopeExtended.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Real, ".Real" },
                    { Label, ".Label" }
                });
            }
            // True is returned whatever the child builds did.
            return true;
        }

        public bool DestroyAssignerControl()
        {
            // Destruction stops at the first child that fails. If Label fails, Real has already
            // been cleared while Label is kept.
            if (!Real.DestroyAssignerControl()) return false;
            Real = null;
            if (!Label.DestroyAssignerControl()) return false;
            Label = null;
            return true;
        }

        #endregion
    }
}
