using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
	/// <summary>
	/// A view for the <see cref="ButtonViewModel"/> class.
	/// </summary>
	[StyleTypedProperty(Property="ButtonStyle", StyleTargetType=typeof(PriroraButton))]
	public class ButtonView : AssignerControlView
	{
		/// <summary>
		/// The dependency property for the ButtonStyle.
		/// </summary>
		public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register(
			nameof(ButtonStyle), typeof(Style), typeof(ButtonView),
			new UIPropertyMetadata(Application.Current.TryFindResource(typeof(PriroraButton))));

		/// <summary>
		/// The dependency property for the Checked state.
		/// </summary>
		public static readonly DependencyProperty CheckedProperty = PriroraButton.CheckedProperty.AddOwner(
			typeof(ButtonView), new UIPropertyMetadata(CheckedPropertyChanged));

		/// <summary>
		/// Initialises a new instance of the <see cref="ButtonView"/> class.
		/// </summary>
		public ButtonView()
		{
		}

		/// <summary>
		/// Gets or sets the style to apply to the button.
		/// </summary>
		/// <value>
		/// The <see cref="Style"/> to apply to the button.
		/// </value>
		public Style ButtonStyle
		{
			// The default style is looked up once, when the type is first initialised, so a
			// resource added to the application later is not picked up as the default.
			get => (Style)GetValue(ButtonStyleProperty);
			set => SetValue(ButtonStyleProperty, value);
		}

		/// <summary>
		/// Registered as the change callback for the Checked property added from PriroraButton; it
		/// takes no action, so changes only flow through bindings.
		/// </summary>
		private static void CheckedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Gets or sets the checked state.
		/// </summary>
		public bool Checked
		{
			get => (bool)GetValue(CheckedProperty);
			set => SetValue(CheckedProperty, value);
		}

		/// <summary>
		/// The dependency property for when the assigner is allowed to be enabled.
		/// </summary>
		public static readonly DependencyProperty AllowEnablingProperty = DependencyProperty.Register(
			"AllowEnabling", typeof(bool), typeof(ButtonView), new PropertyMetadata(true));

		/// <summary>
		/// Gets or sets a value indicating whether the assigner is allowed to be enabled.
		/// </summary>
		public bool AllowEnabling
		{
			// Defaults to true, so the assigner may be enabled unless this is set to false.
			get => (bool)GetValue(AllowEnablingProperty);
			set => SetValue(AllowEnablingProperty, value);
		}
	}
}
