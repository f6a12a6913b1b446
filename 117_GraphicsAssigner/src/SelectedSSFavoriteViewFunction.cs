using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

/// <summary>
/// Holds the selected favorite view name as generic text, initialised from initVal. It is exposed
/// as "SelectedSSFavoriteView" with legend "SSFV", stored in UI settings storage and left
/// ungrouped.
/// </summary>
public class SelectedSSFavoriteViewFunction : TextGenericFunction
    {
        public SelectedSSFavoriteViewFunction(string initVal, AssignerRegularity regularity, int regular, int index)
            : base(new TextValueEventArgs(initVal))
        {
            SetFunctions(
                new TextGenericAssignerFunction("SelectedSSFavoriteView", regularity, regular, index, new string[] { "SSFV" }, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.UiSettings),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Empty, as this value drives no hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
