/*
 * View model for one fan, holding a status LED and a speed readout as children. The class is
 * tagged with the "Fan." scope name prefix, and Number is tagged as the scope index specifier. The
 * assignable-control attributes give the two controls their "Tempest.Fan." function names.
 */
using System.Diagnostics;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    [ScopeNamePrefix("Fan.")]
    public sealed class FanViewModel : ContainerViewModel
    {
        #region Fields
        private LedAssignerControlViewModel _status;

        private RealAsIntAssignerControlViewModel _speed;
        private int _number;
        #endregion
        #region Constructor

        public FanViewModel()
        {
            // Both controls are created here and stored through private setters, so they are fixed
            // for the object's lifetime.
            AddChildren(
                this.Status = new LedAssignerControlViewModel()
              , this.Speed = new RealAsIntAssignerControlViewModel()
            );
        }

        #endregion

        #region Properties

        /// <summary>
        /// A plain setter with no change notification, so bound views do not refresh when Number
        /// changes.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int Number
        {
            [DebuggerStepThrough]
            get { return _number; }
            [DebuggerStepThrough]
            set { _number = value; }
        }

        [AssignableControl("Status", "Tempest.Fan.Status")]
        public LedAssignerControlViewModel Status
        {
            [DebuggerStepThrough]
            get { return _status; }
            [DebuggerStepThrough]
            private set { _status = value; }
        }

        [AssignableControl("Speed", "Tempest.Fan.SpeedRpm")]
        public RealAsIntAssignerControlViewModel Speed
        {
            [DebuggerStepThrough]
            get { return _speed; }
            [DebuggerStepThrough]
            private set { _speed = value; }
        }

        #endregion
    }
}
