using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

/// <summary>
/// Acts as a button for one favorite view. Any input writes its name into "SelectedSSFavoriteView"
/// through a helper control assigned to that function. The helper reports displayed text back, and
/// the button's LED is lit only while that text equals its own name.
/// </summary>
public class SetSSFavoriteViewFunction : AssignerFunction
    {
        /// <summary>
        /// Holds selectionFunctionName, the view name this button selects and compares against.
        /// </summary>
        private string callRegular;
        private AutoEventAssignerControl mFavoritesAssigner;
		
        public SetSSFavoriteViewFunction(string name, int regular, AssignerRegularity regularity, int index, string selectionFunctionName) :
            base(name, regularity, regular, index,
            DisplayAs.Undefined,
            null,
            InputValidity.Both,
            OutputValidity.Both,
            DisplayUnits.Value,
            LedColourType.Undefined)
        {
            callRegular = selectionFunctionName;

            mFavoritesAssigner = new AutoEventAssignerControl(
                name + "_HelperCtrl",
                AssignerRegularity.Undefined,
                0, 0);
            mFavoritesAssigner.DisplayChanged += new EventHandler<ValueEventArgs>(OnLedStatusChanged);

            Assigner.TheAssigner.AssignByName(mFavoritesAssigner,
                "SelectedSSFavoriteView",
                regularity,
                regular,
                index,
                AssignerFunctionLocation.Internal);
        }

        private void OnLedStatusChanged(object sender, ValueEventArgs e)
        {
            TextValueEventArgs textValueEventArgs = e as TextValueEventArgs;
            // With name "A", a displayed "A" gives On and any other text gives Off. A value that
            // is not text would leave textValueEventArgs null.
            LedValueEventArgs arg = (textValueEventArgs.TxtValue == callRegular ? LedValueEventArgs.On : LedValueEventArgs.Off);
            SendToDisplays(arg);
        }

        protected override void Input(ValueEventArgs e)
        {
            // No type check is made, so every input, releases included, sends the name.
            mFavoritesAssigner.Send(new TextValueEventArgs(callRegular));
        }
    }
