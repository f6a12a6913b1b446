namespace PRIRORA.BrariTor.Views
{
	public class SmallScreenCompressorMeter : PRIRORA.GUIFramework.Assigner.AssignerControlView, System.Windows.Markup.IComponentConnector
	{
		internal SmallScreenCompressorMeter rootElement;
		private bool contentLoaded;

		public SmallScreenCompressorMeter()
		{
			DataContext = new PRIRORA.UIFramework.Assigner.MeterViewModel();
			InitializeComponent();
			SetBinding(MaxDisplayBarsProperty, "MaxDisplayBars");
		}

		public static readonly System.Windows.DependencyProperty MaxDisplayBarsProperty =
		System.Windows.DependencyProperty.Register("MaxDisplayBars", typeof(int), typeof(SmallScreenCompressorMeter),
		new System.Windows.PropertyMetadata(OnMaxDisplayBarsPropertyChanged));

		private static void OnMaxDisplayBarsPropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			var control = (SmallScreenCompressorMeter)source;
			var meterViewModel = control.DataContext as PRIRORA.UIFramework.Assigner.MeterViewModel;
			if (meterViewModel != null)
				meterViewModel.MaxDisplayBars = control.MaxDisplayBars;
		}

		/// <summary>
		/// The maximum number of meter bars to display.
		/// </summary>
		public int MaxDisplayBars
		{
			get { return (int)GetValue(MaxDisplayBarsProperty); }
			set { SetValue(MaxDisplayBarsProperty, value); }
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
			System.Uri resourceLocater = new System.Uri("/BrariTor;component/views/smallscreencompressormeter.xaml", System.UriKind.Relative);
			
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
				this.rootElement = ((SmallScreenCompressorMeter)(target));
				return;
			}
			this.contentLoaded = true;
		}
	}
}
