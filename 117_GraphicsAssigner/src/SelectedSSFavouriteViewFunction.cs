/*
 * Text function that holds the selected favourite view name under the id "SelectedSSFavoriteView",
 * with short name SSFV, stored with the show file. The Set and Goto favourite view buttons assign
 * to this exact id, so the spelling must match.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using Tasks = System.Threading.Tasks;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

public class SelectedSSFavouriteViewFunction : TextGenericFunction
{
    public SelectedSSFavouriteViewFunction(String initVal,
        AssignerRegularity regularity, int regular, int index)
        : base(new TextValueEventArgs(initVal), false)
    {
        SetFunctions(
            new TextGenericAssignerFunction("SelectedSSFavoriteView", regularity, regular, index, new string[] { "SSFV" }, this),
            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
            new NoGenericGrouping(this)
        );
    }
    /// <summary>
    /// There is no hardware to drive; the value lives only in the function and its storage.
    /// </summary>
    protected override void UpdateHardware()
    {
    }
}
