/*
 * Routes switch input to whichever function is named by the current "SelectedSSFavoriteView" text.
 * The constructor builds two helper controls. It assigns the first one by name to
 * "SelectedSSFavoriteView" at this function's own regularity, regular and index. Each text value
 * that control displays re-assigns the second helper to the function of that name. Input then
 * pushes switch values through the second helper, so the selected view decides where presses land.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

public class GotoSSFavoriteViewFunction : AssignerFunction
    {
        private AutoEventAssignerControl mFavoritesAssigner;
        private AutoEventAssignerControl mActiveFavoriteListAssigner;
        /// <summary>
        /// Copies of the constructor arguments reused in every AssignByName call. As assigned,
        /// callIndex holds the regularity and callRegularity holds the index.
        /// </summary>
        private int callRegular;
        private AssignerRegularity callIndex;
        private int callRegularity;
		
        public GotoSSFavoriteViewFunction(string name, int regular, AssignerRegularity regularity, int index) :
            base(name, regularity, regular, index,
            DisplayAs.Undefined,
            null,
            InputValidity.Both,
            OutputValidity.Both,
            DisplayUnits.Value,
            LedColourType.Undefined)
        {
            callRegular = regular;
            callIndex = regularity;
            callRegularity = index;

            mFavoritesAssigner = new AutoEventAssignerControl(
                name + "_HelperCtrl",
                AssignerRegularity.Undefined,
                0, 0);
            mActiveFavoriteListAssigner = new AutoEventAssignerControl(
                name + "_HelperSelectControl",
                AssignerRegularity.Undefined,
                0, 0);

            // The handler is attached before the assignment, so display values sent once the
            // helper is assigned are not missed.
            mFavoritesAssigner.DisplayChanged += new EventHandler<ValueEventArgs>(OnLedStatusChanged);
            Assigner.TheAssigner.AssignByName(mFavoritesAssigner,
                "SelectedSSFavoriteView",
                callIndex,
                callRegular,
                callRegularity,
                AssignerFunctionLocation.Internal);
        }
     
        private void OnLedStatusChanged(object sender, ValueEventArgs e)
        {
            // Expects each display value from the favourites helper to be text naming a function.
            // That name becomes the new target of the select helper.
            Assigner.TheAssigner.AssignByName(
                mActiveFavoriteListAssigner,
                (e as TextValueEventArgs).TxtValue,
                callIndex,
                callRegular,
                callRegularity,
                AssignerFunctionLocation.Internal);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values that are not switch values are dropped.
            if (e is SwitchValueEventArgs)
            {
                mActiveFavoriteListAssigner.Send(e);
            }
        }
    }
