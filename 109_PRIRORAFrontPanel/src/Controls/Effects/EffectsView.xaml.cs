/*
 * Builds and drives the effects panel: it switches between the effect controls, the preset browser
 * and the routing menu, and it runs a touch context menu for choosing a slot's rack type. The menu
 * is rebuilt from the view model's FxList whenever that list changes. Items are grouped by channel
 * mode and then by nested categories, with a persistent "Recent" submenu. Event subscriptions
 * follow the DataContext and the Loaded and Unloaded lifecycle, and m_subscribedEffectsViewModel
 * records which view model holds the handlers so that they are attached once and detached from
 * that same instance. Picking a menu item sends the chosen RackEffect to the slot's
 * FxSlotViewModel and records it in the Recent list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Live;
using PRIRORA.DisplayUtils;
using PRIRORA.Effects.ViewModels;
using PRIRORA.Effects.ViewModels.Live;
using PRIRORA.GUIFramework;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Views;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Effects;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.Effects
{
	public partial class EffectsView
	{
		public const string MasterText = "Master";
		
		/// <summary>
		/// Horizontal offset of the highlight around the selected rack. It defaults to zero and is
		/// written only by UpdateSelectedBorderMargin.
		/// </summary>
		public Thickness SelectedRackBorderMargin
		{
			get { return (Thickness)GetValue(SelectedRackBorderMarginProperty); }
			set { SetValue(SelectedRackBorderMarginProperty, value); }
		}

		public static readonly DependencyProperty SelectedRackBorderMarginProperty = DependencyProperty.Register
			("SelectedRackBorderMargin",
				typeof(Thickness),
				typeof(EffectsView),
				new UIPropertyMetadata(new Thickness(0)));

		/// <summary>
		/// One rack-type menu shared by all slot displays. Its Tag holds the FxRenamableDisplay it
		/// was last opened for, and HandleEffectTypeItemPress reads that Tag to know which slot to
		/// change.
		/// </summary>
		private readonly TouchContextMenu m_effectContextMenu;
		private readonly TouchContextMenu m_effectSourceContextMenu;

		private const int MaxNumberOfRecentEffects = 10;
		/// <summary>
		/// Created once and kept across menu rebuilds, so recent picks survive ResetEffectsMenu;
		/// that method only prunes and re-inserts it.
		/// </summary>
		private readonly MenuItem m_recentEffectsMenuItem;

		private readonly Style m_fxListMenuItemStyle;

		private EffectsViewModel m_subscribedEffectsViewModel;

		/// <summary>
		/// Static, so every EffectsView instance shares one control; IsVisibleChanged reports this
		/// view's visibility through it as On/Off.
		/// </summary>
		private static readonly SendOnlyAssignerControl s_detailsActiveControl = 
			new SendOnlyAssignerControl("EffectsView.FXPopup.Visible",
			                       AssignerRegularity.PerConsole, 0, 0);

		public EffectsView()
		{
			InitializeComponent();
			// In the designer none of the menus, the assigner binding or the event hooks are
			// created, so these fields stay null there.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				m_effectContextMenu = new TouchContextMenu {StaysOpen = false};
				m_effectContextMenu.Closed += m_effectContextMenu_Closed;

				m_effectSourceContextMenu = new TouchContextMenu { StaysOpen = false };
				m_effectSourceContextMenu.Closed += m_sourceContextMenu_Closed;

				Assigner.TheAssigner.AssignByName(s_detailsActiveControl, "FXPopup.Visible", AssignerRegularity.PerConsole, 0, 0);

				// Must be looked up before MakeRecentEffectsCategoryMenuItem, which copies this
				// style onto the Recent item.
				m_fxListMenuItemStyle = Application.Current.FindResource("DynamicMenuItemStyle") as Style;

				m_recentEffectsMenuItem = MakeRecentEffectsCategoryMenuItem();

				DataContextChanged += OnDataContextChanged;
				Loaded += OnLoaded;
				Unloaded += OnUnloaded;
			}
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// Detach from the previous view model first, so a new DataContext never leaves
			// handlers on the old one.
			UnsubscribeFromSubscribedViewModel();
			SubscribeToDataContextIfNotSubscribed();
		}

		private void SubscribeToDataContextIfNotSubscribed()
		{
			// The null check on m_subscribedEffectsViewModel keeps Loaded and DataContextChanged
			// from both attaching handlers to the same view model.
			if (DataContext is EffectsViewModel effectsViewModel && 
				m_subscribedEffectsViewModel == null)
			{
				if (effectsViewModel.EffectContentViewModel.SelectedFxSlot != null)
				{
					effectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.RackTypeChanged +=
						SelectedFxSlot_RackTypeChanged;
					effectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.RackSlavesAndLabelsChanged +=
						SelectedFxSlot_RackSlavesAndLabelsChanged;
					effectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.NumSecondaryInputElementsChanged +=
						OnNumSecondaryInputElementsChanged;
				}
				if (effectsViewModel.EffectContentViewModel.SelectedFxSlot != null)
				{
					// Syncs RouteKeyButton with the current slot right away instead of waiting for
					// the first change event.
					OnNumSecondaryInputElementsChanged(this, EventArgs.Empty);
				}

				effectsViewModel.EffectRacksConfiguration.SelectedRackChanged += EffectRacksConfiguration_SelectedRackChanged;
				effectsViewModel.EffectsPresets.CloseButtonClicked += CloseButtonClicked;

				// The close button lives inside RoutingMenuView and is found by name; if it is
				// missing, only the presets close event returns to the effect view.
				if (RoutingMenuView.FindName("CloseButton") is PriroraButton closeButton)
				{
					closeButton.Click += CloseButtonClicked;
				}
				
				effectsViewModel.IsEffectsPageOpen.BoolLedStateChanged += EffectsPageOpenedOrClosed;
				
				effectsViewModel.FxList.FxListDisplayListChanged += FxList_FxListChanged;
				
				m_subscribedEffectsViewModel = effectsViewModel;
			}
		}

		private void UnsubscribeFromSubscribedViewModel()
		{
			if (m_subscribedEffectsViewModel != null)
			{
				if (m_subscribedEffectsViewModel.EffectContentViewModel.SelectedFxSlot != null)
				{
					m_subscribedEffectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.RackTypeChanged -=
						SelectedFxSlot_RackTypeChanged;
					m_subscribedEffectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.RackSlavesAndLabelsChanged -=
						SelectedFxSlot_RackSlavesAndLabelsChanged;
					m_subscribedEffectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.NumSecondaryInputElementsChanged -=
						OnNumSecondaryInputElementsChanged;
				}

				m_subscribedEffectsViewModel.EffectRacksConfiguration.SelectedRackChanged -= EffectRacksConfiguration_SelectedRackChanged;

				m_subscribedEffectsViewModel.EffectsPresets.CloseButtonClicked -= CloseButtonClicked;
				
				if (RoutingMenuView.FindName("CloseButton") is PriroraButton closeButton)
				{
					closeButton.Click -= CloseButtonClicked;
				}
				
				m_subscribedEffectsViewModel.IsEffectsPageOpen.BoolLedStateChanged -= EffectsPageOpenedOrClosed;
				
				m_subscribedEffectsViewModel.FxList.FxListDisplayListChanged -= FxList_FxListChanged;

				m_subscribedEffectsViewModel = null;
			}
		}

		private void CloseButtonClicked(object o, EventArgs args)
		{
			ShowEffectView();
		}
		
		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			SubscribeToDataContextIfNotSubscribed();
		}		
		
		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			UnsubscribeFromSubscribedViewModel();
		}
		
		/// <summary>
		/// On opening, the panel shows the preset browser when either preset button is still
		/// checked, and the effect controls otherwise. On closing, all three panels are collapsed.
		/// </summary>
		private void EffectsPageOpenedOrClosed(object sender, EventArgs e)
		{ 
			if (DataContext is EffectsViewModel effectsViewModel)
			{
				if (effectsViewModel.IsEffectsPageOpen.BoolLedState)
				{
					if (FxRackPresetButton.Checked || FxSlotPresetButton.Checked)
					{
						PresetBrowserView.Visibility = Visibility.Visible;
					}
					else
					{
						FxControlGrid.Visibility = Visibility.Visible;
					}
				}
				else
				{
					RoutingMenuView.Visibility = Visibility.Collapsed;
					PresetBrowserView.Visibility = Visibility.Collapsed;
					FxControlGrid.Visibility = Visibility.Collapsed;
				}
			}
		}
		
		/// <summary>
		/// Key routing makes sense only when the slot's effect has secondary inputs. If the count
		/// drops to zero while the key routing view is showing, that view is left and the controls
		/// are shown before the button is disabled.
		/// </summary>
		private void OnNumSecondaryInputElementsChanged(object sender, EventArgs e)
		{
			if (DataContext is EffectsViewModel effectsViewModel)
			{
				if (effectsViewModel.EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.NumSecondaryInputElements != 0)
				{
					RouteKeyButton.IsEnabled = true;
				}
				else
				{
                    if (RouteKeyButton.Checked)
                    {
                        Presentation.ToggleDisplayState(RoutingMenuView, RouteKeyButton);
                        ShowEffectView();
                    }
                    RouteKeyButton.IsEnabled = false;
                }
			}
		}
		
		private void EffectRacksConfiguration_SelectedRackChanged(object sender, EventArgs e)
		{
			if (sender is EffectRacksConfigurationViewModel effectRacksConfigurationViewModel)
			{
				UpdateSelectedBorderMargin(int.Parse(effectRacksConfigurationViewModel.SelectedFxSlotHostRackHeader.RackNumber.Value));
			}
		}
		
		/// <summary>
		/// Shifts the highlight by whole rack widths, counting racks from 1: with rack 3 and a
		/// border width of 80, Left becomes (3 - 1) * 80 = 160. The other margin sides are kept.
		/// </summary>
		private void UpdateSelectedBorderMargin(int newRackNumber)
		{
			var margin         = SelectedRackBorder.Margin;
			margin.Left               = (newRackNumber - 1) * SelectedRackBorder.Width;
			SelectedRackBorderMargin = margin;
		}

		/// <summary>
		/// Detaches the shared menu from the display it was opened on, so the display's own
		/// ContextMenu is set only while the picker is showing.
		/// </summary>
		private void m_effectContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			if (m_effectContextMenu != null)
			{
				var fxDisplay = (FxRenamableDisplay)m_effectContextMenu.Tag;
				fxDisplay.ContextMenu = null;
			}
		}

		private void m_sourceContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			ViewSourceButton.ContextMenu = null;
		}

		private void RacksView_FxListNeeded(object sender, RoutedEventArgs e)
		{
			DisplayRackTypePicker(e.OriginalSource as FxRenamableDisplay);
		}
		
		/// <summary>
		/// The menu is placed to the right of the display's Tag element rather than the display
		/// itself. Setting IsOpen to its negation lets a second request close a menu that is
		/// already open.
		/// </summary>
		private void DisplayRackTypePicker(FxRenamableDisplay selectedFxRenamableDisplay)
		{
			m_effectContextMenu.Tag     = selectedFxRenamableDisplay;
			selectedFxRenamableDisplay.ContextMenu           = m_effectContextMenu;
			m_effectContextMenu.PlacementTarget = selectedFxRenamableDisplay.Tag as UIElement;
			m_effectContextMenu.Placement       = PlacementMode.Right;
			
			m_effectContextMenu.IsOpen          = !m_effectContextMenu.IsOpen;
		}
		
		/// <summary>
		/// The menu is rebuilt, the current slot's type is re-checked in the new items, and the
		/// panel goes back to the effect controls.
		/// </summary>
		private void FxList_FxListChanged(object sender, EventArgs e)
		{
			ResetEffectsMenu();
			SetMenuItemsCheckedState(m_effectContextMenu.Items);
			ShowEffectView();
		}
		
		private MenuItem MakeRecentEffectsCategoryMenuItem()
		{
			MenuItem result;

			result = new MenuItem
			{
				Header     = "Recent",
				IsEnabled  = false
			};

			result.TouchUp += parentItem_TouchUp;
			result.Style    = m_fxListMenuItemStyle;

			return result;
		}
		
		/// <summary>
		/// Recent entries show the channel mode and the full rack name on two lines. Their enabled
		/// state is copied from the item that was pressed, and ResetEffectsMenu updates it on each
		/// rebuild.
		/// </summary>
		private MenuItem MakeRecentEffectTypeMenuItem(RackEffect rackEffect, bool isInitiallyEnabled)
		{
			var result = new MenuItem
			{
				Tag        = rackEffect,
				Header     = ChannelModesUtilities.GetChannelModeDescription(rackEffect.ChannelMode) + ":" + Environment.NewLine +
				             EffectsRackTypeNames.FullDisplayName(rackEffect.RackType),
				IsEnabled  = isInitiallyEnabled,
				Style	   = m_fxListMenuItemStyle
			};

			result.PreviewMouseLeftButtonUp += EffectTypeItem_MouseLeftButtonUp;
			result.TouchUp += EffectTypeItem_TouchUp;

			return result;
		}

		/// <summary>
		/// The tuple is (rack type, availability, block count). The item is enabled only when the
		/// status is Available; other types still appear but greyed out.
		/// </summary>
		private MenuItem MakeEffectTypeMenuItem(ChannelModes mode, Tuple<EffectsRackType, EffectStatus, int> data)
		{
			var result = new MenuItem
			{
				Tag = new RackEffect
				{
					RackType = data.Item1,
					ChannelMode = mode,
					NumBlocks = data.Item3,
					FormatId = ChannelModesUtilities.GetFormatId(mode)
				},
				Header = EffectsRackTypeNames.MenuContextDisplayName(data.Item1),
				IsEnabled = data.Item2 == EffectStatus.Available,
				Style = m_fxListMenuItemStyle
			};

			result.PreviewMouseLeftButtonUp += EffectTypeItem_MouseLeftButtonUp;
			result.TouchUp						+= EffectTypeItem_TouchUp;

			return result;
		}

		private MenuItem MakeEffectCategoryMenuItem(EffectCategory category)
		{
			var result = new MenuItem();

			result.Header = EffectCategoryFilter.DisplayName(category);

			result.TouchUp += parentItem_TouchUp;

			result.Style = m_fxListMenuItemStyle;

			return result;
		}

		/// <summary>
		/// Returns null both when the category has no child containers and when none of its
		/// children produced items, so empty categories never appear in the menu.
		/// </summary>
		private MenuItem BuildEffectCategoryMenuItemSubTree(EffectCategory category, int categoryLevel, ChannelEffects chanEffects)
		{
			var childContainers = EffectCategoryFilter.GetChildContainers(category, categoryLevel);

			if (childContainers.Count == 0)
			{
				return null;
			}

			var result = MakeEffectCategoryMenuItem(category);

			AttachChildren(result, childContainers, chanEffects, categoryLevel + 1);

			if (result.Items.Count == 0)
			{
				result = null;
			}

			return result;
		}

		 /// <summary>
		 /// Type containers add one leaf for each effect in chanEffects that matches the type.
		 /// Category containers recurse one level deeper, and a subtree is attached only when it is
		 /// not null.
		 /// </summary>
		 private void AttachChildren(MenuItem parent, IEnumerable<EffectMenuItemContainer> childContainers, ChannelEffects chanEffects, int childLevel)
		{
			foreach (var childContainer in childContainers)
			{
				if (childContainer is EffectTypeMenuItemContainer)
				{
					 var matchingEffectsList = chanEffects.Effects;

					 foreach (var matchingEffect in EffectCategoryFilter.FilterByType(matchingEffectsList, ((EffectTypeMenuItemContainer)childContainer).Type))
					 {
						 var rackMenuItem = MakeEffectTypeMenuItem(chanEffects.ChannelMode, matchingEffect);

						 parent.Items.Add(rackMenuItem);
					 }
				}
				else if (childContainer is EffectCategoryMenuItemContainer)
				{
					var cat = ((EffectCategoryMenuItemContainer)childContainer).Category;
					var dynamicRackSubTree = BuildEffectCategoryMenuItemSubTree(cat, childLevel, chanEffects);
					
					if (dynamicRackSubTree != null)
					{
						parent.Items.Add(dynamicRackSubTree);
					}
				}
			}
		}

		private MenuItem MakeChannelModeMenuItem(ChannelEffects chanEffects)
		{
			var result = new MenuItem
			{
				Header = ChannelModesUtilities.GetChannelModeDescription(chanEffects.ChannelMode),
				Tag = chanEffects.ChannelMode,
				Style=m_fxListMenuItemStyle
			};

			// The None channel mode is a selectable leaf holding an empty RackEffect, checked and
			// enabled by default, rather than a submenu like the other modes.
			if (chanEffects.ChannelMode == ChannelModes.None)
			{
				result.Header = "None";
				result.Tag = new RackEffect();

				result.PreviewMouseLeftButtonUp += EffectTypeItem_MouseLeftButtonUp;
				result.TouchUp += EffectTypeItem_TouchUp;
				result.IsChecked = true;
				result.IsEnabled = true;
			}
			else
			{
				result.TouchUp += parentItem_TouchUp;

				var childContainers = EffectCategoryFilter.GetChildContainers(chanEffects.ChannelMode);
				AttachChildren(result, childContainers, chanEffects, 0);

				// A channel mode with no available effects in any category is dropped by returning
				// null.
				if (result.Items.Count == 0)
				{
					result = null;
				}
			}

			return result;
		}

		/// <summary>
		/// Clearing the items first also detaches m_recentEffectsMenuItem from the menu; in WPF an
		/// element can have only one parent, so this lets it be added again below.
		/// </summary>
		private void ResetEffectsMenu()
		{
			m_effectContextMenu.Items.Clear();
			var fxListDisplayList = (DataContext as EffectsViewModel)?.FxList.FxListDisplayList
			             ?? null;
			if (fxListDisplayList != null)
			{
				var effectsToRemove = new List<MenuItem>();
				// Reconciles recent entries with the new list. An entry stays only if some channel
				// group with the same mode still lists its rack type, and its enabled state then
				// follows that effect's availability.
				foreach (var recentItem in m_recentEffectsMenuItem.Items.OfType<MenuItem>())
				{
					if (recentItem.Tag is RackEffect rackEffect)
					{
						var isEnabled = false;

						foreach (var chanEffects in fxListDisplayList.Where(
							         chanEffects => chanEffects.ChannelMode == rackEffect.ChannelMode))
						{
							var matchEffect = chanEffects.Effects.FirstOrDefault(effect => effect.Item1 == rackEffect.RackType);
							
							if (matchEffect != null)
							{
								recentItem.IsEnabled = matchEffect.Item2 == EffectStatus.Available;
								isEnabled = true;
								break;
							}
						}

						if (isEnabled == false)
						{
							effectsToRemove.Add(recentItem);
						}
					}
				}

				// Removal is done after the scan because the item collection cannot be changed
				// while it is being enumerated.
				foreach (var effectToRemove in effectsToRemove)
				{
					m_recentEffectsMenuItem.Items.Remove(effectToRemove);
				}

				m_recentEffectsMenuItem.IsEnabled = m_recentEffectsMenuItem.Items.Count > 0;

				// Fx menu display
				foreach (var chanEffects in fxListDisplayList)
				{
					var cm = MakeChannelModeMenuItem(chanEffects);

					if (cm != null)
					{
						m_effectContextMenu.Items.Add(cm);
						// The Recent submenu is placed between separators right after the None
						// item; if the list has no None group, Recent does not appear.
						if (chanEffects.ChannelMode == ChannelModes.None)
						{
							m_effectContextMenu.Items.Add(new Separator());
							m_effectContextMenu.Items.Add(m_recentEffectsMenuItem);
							m_effectContextMenu.Items.Add(new Separator());
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up the logical tree marking each MenuItem parent as checked, so the path to the
		/// selected type is highlighted. The Recent submenu itself is skipped, but the walk
		/// continues above it.
		/// </summary>
		private void SetAllAncestorsChecked(MenuItem item)
		{
			if (item.Parent is MenuItem parentMenuItem)
			{
				if (parentMenuItem != m_recentEffectsMenuItem)
				{
					parentMenuItem.IsChecked = true;
				}

				SetAllAncestorsChecked(parentMenuItem);
			}
		}

		/// <summary>
		/// Recurses through the whole menu. Each level is unchecked before its items are tested, so
		/// ancestors checked by deeper calls are not undone. Recent entries that match are checked
		/// too, which is why SetAllAncestorsChecked skips their parent.
		/// </summary>
		private void SetMenuItemsCheckedState(ItemCollection items)
		{
			if ((DataContext as EffectsViewModel)?.EffectContentViewModel.SelectedFxSlot != null)
			{
				var selectedFxTypeRackEffect = ((EffectsViewModel)DataContext).EffectContentViewModel.SelectedFxSlot.FxDisplayViewModel.RackEffectType;
				var selectedFxType           = selectedFxTypeRackEffect.ChannelMode;
				var selectedEffectsRackType  = selectedFxTypeRackEffect.RackType;

				foreach (var item in items.OfType<MenuItem>())
				{
					item.IsChecked = false;
				}

				foreach (var item in items.OfType<MenuItem>())
				{
					if (item.Tag is RackEffect)
					{
						var rackEffect = (RackEffect)(item).Tag;
						if (rackEffect.ChannelMode == selectedFxType &&
						    rackEffect.RackType == selectedEffectsRackType)
						{
							item.IsChecked = true;
							SetAllAncestorsChecked(item);
						}
					}
					SetMenuItemsCheckedState(item.Items);
				}
			}
		}

		/// <summary>
		/// With no target display the picker only returns to the effect view. Otherwise the change
		/// is requested through the slot's view model, not applied here.
		/// </summary>
		private void SetSlotType(FxRenamableDisplay selectedFxRenamableDisplay, RackEffect rackEffect)
		{
			if (selectedFxRenamableDisplay == null)
			{
				ShowEffectView();
				return;
			}
			
			if (selectedFxRenamableDisplay.DataContext is FxSlotViewModel fxSlotViewModel)
			{
				fxSlotViewModel.RequestSetSelectedEffect(rackEffect);
			}
		}
		
		private void EffectTypeItem_TouchUp(object sender, TouchEventArgs e)
		{
			if (!(sender is MenuItem item))
			{
				return;
			}
			HandleEffectTypeItemPress(item);
		}
		
		private void EffectTypeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!(sender is MenuItem menuItem))
			{
				return;
			}

			HandleEffectTypeItemPress(menuItem);
		}
		
		/// <summary>
		/// Mouse and touch both end here. A press is ignored unless the item carries a RackEffect
		/// and the menu was opened for a display.
		/// </summary>
		private void HandleEffectTypeItemPress(MenuItem item)
		{
			if (item == null)
				return;

			var rackEffect = item.Tag as RackEffect;
			if (rackEffect == null)
				return;

			var fxDisplay = m_effectContextMenu.Tag as FxRenamableDisplay;
			if (fxDisplay == null)
				return;

			SetSlotType(fxDisplay, rackEffect);

			m_effectContextMenu.IsOpen = false;
			
			// Choosing NoType clears the slot without being added to Recent.
			if (rackEffect.RackType != EffectsRackType.NoType)
			{
				m_recentEffectsMenuItem.IsEnabled = true;

				MenuItem existingRecentItem = null;
				foreach (var recentItem in m_recentEffectsMenuItem.Items.OfType<MenuItem>())
				{
					var rackEffectInSubMenu = recentItem.Tag as RackEffect;
					if (rackEffectInSubMenu != null &&
					    (rackEffectInSubMenu.ChannelMode == rackEffect.ChannelMode) &&
					    rackEffectInSubMenu.RackType == rackEffect.RackType)
					{
						existingRecentItem = recentItem;
						break;
					}
				}

				// Recent acts as a most-recent-first list: an existing entry with the same mode
				// and type is moved to the top; otherwise a new entry is inserted at the top.
				if (existingRecentItem != null)
				{
					m_recentEffectsMenuItem.Items.Remove(existingRecentItem);
					m_recentEffectsMenuItem.Items.Insert(0, existingRecentItem);
				}
				else
				{
					m_recentEffectsMenuItem.Items.Insert(0, MakeRecentEffectTypeMenuItem(rackEffect, item.IsEnabled));
				}

				// Each press adds at most one entry, so this drops whatever is past the tenth
				// position.
				if (m_recentEffectsMenuItem.Items.Count > MaxNumberOfRecentEffects)
				{
					for (var i = MaxNumberOfRecentEffects; i < m_recentEffectsMenuItem.Items.Count; i++)
					{
						m_recentEffectsMenuItem.Items.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Category and channel-mode items open their submenu as soon as a touch is released over
		/// them.
		/// </summary>
		private static void parentItem_TouchUp(object sender, TouchEventArgs e)
		{
			((MenuItem) sender).IsSubmenuOpen = true;
		}
		
		/// <summary>
		/// Key buttons work only with a real rack type. Losing the type returns the panel to the
		/// effect controls, and the menu checks are refreshed to match the new type.
		/// </summary>
		private void SelectedFxSlot_RackTypeChanged(RackEffect rackType)
		{
			if (rackType != null && rackType.RackType != EffectsRackType.NoType)
			{
				KeyButtonsGrid.IsEnabled = true;
			}
			else
			{
				KeyButtonsGrid.IsEnabled = false;
				ShowEffectView();
			}

			SetMenuItemsCheckedState(m_effectContextMenu.Items);
		}
		
		/// <summary>
		/// With one source or none there is nothing to choose between, so the view-source button is
		/// disabled and its menu emptied.
		/// </summary>
		private void SelectedFxSlot_RackSlavesAndLabelsChanged(List<Tuple<int, string>> rackSlavesAndLabels)
		{
			if (rackSlavesAndLabels.Count <= 1)
			{
				ViewSourceButton.IsEnabled = false;
				m_effectSourceContextMenu.Items.Clear();
				return;
			}

			ViewSourceButton.IsEnabled = true;
		}

		/// <summary>
		/// An unchecked route button switches to the routing menu, and a checked one returns to the
		/// effect controls. In both branches Checked is set explicitly just before
		/// Presentation.ToggleDisplayState is called with the routing view and that button.
		/// </summary>
		private void RouteButtonClicked(object sender, RoutedEventArgs e)
		{
			if (!(sender is PriroraButton buttonClicked))
			{
				return;
			}
			if (buttonClicked.Checked == false)
			{
				ShowRouteView(buttonClicked);
				buttonClicked.Checked = false;
				Presentation.ToggleDisplayState(RoutingMenuView, buttonClicked);
			}
			else
			{
				ShowEffectView();
				buttonClicked.Checked = true;
                Presentation.ToggleDisplayState(RoutingMenuView, buttonClicked);
			}
		}
		
		/// <summary>
		/// Preset buttons act as toggles: pressing an unchecked one opens the preset browser, and
		/// pressing the checked one returns to the effect controls.
		/// </summary>
		private void PresetButtonClicked(object sender, RoutedEventArgs e)
		{
			if (!(sender is PriroraButton buttonClicked))
			{
				return;
			}
			if (buttonClicked.Checked == false)
			{
				ShowPresetView(buttonClicked);
			}
			else
			{
				ShowEffectView();
			}
		}
		
		/// <summary>
		/// Each Show method makes exactly one of the three panels visible and unchecks all five
		/// route and preset buttons; the route and preset views then re-check the button that
		/// opened them.
		/// </summary>
		private void ShowRouteView(PriroraButton buttonClicked)
		{
			FxControlGrid.Visibility			 = Visibility.Collapsed;
			PresetBrowserView.Visibility		 = Visibility.Collapsed;
			RoutingMenuView.Visibility = Visibility.Visible;

			VisuallyDecheckPresetAndRouteButtons();
			buttonClicked.Checked = true;	
		}
		
		private void ShowPresetView(PriroraButton buttonClicked)
		{
			RoutingMenuView.Visibility = Visibility.Collapsed;
			FxControlGrid.Visibility			 = Visibility.Collapsed;
			PresetBrowserView.Visibility		 = Visibility.Visible;
			
			VisuallyDecheckPresetAndRouteButtons();
			buttonClicked.Checked = true;
		}
		
		/// <summary>
		/// Leaves every route and preset button unchecked, which EffectsPageOpenedOrClosed uses to
		/// decide to show the controls grid on reopening.
		/// </summary>
		private void ShowEffectView()
		{
			RoutingMenuView.Visibility = Visibility.Collapsed;
			PresetBrowserView.Visibility		 = Visibility.Collapsed;
			FxControlGrid.Visibility			 = Visibility.Visible;
			
			VisuallyDecheckPresetAndRouteButtons();
		}
		
		private void VisuallyDecheckPresetAndRouteButtons()
		{
			FxRackPresetButton.Checked    = false;
			FxSlotPresetButton.Checked    = false;
			RouteKeyButton.Checked        = false;
			RouteInputButton.Checked      = false;
			RouteOutputButton.Checked     = false;
		}
		
		private void EffectsView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			s_detailsActiveControl?.Send(IsVisible ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
		}
		
		/// <summary>
		/// Clicking only flips Checked; opening and closing the menu is handled in
		/// ViewSourceButton_OnCheckedChanged.
		/// </summary>
		private void ViewSourceButton_OnClick(object sender, RoutedEventArgs e)
		{
			ViewSourceButton.Checked = !ViewSourceButton.Checked;
		}

		/// <summary>
		/// Nothing happens when the button has no context menu. Otherwise the Checked state drives
		/// the menu, which opens to the left of the button.
		/// </summary>
		private void ViewSourceButton_OnCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (!(DataContext is EffectsViewModel viewModel))
			{
				return;
			}

			if (ViewSourceButton.ContextMenu != null)
			{
				if (ViewSourceButton.Checked)
				{
					ViewSourceButton.ContextMenu.PlacementTarget = ViewSourceButton;
					ViewSourceButton.ContextMenu.Placement       = PlacementMode.Left;
					ViewSourceButton.ContextMenu.IsOpen          = true;
				}
				else
				{
					ViewSourceButton.ContextMenu.IsOpen = false;
				}
			}
		}

		/// <summary>
		/// Keeps the button's state in step when the menu closes by other means, such as a click
		/// outside it.
		/// </summary>
		private void ViewSourceContextMenu_OnClosed(object sender, RoutedEventArgs e)
		{
			ViewSourceButton.Checked = false;
		}

		private void ViewSourceMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			HandleViewSoureMenuItemOnClick(sender);
		}

		private void ViewSourceMenuItem_OnTouchUp(object sender, TouchEventArgs e)
		{
			// Touch releases are processed only when ProcessUtil allows it; otherwise the click
			// handler handles the press.
			if (!ProcessUtil.ShouldHandleTouchEvents)
			{
				return;
			}
			HandleViewSoureMenuItemOnClick(sender); 
		}

		private void HandleViewSoureMenuItemOnClick(object sender)
		{
			if (!(DataContext is EffectsViewModel viewModel))
			{
				return;
			}

			if (!(sender is MenuItem menuItem))
			{
				return;
			}

			// Each source menu item's DataContext is expected to be a SlaveAndLabel entry, and its
			// slave number is sent to the source view model.
			var slaveAndLabel = (EffectsViewSourceViewModel.SlaveAndLabel)menuItem.DataContext;
			viewModel.EffectContentViewModel.Effects.SourceView.SetSlaveRegular(slaveAndLabel.SlaveNum);

			if (ViewSourceButton.ContextMenu != null)
			{
				ViewSourceButton.ContextMenu.IsOpen = false;
			}
		}
	}
}
