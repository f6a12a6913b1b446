/*
 * Holds a single zoom control for a Lissajous phase scope and binds it to an assigner scope under
 * the key "Zoom" when LoadInScope is called.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools
{
    /// <summary>
    /// Unlike the delay view models, this class implements only the loading interface and does not
    /// derive from UIFramework.ViewModel.
    /// </summary>
    public class LissajousPhaseScopeViewModel : ILoadsWithinAssignerSpace
    {
        private SelectableRealAssignerControlData _Zoom;
        public LissajousPhaseScopeViewModel()
        {
            Zoom = new SelectableRealAssignerControlData();
        }
        
        public SelectableRealAssignerControlData Zoom
        {
            get { return _Zoom; }
            private set { _Zoom = value; }
        }
        
        public void LoadInScope(AssignerScope assignerScope)
        {
            Zoom.ConfigureAndLoadAssignerControls(assignerScope, "Zoom");
        }
    }
}
