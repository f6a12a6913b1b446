namespace PRIRORA.BrariTor.Views
{
	public class CueListDisplay : PRIRORA.GUIFramework.Assigner.AssignerControlView, System.Windows.Markup.IComponentConnector
	{
		private PRIRORA.ViewModel.CueAutomation.CueNavigatorDisplayViewModel viewModel;
		private global::BrariTor.EmulatorLoaderPaneSite editMode;
		
		internal CueListDisplay rootElement;
		private bool contentLoaded;

		public CueListDisplay()
		{
			viewModel = new PRIRORA.ViewModel.CueAutomation.CueNavigatorDisplayViewModel();
			DataContext = viewModel;
			InitializeComponent();
		}
		
		public static readonly System.Windows.DependencyProperty CheckedCueParamProperty =
			System.Windows.DependencyProperty.Register("CheckedCueParam", typeof(PRIRORA.ViewModel.CueAutomation.CueElements), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(PRIRORA.ViewModel.CueAutomation.CueElements.CueName | PRIRORA.ViewModel.CueAutomation.CueElements.IsChecked));
		public static readonly System.Windows.DependencyProperty EditIsCheckedProperty =
			System.Windows.DependencyProperty.Register("EditIsChecked", typeof(bool), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(false));
		public static readonly System.Windows.DependencyProperty EditIsInhibitedProperty =
			System.Windows.DependencyProperty.Register("EditIsInhibited", typeof(bool), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(false));
		public static readonly System.Windows.DependencyProperty EditIsSelectedProperty =
			System.Windows.DependencyProperty.Register("EditIsSelected", typeof(bool), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(false, OnEditIsSelectedProperty));
		public static readonly System.Windows.DependencyProperty EditListProperty =
			System.Windows.DependencyProperty.Register("EditList", typeof(System.Collections.Generic.List<int>), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(OnEditListProperty));
		public static readonly System.Windows.DependencyProperty CueNameProperty =
			System.Windows.DependencyProperty.Register("CueName", typeof(string), typeof(CueListDisplay), new System.Windows.UIPropertyMetadata("", CueNamePropertyChanged));
		public static readonly System.Windows.DependencyProperty CueNotesProperty =
			System.Windows.DependencyProperty.Register("CueNotes", typeof(string), typeof(CueListDisplay), new System.Windows.UIPropertyMetadata("", CueNotesPropertyChanged));
		public static readonly System.Windows.DependencyProperty SceneStoreFilterIsActiveProperty =
			System.Windows.DependencyProperty.Register("SceneStoreFilterIsActive", typeof(bool), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(false));
		public static readonly System.Windows.DependencyProperty SceneRecallFilterIsActiveProperty =
			System.Windows.DependencyProperty.Register("SceneRecallFilterIsActive", typeof(bool), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(false));
		public static readonly System.Windows.DependencyProperty SceneCrossfadeFilterIsActiveProperty =
			System.Windows.DependencyProperty.Register("SceneCrossfadeFilterIsActive", typeof(bool), typeof(CueListDisplay), new System.Windows.FrameworkPropertyMetadata(false));
		public static readonly System.Windows.RoutedEvent StartCueEditEvent =
			System.Windows.EventManager.RegisterRoutedEvent("StartCueEdit", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(CueListDisplay));
				
		public PRIRORA.ViewModel.CueAutomation.CueElements CheckedCueParam
		{
			get { return (PRIRORA.ViewModel.CueAutomation.CueElements)GetValue(CheckedCueParamProperty); }
			set { SetValue(CheckedCueParamProperty, value); }
		}
		
		public bool EditIsChecked
		{
			get { return (bool)GetValue(EditIsCheckedProperty); }
			set { SetValue(EditIsCheckedProperty, value); }
		}
		public bool EditIsInhibited
		{
			get { return (bool)GetValue(EditIsInhibitedProperty); }
			set { SetValue(EditIsInhibitedProperty, value); }
		}

		private static void OnEditIsSelectedProperty(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			CueListDisplay control = (CueListDisplay)source;
			if ((bool)e.NewValue == false)
			{
				control.editMode = global::BrariTor.EmulatorLoaderPaneSite.childHandler;
			}
		}
		public bool EditIsSelected
		{
			get { return (bool)GetValue(EditIsSelectedProperty); }
			set { SetValue(EditIsSelectedProperty, value); }
		}
		private static void OnEditListProperty(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			CueListDisplay control = (CueListDisplay)source;
			if (control.EditList.Count == 0)
			{
				control.EditIsSelected = false;
			}
		}
		public System.Collections.Generic.List<int> EditList
		{
			get { return (System.Collections.Generic.List<int>)GetValue(EditListProperty); }
			set { SetValue(EditListProperty, value); }
		}

		private static void CueNamePropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			CueListDisplay control = (CueListDisplay)source;
			control.viewModel.SetCueNewName(control.CueName);
		}

		public string CueName
		{
			get { return (string)GetValue(CueNameProperty); }
			set { SetValue(CueNameProperty, value); }
		}
		
		private static void CueNotesPropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			CueListDisplay control = (CueListDisplay)source;
			control.viewModel.SetCueNewNotes(control.CueNotes);
		}
		
		public string CueNotes
		{
			get { return (string)GetValue(CueNotesProperty); }
			set { SetValue(CueNotesProperty, value); }
		}

		public bool SceneStoreFilterIsActive
		{
			get { return (bool)GetValue(SceneStoreFilterIsActiveProperty); }
			set { SetValue(SceneStoreFilterIsActiveProperty, value); }
		}

		public bool SceneRecallFilterIsActive
		{
			get { return (bool)GetValue(SceneRecallFilterIsActiveProperty); }
			set { SetValue(SceneRecallFilterIsActiveProperty, value); }
		}

		public bool SceneCrossfadeFilterIsActive
		{
			get { return (bool)GetValue(SceneCrossfadeFilterIsActiveProperty); }
			set { SetValue(SceneCrossfadeFilterIsActiveProperty, value); }
		}

		public PRIRORA.NetworkTypes.InputActionLib.TimecodeInputActionEventArgs TriggerTime
		{
			set { viewModel.SetTriggerTime(value); }
		}

		public bool TriggerTimeOneShot
		{
			set { viewModel.SetTriggerTimeOneShot(value); }
		}

		public bool TriggerTimeEnable
		{
			set { viewModel.SetTriggerTimeEnable(value); }
		}

		public PRIRORA.NetworkTypes.TimecodeLib.Timecode AutoTransitionTime
		{
			set { viewModel.SetAutoTransitionTime(value); }
		}

		public int GroupValue
		{
			set { viewModel.SetGroupValue(value); }
		}

		private void CueList_SelectedCueChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			if (e.OriginalSource is int)
			{
				viewModel.SetCueSelected((int)e.OriginalSource);
				
				if (EditIsChecked == true)
				{
					if (editMode == global::BrariTor.EmulatorLoaderPaneSite.sessionPosition)
					{
						viewModel.CopyCue(EditList);
					}
					else if (editMode == global::BrariTor.EmulatorLoaderPaneSite.idInstance)
					{
						viewModel.MoveCue(EditList);
					}
				}
			}
		}

		private void CueList_StartCueEdit(object sender, System.Windows.RoutedEventArgs e)
		{
			if (e.OriginalSource is PRIRORA.BrariTor.CustomControls.CueParamBorder)
			{
				if (((System.Windows.Controls.Border)e.OriginalSource).Parent is System.Windows.Controls.Grid)
				{
					System.Windows.Controls.Grid grid = (((System.Windows.Controls.Border)e.OriginalSource).Parent as System.Windows.Controls.Grid);
					if (grid.Parent is PRIRORA.BrariTor.HelperUserControls.CueParams)
					{
						if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.IsVisible)
						{
							viewModel.FireCue(((PRIRORA.BrariTor.HelperUserControls.CueParams)grid.Parent).UniqueCueID);
							return;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.cueSkip)
						{
							viewModel.SetSkipBypass(false);
							viewModel.SetCueSkip(((PRIRORA.BrariTor.HelperUserControls.CueParams)grid.Parent).UniqueCueID);
							return;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.triggerType)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationInputActionsListViewModel.Instance.SelectedActionIndex = 1;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.inputActionOne)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationInputActionsListViewModel.Instance.SelectedActionIndex = 2;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.inputActionTwo)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationInputActionsListViewModel.Instance.SelectedActionIndex = 3;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionOne)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 1;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionTwo)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 2;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionThree)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 3;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionFour)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 4;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionFive)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 5;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionSix)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 6;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionSeven)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 7;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionEight)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 8;
						}
						else if (((PRIRORA.BrariTor.CustomControls.CueParamBorder)e.OriginalSource).BorderType == PRIRORA.ViewModel.CueAutomation.CueElements.outputActionNine)
						{
							PRIRORA.ViewModel.CueAutomation.AutomationOutputActionsListViewModel.Instance.SelectedActionIndex = 9;
						}
					}
				}

			}
			
			if (e.OriginalSource is System.Windows.Controls.Border)
			{
				PRIRORA.BrariTor.HelperUserControls.CueList cueReference = GetParentCueList(e.OriginalSource as System.Windows.Controls.Border);

				if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("empty"))
				{
					if (this.EditIsChecked == true)
					{
						if (editMode == global::BrariTor.EmulatorLoaderPaneSite.sessionPosition)
						{
							viewModel.SetCueSelected(0);
							viewModel.CopyCue(EditList);
						}
						else if (editMode == global::BrariTor.EmulatorLoaderPaneSite.idInstance)
						{
							viewModel.SetCueSelected(0);
							viewModel.MoveCue(EditList);
						}
					}
					return;
				}
				else
				{
					if (cueReference != null)
					{
						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("skip"))
						{
							viewModel.SetSkipBypass(cueReference.GetBypassStatus);
						}

						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("trigger"))
						{
							viewModel.SetInputActionBypass(cueReference.GetBypassStatus, 0);
						}
						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("input"))
						{
							viewModel.SetInputActionBypass(cueReference.GetBypassStatus, cueReference.GetInputActionBypassIndex());
						}

						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("output"))
						{
							viewModel.SetOutputActionBypass(cueReference.GetBypassStatus, cueReference.GetOutputActionBypassIndex());
						}

						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("transition"))
						{
							viewModel.SetTransitionBypass(cueReference.GetBypassStatus);
						}

						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("fade"))
						{
							viewModel.SetCrossfadeBypass(cueReference.GetBypassStatus);
						}

						if (((System.Windows.Controls.Border)e.OriginalSource).Name.Contains("group"))
						{
							viewModel.SetGroupEditBypass(cueReference.GetBypassStatus);
							viewModel.SetGroupEditAll(cueReference.GetGroupEditAllStatus);
						}
					}
				}
			}
			
			RaiseStartCueEditEvent(e.OriginalSource);
		}
		
		public void OnEdit(object sender, System.Windows.RoutedEventArgs e)
		{
			if (e.OriginalSource is PRIRORA.WpfCustomControls.PriroraButton)
			{
				if (((System.Windows.FrameworkElement)((PRIRORA.WpfCustomControls.PriroraButton)e.OriginalSource)).Name.Contains("copy"))
				{
					if (((PRIRORA.WpfCustomControls.PriroraButton)e.OriginalSource).Checked == true)
					{
						editMode = global::BrariTor.EmulatorLoaderPaneSite.sessionPosition;
					}
					else
					{
						editMode = global::BrariTor.EmulatorLoaderPaneSite.childHandler;
					}
				}
				else if (((System.Windows.FrameworkElement)((PRIRORA.WpfCustomControls.PriroraButton)e.OriginalSource)).Name.Contains("move"))
				{
					if (((PRIRORA.WpfCustomControls.PriroraButton)e.OriginalSource).Checked == true)
					{
						editMode = global::BrariTor.EmulatorLoaderPaneSite.idInstance;
					}
					else
					{
						editMode = global::BrariTor.EmulatorLoaderPaneSite.childHandler;
					}
				}
				else if (((System.Windows.FrameworkElement)((PRIRORA.WpfCustomControls.PriroraButton)e.OriginalSource)).Name.Contains("del"))
				{
					viewModel.DeleteCue(EditList);
				}
			}
		}

		private PRIRORA.BrariTor.HelperUserControls.CueList GetParentCueList(System.Windows.Controls.Border border)
		{
			PRIRORA.BrariTor.HelperUserControls.CueList cueReference = null;

			if (border.Parent is System.Windows.Controls.Grid)
			{
				System.Windows.Controls.Grid grid = (border.Parent as System.Windows.Controls.Grid);
				if (grid.Parent is System.Windows.Controls.Grid)
				{
					System.Windows.Controls.Grid outerGrid = (grid.Parent as System.Windows.Controls.Grid);
					if (outerGrid.Parent is PRIRORA.BrariTor.HelperUserControls.CueList)
					{
						cueReference = outerGrid.Parent as PRIRORA.BrariTor.HelperUserControls.CueList;
					}
				}
			}

			return cueReference;
		}
						
		// Routed event declaration.
		public event System.Windows.RoutedEventHandler StartCueEdit
		{
			add { AddHandler(StartCueEditEvent, value); }
			remove { RemoveHandler(StartCueEditEvent, value); }
		}
		
		// Raises the StartCueEdit event.
		private void RaiseStartCueEditEvent(object source)
		{
			System.Windows.RoutedEventArgs newEventArgs = new System.Windows.RoutedEventArgs(StartCueEditEvent);
			newEventArgs.Source = source;
			RaiseEvent(newEventArgs);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/BrariTor;component/views/cuelistdisplay.xaml", System.UriKind.Relative);
			
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
		
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch(connectionId)
			{
				case 1:
				this.rootElement = ((CueListDisplay)(target));
				return;
			}
			this.contentLoaded = true;
		}
	}
}
