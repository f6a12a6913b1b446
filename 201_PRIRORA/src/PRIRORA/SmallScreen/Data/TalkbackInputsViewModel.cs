/*
 * Holds two talkback input sections, A and B, built from one prefix, so "Talkback" gives sections
 * named "TalkbackA." and "TalkbackB.". LoadInScope passes the caller's scope on to both sections
 * through LoadAllScopedChildren.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public sealed class TalkbackInputsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private TalkbackNetIoInputViewModel _sectionA;
        private TalkbackNetIoInputViewModel _sectionB;

        public TalkbackInputsViewModel(string assignerControlPrefix)
        {
            AddChildren(
                SectionA = new TalkbackNetIoInputViewModel(assignerControlPrefix + "A."),
                SectionB = new TalkbackNetIoInputViewModel(assignerControlPrefix + "B."));
        }

        public TalkbackNetIoInputViewModel SectionA
        {
            get { return _sectionA; }
            private set { _sectionA = value; }
        }

        public TalkbackNetIoInputViewModel SectionB
        {
            get { return _sectionB; }
            private set { _sectionB = value; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
