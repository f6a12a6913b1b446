/*
 * Holds eight paired control and display view models for an amp and cabinet effect, and binds each
 * pair by name in an assigner scope.
 */
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    /// <summary>
    /// Only the constructor assigns the eight properties, since their setters are private, so each
    /// property keeps one instance for the object's life.
    /// </summary>
    public class TabletAmpCabViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public DisplayStringAndRealValueViewModel PreGain { get; private set; }
        public DisplayStringAndRealValueViewModel Buzz { get; private set; }
        public DisplayStringAndRealValueViewModel Punch { get; private set; }
        public DisplayStringAndRealValueViewModel Crunch { get; private set; }
        public DisplayStringAndRealValueViewModel Drive { get; private set; }
        public DisplayStringAndRealValueViewModel Low { get; private set; }
        public DisplayStringAndRealValueViewModel High { get; private set; }
        public DisplayStringAndRealValueViewModel PostGain { get; private set; }

        public TabletAmpCabViewModel()
        {
            // Each child is created and assigned to its property inside the AddChildren call, so
            // the properties and the child list hold the same instances.
            AddChildren(
                PreGain = new DisplayStringAndRealValueViewModel(),
                Buzz = new DisplayStringAndRealValueViewModel(),
                Punch = new DisplayStringAndRealValueViewModel(),
                Crunch = new DisplayStringAndRealValueViewModel(),
                Drive = new DisplayStringAndRealValueViewModel(),
                Low = new DisplayStringAndRealValueViewModel(),
                High = new DisplayStringAndRealValueViewModel(),
                PostGain = new DisplayStringAndRealValueViewModel()
                );
        }

        /// <summary>
        /// Each pair binds to scope names made from its property name plus Bar and Display; for
        /// example, PreGain binds to PreGainBar and PreGainDisplay.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            PreGain.LoadInScope(assignerScope, "PreGainBar", "PreGainDisplay");
            Buzz.LoadInScope(assignerScope, "BuzzBar", "BuzzDisplay");
            Punch.LoadInScope(assignerScope, "PunchBar", "PunchDisplay");
            Crunch.LoadInScope(assignerScope, "CrunchBar", "CrunchDisplay");
            Drive.LoadInScope(assignerScope, "DriveBar", "DriveDisplay");
            Low.LoadInScope(assignerScope, "LowBar", "LowDisplay");
            High.LoadInScope(assignerScope, "HighBar", "HighDisplay");
            PostGain.LoadInScope(assignerScope, "PostGainBar", "PostGainDisplay");
        }
    }  
}
