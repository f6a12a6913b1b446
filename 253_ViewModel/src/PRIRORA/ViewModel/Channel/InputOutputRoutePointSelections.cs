/*
 * Holds three LED assigner view models, for input A, input B and the output, and binds each one to
 * an assigner scope under a fixed string key. The constructor creates all three, so they are
 * non-null before LoadInScope runs, and LoadInScope can succeed only once per instance.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Windows.Input;
using PRIRORA.ViewModel.Helper;


namespace PRIRORA.ViewModel.Channel
{
    public sealed class InputOutputRoutePointSelections:  ILoadsWithinAssignerSpace
    {
        public InputOutputRoutePointSelections()
        {
            InputASelected = new LedAssignerControlViewModel();
            InputBSelected = new LedAssignerControlViewModel();
            OutputSelected = new LedAssignerControlViewModel();
        }

        public LedAssignerControlViewModel InputASelected { get; private set;}
        public LedAssignerControlViewModel InputBSelected { get; private set; }
        public LedAssignerControlViewModel OutputSelected { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // A second call after a successful load throws InvalidOperationException and does not
            // configure the controls again.
            if (_VMHasBeenLoaded)
            {
                throw new System.InvalidOperationException("VM has already been loaded");
            }

            try
            {
                Dictionary<AssignerControlViewModel, string> IOSelected = new Dictionary<AssignerControlViewModel, string>
                {
                    {InputASelected, "InputASelected"},
                    {InputBSelected, "InputBSelected"},
                    {OutputSelected, "OutputSelected"}
                };

                foreach (var IOKeyValue in IOSelected)
                {
                    IOKeyValue.Key.ConfigureAndLoadAssignerControl(assignerScope, IOKeyValue.Value);
                }
                // The flag is set only after all three loads return. If one of them throws, the
                // flag stays false and a later call retries all three, including any already
                // configured.
                _VMHasBeenLoaded = true;
            }
            catch (Exception)
            {
                // The bare rethrow keeps the original stack trace, and the catch adds no handling
                // of its own.
                throw;
            }

        }

        private bool _VMHasBeenLoaded = false;
    }
}
