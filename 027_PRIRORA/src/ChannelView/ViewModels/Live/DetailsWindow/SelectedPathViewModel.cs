/*
 * Holds the master selected-path view model, the previous and next path switches, and labels for
 * the selected path's type and number, all created as children in the constructor. Load binds
 * these five controls itself through a new assigner scope. That scope has no regularity set,
 * regular 1, index 0 and the prefix "BaySelectedPath.". The control names use "Chan" and "Channel"
 * where the properties say "Path".
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes; 
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace ChannelView.ViewModels.Live.DetailsWindow
{
    public class SelectedPathViewModel : ContainerViewModel
    {
        public SelectedPathViewModel()
        {
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                SelectedPath = new PRIRORA.ViewModel.MasterSelectedPathViewModel(),
                PrevPath = new LedSwitchAssignerControlViewModel(),
                NextPath = new LedSwitchAssignerControlViewModel(),
                SelectedPathType = new LabelDisplayViewModel(),
                SelectedPathNumber = new LabelDisplayViewModel(),
            });
        }

        #region Children

        public PRIRORA.ViewModel.MasterSelectedPathViewModel SelectedPath { get; private set; }
        public LedSwitchAssignerControlViewModel PrevPath { get; private set; }
        public LedSwitchAssignerControlViewModel NextPath { get; private set; }
        public LabelDisplayViewModel SelectedPathType { get; private set; }
        public LabelDisplayViewModel SelectedPathNumber { get; private set; }

        #endregion


        #region Loading

        public override void Load()
        {
            // The scope is created here because this class has no LoadInScope method to receive
            // one, and it is disposed once the controls are built.
            using (AssignerScope assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.NotSet,
                Regular = 1,
                Index = 0,
                NamePrefix = "BaySelectedPath."
            })
            {
                // Property and control names differ, for example PrevPath binds to "PrevChan", so
                // this dictionary alone keeps them matched.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SelectedPath, "MasterSelectedPath" },
                    { PrevPath, "PrevChan" },
                    { NextPath, "NextChan" },
                    { SelectedPathType, "SelectedChannelType" },
                    { SelectedPathNumber, "SelectedChannelDisplay" },
                });
            }
        }
        #endregion
    }
}
