/*
 * Power supply counterpart of the fan view model. It has a single status LED child, the "PSU."
 * scope name prefix, and a Number tagged as the scope index specifier.
 */
using System.Diagnostics;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    [ScopeNamePrefix("PSU.")]
    public sealed class PsuViewModel : ContainerViewModel
    {
        private LedAssignerControlViewModel _status;
        private int _number;

        public PsuViewModel()
        {
            AddChildren(
                this.Status = new LedAssignerControlViewModel()
            );
        }

        /// <summary>
        /// Set without change notification, so bindings are not refreshed when Number changes.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int Number
        {
            [DebuggerStepThrough]
            get { return _number; }
            [DebuggerStepThrough]
            set { _number = value; }
        }

        [AssignableControl("Status", "Tempest.Psu.Status")]
        public LedAssignerControlViewModel Status
        {
            [DebuggerStepThrough]
            get { return _status; }
            [DebuggerStepThrough]
            private set { _status = value; }
        }
    }
}
