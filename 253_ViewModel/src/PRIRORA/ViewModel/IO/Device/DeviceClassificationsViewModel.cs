/*
 * Keeps the list of device classifications an assigner control offers and refreshes it on each
 * displayed value. HandleDisplay accepts only classification event args and passes them to
 * UpdateViews, which rebuilds the list with None first; the property setter then raises change
 * notification for bound views.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
	public class DeviceClassificationsViewModel : UIFramework.Assigner.AssignerControlViewModel
	{
        /// <summary>
        /// Starts empty, so bindings see no entries before the first display.
        /// </summary>
        private ReadOnlyObservableCollection<NetworkTypes.IODevice.Classification> classifications = new ReadOnlyObservableCollection<NetworkTypes.IODevice.Classification>(new ObservableCollection<NetworkTypes.IODevice.Classification>());

		public ReadOnlyObservableCollection<NetworkTypes.IODevice.Classification> Classifications
		{
			get => classifications;
			private set
			{
                classifications = value;
                OnPropertyChanged(nameof(Classifications));
			}
		}

		protected override void HandleDisplay(NetworkTypes.ValueEventArgs e)
		{
			// Any other event args type is logged to the console and ignored, leaving the current
			// list unchanged.
			if (!(e is NetworkTypes.IODevice.ClassificationsValueEventArgs args))
			{
				Console.WriteLine($"{GetType()} expected {typeof(NetworkTypes.IODevice.ClassificationsValueEventArgs)}");
				return;
			}

			UpdateViews(args.Classifications);
		}

        void UpdateViews(IEnumerable<NetworkTypes.IODevice.Classification> classifications)
        {
			// None always leads; incoming [A, B] becomes [None, A, B], with duplicates kept.
			var filteredClassifications = new List<NetworkTypes.IODevice.Classification> { NetworkTypes.IODevice.Classification.None };
            filteredClassifications.AddRange(classifications);

            // The collection is replaced rather than edited, so the setter raises PropertyChanged.
            Classifications = new ReadOnlyObservableCollection<NetworkTypes.IODevice.Classification>(
                new ObservableCollection<NetworkTypes.IODevice.Classification>(filteredClassifications));
        }

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					Classifications = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
