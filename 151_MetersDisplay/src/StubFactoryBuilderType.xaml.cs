using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
	public class StubFactoryBuilderType : Window, IComponentConnector
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MetersDisplayMainWindow", isBeginCalled: true);

		private readonly AssignerVariable<IntPtr> metersPanelHandle;

		private readonly AssignerVariable<bool> masterMeterVisible;

		internal ConditionBuilderType meter1;

		private readonly ConditionBuilderType[] meters;

		internal ConditionBuilderType meter2;

		internal ConditionBuilderType meter3;

		internal ConditionBuilderType meter4;

		internal ConditionBuilderType meter5;

		internal ConditionBuilderType meter6;

		internal ConditionBuilderType meter7;

		internal ConditionBuilderType meter8;

		internal ConditionBuilderType meter9;

		internal ConditionBuilderType meter10;

		internal ConditionBuilderType meter11;

		internal ConditionBuilderType meter12;

		internal ConditionBuilderType masterMeter;

		private bool contentLoaded;

		public StubFactoryBuilderType()
		{
			InitializeComponent();
			metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.Meter);
			masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.Meter);
			masterMeterVisible.OnValueChanged += OnMasterMeterVisibleChanged;
			ConditionBuilderType[] array = new ConditionBuilderType[12]
			{
				meter1, meter2, meter3, meter4, meter5, meter6, meter7, meter8, meter9, meter10, 
				meter11, meter12
			};
			meters = array;
			DeviceSiteBuilderType.OnMakeInitialAssignments += MakeInitialAssignments;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.System && e.SystemKey == Key.F4)
			{
				e.Handled = true;
			}

			base.OnKeyDown(e);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			IntPtr handle = new WindowInteropHelper(this).Handle;
			Win32API.ShowWindow(handle, 0);
			metersPanelHandle.Value = handle;
		}

		private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			Activate();
		}

		private void OnMasterMeterVisibleChanged(string propertyName, bool isMasterMeterDisplayVisible)
		{
			if (base.Dispatcher.CheckAccess())
			{
				masterMeter.Visibility = isMasterMeterDisplayVisible ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				base.Dispatcher.Invoke(new Action(() =>
				{
					masterMeter.Visibility = isMasterMeterDisplayVisible ? Visibility.Visible : Visibility.Collapsed;
				}));
			}
		}

		private void MakeInitialAssignments()
		{
			DeviceSiteBuilderType.OnMakeInitialAssignments -= MakeInitialAssignments;
			new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Path, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Device, 0, 0));
			ControlGroupId controlGroup = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.MasterPath, 0, 0);
			FunctionGroupId functionGroup = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.MasterPath, 0, 0);
			Singleton<GroupManager>.Instance.Assign(controlGroup, functionGroup);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocator = new Uri("/MetersDisplay;component/mainwindow.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateDelegate(System.Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((StubFactoryBuilderType)target).Loaded += Window_Loaded;
				((StubFactoryBuilderType)target).PreviewTouchDown += Window_PreviewTouchDown;
				break;
			case 2:
				meter1 = (ConditionBuilderType)target;
				break;
			case 3:
				meter2 = (ConditionBuilderType)target;
				break;
			case 4:
				meter3 = (ConditionBuilderType)target;
				break;
			case 5:
				meter4 = (ConditionBuilderType)target;
				break;
			case 6:
				meter5 = (ConditionBuilderType)target;
				break;
			case 7:
				meter6 = (ConditionBuilderType)target;
				break;
			case 8:
				meter7 = (ConditionBuilderType)target;
				break;
			case 9:
				meter8 = (ConditionBuilderType)target;
				break;
			case 10:
				meter9 = (ConditionBuilderType)target;
				break;
			case 11:
				meter10 = (ConditionBuilderType)target;
				break;
			case 12:
				meter11 = (ConditionBuilderType)target;
				break;
			case 13:
				meter12 = (ConditionBuilderType)target;
				break;
			case 14:
				masterMeter = (ConditionBuilderType)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}
	}
}
