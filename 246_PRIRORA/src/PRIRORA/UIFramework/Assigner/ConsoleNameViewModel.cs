using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The console's name on the "ConsoleNameSetting" function: shows the name it displays, and
    /// sends a name typed in as its new value.
    /// </summary>
    public class ConsoleNameViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly StringAssignerControlViewModel nameControl;

        public ConsoleNameViewModel()
        {
            AddChildren(nameControl = new StringAssignerControlViewModel());
            nameControl.StringDisplayChanged += NameControl_StringDisplayChanged;
        }

        /// <summary>
        /// The name the function displays; setting it sends the new name to the function.
        /// </summary>
        public string CurrentName
        {
            get { return nameControl.StringValue; }
            set { nameControl.Send(value); }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { nameControl, "ConsoleNameSetting" }
            });
        }

        private void NameControl_StringDisplayChanged(object sender, TextValueEventArgs e)
        {
            OnPropertyChanged(nameof(CurrentName));
        }
    }
}
