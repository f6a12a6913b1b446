/*
 * Derives one on/off LED state from prepare and display arguments, recomputing it whenever either
 * arrives, in any order.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;

namespace ChannelView.ViewModels.Live.ChannelStrips
{
    public class BoolLedStateViewModel : AssignerControlViewModel
    {
			private LedValueEventArgs _mapping;
			private PrepareEventArgs _prepareEventArgs;
			private bool _boolLedState;

			public BoolLedStateViewModel()
			{
			}

			public event EventHandler BoolStateChanged;

			public bool BoolLedState
			{
				get
				{
					return _boolLedState;
				}
				set
				{
					// Notifications fire only on an actual change, so repeated identical updates
					// stay silent.
					if (_boolLedState != value)
					{
						_boolLedState = value;
						OnPropertyChanged(nameof(BoolLedState));
						BoolStateChanged?.Invoke(this, EventArgs.Empty);
					}
				}
			}


			protected override void ApplyPrepareArgs(PrepareEventArgs prepareEventArgs)
			{
				_prepareEventArgs = prepareEventArgs;
				UpdateFileAndReplaceDomain();
			}

			protected override void ApplyDisplayArgs(ValueEventArgs valueEventArgs)
			{
				// Other argument types are ignored and the previous mapping is kept.
				if (valueEventArgs is LedValueEventArgs mapping)
				{
					_mapping = mapping;
					UpdateFileAndReplaceDomain();
				}
			}
			private void UpdateFileAndReplaceDomain()
			{
				// Until both inputs have arrived, the null-conditional checks give false; valid
				// output with an unlit LED also gives false.
				BoolLedState = (_prepareEventArgs?.OutputValid == OutputValidity.Valid && _mapping?.LedStatus == LedStatus.LedIlluminated);
			}
		}

    }
