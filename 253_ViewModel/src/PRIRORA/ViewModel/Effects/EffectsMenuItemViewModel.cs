/*
 * A node in the effects menu tree. Each item keeps its parent, so SelectAncestors can mark every
 * node on the chain above it as selected. The submenu collection is watched so HasSubMenu follows
 * its item count. MakeAsRecentMenuItem clones an effect-type item into a copy for a recent list,
 * with a label built from the effect's channel mode and rack type.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using PRIRORA.UIFramework;
using PRIRORA.DisplayUtils;

namespace PRIRORA.ViewModel.Effects
{
	public class EffectsMenuItemViewModel : PRIRORA.UIFramework.ViewModel
	{
		readonly EffectsMenuItemViewModel parent;

		string displayString;
		bool hasSubMenu;
		bool isEnabled = true;
		bool isSelected;
		RackEffect rackEffect;
		EffectMenuItemContainer itemContainer;
		ObservableCollection<EffectsMenuItemViewModel> sub_menu_items;

		#region Create and Delete

		public EffectsMenuItemViewModel(string displayString, EffectMenuItemContainer itemContainer, EffectsMenuItemViewModel parent = null)
		{
			DisplayString = displayString;
			ItemContainer = itemContainer;
			SubMenuItems  = new ObservableCollection<EffectsMenuItemViewModel>();
			// Subscribing here keeps HasSubMenu in step with every add, remove or reset of the
			// submenu items.
			SubMenuItems.CollectionChanged += CheckSubMenu;
			this.parent = parent;
		}

		/// <summary>
		/// The copy takes the label, container, effect, enabled state and parent, but not
		/// IsSelected or SubMenuItems, so the copy has a null SubMenuItems and HasSubMenu stays
		/// false.
		/// </summary>
		EffectsMenuItemViewModel(EffectsMenuItemViewModel original)
		{
			DisplayString = original.DisplayString;
			ItemContainer = original.ItemContainer;
			Effect        = original.Effect;
			IsEnabled     = original.IsEnabled;
			parent        = original.parent;
		}

		#endregion // Create and Delete

		public string DisplayString
		{
			get { return displayString; }
			set
			{
				displayString = value;
				OnPropertyChanged("DisplayString");
			}
		}

		public bool HasSubMenu
		{
			get { return hasSubMenu; } 
			private set
			{
				hasSubMenu = value;
				OnPropertyChanged("HasSubMenu");
			}
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public RackEffect Effect
		{
			get { return rackEffect; }
			set { rackEffect = value; }
		}

		public EffectMenuItemContainer ItemContainer
		{
			get { return itemContainer; }
			private set { itemContainer = value; }
		}

		public ObservableCollection<EffectsMenuItemViewModel> SubMenuItems
		{
			get { return sub_menu_items; }
			private set { sub_menu_items = value; }
		}

		void CheckSubMenu(Object sender, NotifyCollectionChangedEventArgs e)
		{
			// The null test covers the copy constructor's case, where no collection is created.
			HasSubMenu = SubMenuItems != null && SubMenuItems.Count > 0;
		}

		public void SelectAncestors()
		{
			// Recursion stops at the root; each ancestor up the chain is selected, nearest first.
			if (parent == null)
				return;
			parent.IsSelected = true;
			parent.SelectAncestors();
		}

		public EffectsMenuItemViewModel MakeAsRecentMenuItem()
		{
			// Items of any other container type return null, so callers must check the result.
			if(!(ItemContainer is EffectTypeMenuItemContainer))
				return null;

			// The label reads as the channel mode description, a colon, a line break, then the
			// rack type's full name; Effect must be set or this throws.
			return new EffectsMenuItemViewModel(this)
				{DisplayString = ChannelModesUtilities.GetChannelModeDescription(Effect.ChannelMode) + ":" +
				Environment.NewLine + EffectsRackTypeNames.FullDisplayName(Effect.RackType)};

		}
	}
}
