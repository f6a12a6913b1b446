using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live
{
    /// <summary>
    /// The bus send panel's pan shortcuts: they act on the send's pan left/right control they are made
    /// with, in the base colour of the bus type selected (aux, stem or master), and load in the send's
    /// scope. Written from its caller (BusSendsViewModel): no file declares it, and no file (code or view)
    /// shows controls of its own.
    /// </summary>
    public class PanShortcutsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private LedColourType functionBaseColour;

        public PanShortcutsViewModel(SelectableRealAssignerControlData panLeftRight)
        {
            PanLeftRight = panLeftRight;
        }

        public SelectableRealAssignerControlData PanLeftRight { get; private set; }

        public LedColourType FunctionBaseColour
        {
            get => functionBaseColour;
            private set
            {
                if (functionBaseColour == value) return;
                functionBaseColour = value;
                OnPropertyChanged(nameof(FunctionBaseColour));
            }
        }

        public void SetFunctionBaseColours(LedColourType baseColour)
        {
            FunctionBaseColour = baseColour;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
