using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The list of tiles that its function displays: each tile's id (its location) and its name.
    /// </summary>
    public class TileListViewModel : AssignerControlViewModel
    {
        private List<Tuple<int, string>> tiles;

        /// <summary>Null until the function displays a list.</summary>
        public List<Tuple<int, string>> Tiles
        {
            get { return tiles; }
            private set
            {
                tiles = value;
                OnPropertyChanged(nameof(Tiles));
                ListChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ListChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is TileNamesValueEventArgs tileNames)
                Tiles = tileNames.Tiles;
        }
    }
}
