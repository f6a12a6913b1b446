/*
 * Holds a talkback input's two sections, A numbered 1 and B numbered 2, and loads them both by
 * handing the scope to its scoped children.
 */
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public sealed class TalkbackInputDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TalkbackInputDetailsViewModel()
        {
            AddChildren(
                SectionA = new TalkbackInputSectionDetailsViewModel() { Number = 1 },
                SectionB = new TalkbackInputSectionDetailsViewModel() { Number = 2 });
        }

        public TalkbackInputSectionDetailsViewModel SectionA { get; private set; }
        public TalkbackInputSectionDetailsViewModel SectionB { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The scope is passed on unchanged, because each section sets its own Number as the
            // index.
            LoadAllScopedChildren(assignerScope);
        }
    }
}
