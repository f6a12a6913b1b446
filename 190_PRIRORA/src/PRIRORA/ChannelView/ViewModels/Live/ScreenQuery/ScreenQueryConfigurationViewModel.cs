/*
 * Builds a fixed grid of screen query control view models, 5 rows of 12, and exposes it as nested
 * observable collections for binding. Each slot gets an empty name and a flat index, r*12+c. Load
 * runs the container's own load first, then loads every slot.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ScreenQuery;


namespace PRIRORA.ChannelView.ViewModels.Live.ScreenQuery
{
    public sealed class ScreenQueryConfigurationViewModel : ContainerViewModel
    {
        //Row : 5x Columns: 12
        private readonly int rootIdAndsyncObjectLength = 12;

        /// <summary>
        /// Sets only the outer loop count; the flat index multiplies by the column count, so
        /// changing either length changes the index range.
        /// </summary>
        private readonly int containerHandleAndsyncObjectLength = 5;

        private ObservableCollection<ObservableCollection<ScreenQueryControlViewModel>> dataList;

        public ScreenQueryConfigurationViewModel()
        {
            Slots = new ObservableCollection<ObservableCollection<ScreenQueryControlViewModel>>();
            for (var r = 0; r < containerHandleAndsyncObjectLength; r++)
            {
                var row = new ObservableCollection<ScreenQueryControlViewModel>();
                for (var c = 0; c < rootIdAndsyncObjectLength; c++)
                {
                    // Row-major index running from 0 to 59: row 2, column 3 gives 2*12+3 = 27, and
                    // the last slot gives 4*12+11 = 59.
                    var i = r * rootIdAndsyncObjectLength + c;
                    var slot = new ScreenQueryControlViewModel("", i);
                    row.Add(slot);
                }

                Slots.Add(row);
            }
        }

        public ObservableCollection<ObservableCollection<ScreenQueryControlViewModel>> Slots
        {
            get => dataList;
            set
            {
                dataList = value;
                OnPropertyChanged("Slots");
            }
        }

        public override void Load()
        {
            base.Load();
            // SelectMany flattens the rows in order, so slots load in ascending index order.
            foreach (var slot in Slots.SelectMany(_ => _))
            {
                slot.Load();
            }
        }
    }
}
