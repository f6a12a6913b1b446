/*
 * Declares delegate signatures for crosspoint function lookup, layer and start-index changes,
 * selection toggles, bank changes and effects-rack slot content updates.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
	#region Crosspoint switch layer

	/// <summary>
	/// Maps an input and output regular pair to the network function at that crosspoint.
	/// </summary>
	public delegate NetworkFunctionId CrossPointFunction(int regularIn, int regularOut);

	#endregion Crosspoint switch layer

	#region Assigner switch

	public delegate void LayerChangeDelegate(int index1, int index2);

	public delegate void OnSelectDelegate(SelectionFunction function, bool selected);

	public delegate void ResetStartIndexDelegate();

	/// <summary>
	/// Receives the new start index together with the page size used for paging.
	/// </summary>
	public delegate void SetStartIndexDelegate(int index, int pageSize);

	#endregion Assigner switch

	public delegate void BankChangeDelegate(int bankStartIndex);

	public delegate void EffectGroupContentChangedDelegate(EffectsRackSlotContentValueEventArgs content, int slave);

}
