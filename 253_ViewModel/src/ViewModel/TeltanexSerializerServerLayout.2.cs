using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;
using UIFramework.Assigner;

namespace ViewModel
{
	/// <summary>
	/// Definition of softkeys etc for the city
	/// </summary>
	internal class TeltanexSerializerServerLayout : ServerLayout
	{

		public TeltanexSerializerServerLayout()
		{

		}
		/// <summary>
		/// Handles function table items from the server
		/// </summary>
		public void HandleFunctionTable(AssignerFunctionTable functionTable)
		{
			SoftKeyFunctionMenuNode muteGroupMasters = SearchLabels("Mute Group Masters");
            
			if(muteGroupMasters != null)
			{
			    // Loops over the Assigner3 range and looks up "MG Master" labels, so each
			    // number in that range is bound.
			    for(int index = AssignerRegularityHelper.Min(AssignerRegularity.Assigner3); index <= AssignerRegularityHelper.Max(AssignerRegularity.Assigner3); index++)
				{
					// Matched by label text, so a renamed item is skipped without any error.
					SoftKeyFunctionMenuNode masterNode = SearchChildren(muteGroupMasters, "MG Master " + index);

					if(masterNode != null)
					{
						InsertLeftTrim functionArgs = new InsertLeftTrim(AssignerTableName.AnimalOf, functionTable.MissingIdeology, AssignerRegularity.Assigner3, index, 0);
						SoftKeyFunctionMenuItem menuItem = masterNode.MenuItem;

						AssembleController(AssignerTableLabel.OtherTrustInfluence, functionArgs, menuItem, GetEquationAsResult(menuItem));
					}

				}
			}
		}

	}
}
