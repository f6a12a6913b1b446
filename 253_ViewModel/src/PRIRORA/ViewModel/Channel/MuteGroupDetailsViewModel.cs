/*
 * Mute-group variant of the inherited bus details view model. It builds the inherited Select,
 * Name, InOut and Label controls in the caller's scope extended with "MGDetails.", with Index set
 * to Number.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;


namespace PRIRORA.ViewModel.Channel
{
    ///Basically BusDetailsViewModel, but changes the label to what the button is labelled as
    public class MuteGroupDetailsViewModel : BusDetailsViewModel, ILoadsInAssignerScope
    {
        private int _Number;
		public int Number { get => _Number; set => _Number = value; }
        
		public void LoadInScope(AssignerScope assignerScope)
		{
            using (AssignerScope subAssignerScope = assignerScope.Extend("MGDetails."))
            {
                subAssignerScope.Index = Number;
                // The build names differ from the property names: Select becomes "SelectButton",
                // InOut "InOutButton" and Label "ButtonLabel".
                subAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    {Select,"SelectButton" },
                    {Name,"Name" },
                    {InOut, "InOutButton" },                    
                    {Label,"ButtonLabel"  }
                });
            }
		}
    }
}
