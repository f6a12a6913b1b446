using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The soft key assignments of one soft key group: the names of the functions in its keys 1 to
    /// the key count, each on the group's "&lt;group name&gt;_DisplayName" control at the key's index
    /// (as the front panel's surface lists them, e.g. "MenuKeypad_DisplayName" 1 to 10).
    /// </summary>
    public sealed class SoftKeyAssignmentsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public SoftKeyAssignmentsViewModel(int softKeyCount, SoftKeyGroupId groupId)
        {
            GroupId = groupId;
            AddChildren(DisplayNames = new ReadOnlyCollection<LabelDisplayViewModel>(Enumerable.Range(0, softKeyCount).Select(_ => new LabelDisplayViewModel()).ToList()));
        }

        public SoftKeyGroupId GroupId { get; private set; }

        /// <summary>
        /// The names of the functions in keys 1 to the key count, in key order.
        /// </summary>
        public ReadOnlyCollection<LabelDisplayViewModel> DisplayNames { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            string controlName = SoftKeyGroupIdUtils.GetGroupName(GroupId) + "_DisplayName";
            for (int index = 1; index <= DisplayNames.Count; ++index)
            {
                DisplayNames[index - 1].BuildAssignerControl(new AssignerScope(assignerScope) { Index = index }, controlName);
            }
        }
    }
}
