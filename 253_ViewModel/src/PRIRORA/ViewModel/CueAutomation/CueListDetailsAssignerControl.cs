namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>Follows the cue list function ("CueListDetails") and keeps the current cue's number and scene name.</summary>
    public class CueListDetailsAssignerControl : AssignerControl
    {
        /// <summary>The current cue, as the cue list shows it.</summary>
        public class CueDetails
        {
            public CueDetails(string number, string sceneName)
            {
                Number = number;
                SceneName = sceneName;
            }

            public string Number { get; private set; }

            public string SceneName { get; private set; }
        }

        public CueListDetailsAssignerControl(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index)
        {
        }

        /// <summary>Raised when the current cue, its number or its scene name changes.</summary>
        public event EventHandler CurrentCueChanged;

        /// <summary>Null while no cue is current.</summary>
        public CueDetails CurrentCue { get; private set; }

        public override void Display(ValueEventArgs e)
        {
            var cueNavigator = e as CueNavigatorValueEventArgs;
            if (cueNavigator == null)
            {
                return;
            }

            var cue = cueNavigator.CueList?.FirstOrDefault(c => c.UniqueId == cueNavigator.CurrentCueId);
            var current = cue == null ? null : new CueDetails(cue.CueNumber, cue.SceneName);
            if (current?.Number == CurrentCue?.Number && current?.SceneName == CurrentCue?.SceneName)
            {
                return;
            }

            CurrentCue = current;
            CurrentCueChanged?.Invoke(this, EventArgs.Empty);
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
    }
}
