/*
 * Groups five LED switch controls for tile settings. The constructor creates each one and
 * registers it as a child. LoadInScope later binds every control to its assigner name within the
 * scope it is given, so the controls are fully wired only after a caller has invoked it.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public sealed class TileSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private LedSwitchAssignerControlViewModel _focusLockStatus;

        public LedSwitchAssignerControlViewModel FocusLockStatus
        {
            get { return _focusLockStatus; }
            private set { _focusLockStatus = value; }
        }

        private LedSwitchAssignerControlViewModel _screenFollowSelectStatus;

        public LedSwitchAssignerControlViewModel ScreenFollowSelectStatus
        {
            get { return _screenFollowSelectStatus; }
            private set { _screenFollowSelectStatus = value; }
        }

        private LedSwitchAssignerControlViewModel _keypadLockStatus;

        public LedSwitchAssignerControlViewModel KeypadLockStatus
        {
            get { return _keypadLockStatus; }
            private set { _keypadLockStatus = value; }
        }

        private LedSwitchAssignerControlViewModel _lcdShowTypeInfo;

        public LedSwitchAssignerControlViewModel LcdShowTypeInfo
        {
            get { return _lcdShowTypeInfo; }
            private set { _lcdShowTypeInfo = value; }
        }

        private LedSwitchAssignerControlViewModel _lcdShowTypeSolo;

        public LedSwitchAssignerControlViewModel LcdShowTypeSolo
        {
            get { return _lcdShowTypeSolo; }
            private set { _lcdShowTypeSolo = value; }
        }

        /// <summary>
        /// The private setters are used inside the argument list, so each property is already set
        /// when its instance is handed to AddChildren.
        /// </summary>
        public TileSetupViewModel()
        {
            AddChildren(
                FocusLockStatus = new LedSwitchAssignerControlViewModel(),
                ScreenFollowSelectStatus = new LedSwitchAssignerControlViewModel(),
                KeypadLockStatus = new LedSwitchAssignerControlViewModel(),
                LcdShowTypeInfo = new LedSwitchAssignerControlViewModel(),
                LcdShowTypeSolo = new LedSwitchAssignerControlViewModel()
            );
        }

        /// <summary>
        /// Three assigner names differ from their property names: FocusLockStatus binds to
        /// "FocusLockMode", ScreenFollowSelectStatus to "ScreenFollowSelectCtrl" and
        /// KeypadLockStatus to "KeypadLockModeCtrl". Renaming a property leaves its binding
        /// unchanged.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl,string>
            {
                {FocusLockStatus, "FocusLockMode"},
                {ScreenFollowSelectStatus, "ScreenFollowSelectCtrl"},
                {KeypadLockStatus, "KeypadLockModeCtrl"},
                {LcdShowTypeInfo, "LcdShowTypeInfo"},
                {LcdShowTypeSolo, "LcdShowTypeSolo"},
            });
        }
    }
}
