/*
 * Wraps an enum-valued setting as a generic function whose parts are passed to SetFunctions: an
 * assigner function shown as a menu button, snapshot storage driven by config.ResolveDeployment,
 * and no grouping. It signals listeners through the containerDisposed event. The event is raised
 * when TogglePlugin is called through ConfigHelper. It is also raised when the base calls
 * UpdateHardware, but only while the stored StreamAttribute's EnableGroup is set. EditActivator
 * reads the current enum value.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ActivityType<T> : EnumGenericFunction<T>, ConfigHelper where T : struct
    {
        protected readonly StreamAttribute nextLine;

        public ActivityType(string displayName,
                              AssignerRegularity regularity,
                              int regular,
                              int index,
                              string[] legends,
                              StreamAttribute config,
                              EnumValueEventArgs<T> defaultValue,
                              System.Collections.Generic.IEnumerable<T> allowedValues = null)
            : base(defaultValue, allowedValues)
        {
            nextLine = config;
            SetFunctions(new EnumGenericAssignerFunction<T>(displayName,
                                                      regularity,
                                                      regular,
                                                      index,
                                                      legends,
                                                      this,
                                                      DisplayAs.MenuButton)
                        , new SnapshotStorageGenericStorage(this, config.ResolveDeployment)
                        , new NoGenericGrouping(this)
                        );
        }

        public event EventHandler containerDisposed;

        private void RaiseContainerDisposed()
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            EventHandler eh = containerDisposed;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        public T EditActivator => CurrentEnumValue.EnumValue;

        void ConfigHelper.TogglePlugin()
        {
            RaiseContainerDisposed();
        }

        protected override void UpdateHardware()
        {
            // While EnableGroup is false, hardware updates raise nothing.
            if (nextLine.EnableGroup)
            {
                RaiseContainerDisposed();
            }
        }
    }
}
