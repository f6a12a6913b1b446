/*
 * Attached properties that keyboard-related settings hang on any element: character set, paragraph
 * display, password mode, an alternate display location, hide-when-not-visible, keyboard
 * visibility, keyboard-window text, allow-OK-if-invalid and real-value linking mode. Each property
 * has a static Set and Get pair so XAML can use attached-property syntax. KeyboardVisible is the
 * only one with a change callback: it raises the bubbling KeyboardVisibleChanged routed event, so
 * ancestors can react when the flag on a child flips.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
	public static class Behaviours
	{
		#region CharacterSet

		/// <summary>
		/// Elements that never set this property report CharacterSet.Common.
		/// </summary>
		public static readonly DependencyProperty CharacterSetProperty =
			DependencyProperty.RegisterAttached(
			"CharacterSet",
			typeof(CharacterSet),
			typeof(Behaviours),
			new PropertyMetadata(CharacterSet.Common));

		public static void SetCharacterSet(DependencyObject element, CharacterSet value)
		{
			element.SetValue(CharacterSetProperty, value);
		}

		public static CharacterSet GetCharacterSet(DependencyObject element)
		{
			return (CharacterSet)element.GetValue(CharacterSetProperty);
		}

		#endregion

		#region ParagraphDisplay

		public static readonly DependencyProperty ParagraphDisplayProperty =
			DependencyProperty.RegisterAttached(
			"ParagraphDisplay",
			typeof(bool),
			typeof(Behaviours),
			new UIPropertyMetadata(false));

		public static void SetParagraphDisplay(DependencyObject element, bool value)
		{
			element.SetValue(ParagraphDisplayProperty, value);
		}

		public static bool GetParagraphDisplay(DependencyObject element)
		{
			return (bool)element.GetValue(ParagraphDisplayProperty);
		}

		#endregion

		#region PasswordMode

		/// <summary>
		/// No metadata is given, so WPF uses default(bool), which is false, just like the
		/// properties that state false explicitly.
		/// </summary>
		public static readonly DependencyProperty PasswordModeProperty =
			DependencyProperty.RegisterAttached(
			"PasswordMode",
			typeof(bool),
			typeof(Behaviours));

		public static void SetPasswordMode(DependencyObject element, bool value)
		{
			element.SetValue(PasswordModeProperty, value);
		}

		public static bool GetPasswordMode(DependencyObject element)
		{
			// The unboxing cast works because the property is typed bool, so GetValue always
			// returns a boxed bool.
			return (bool)element.GetValue(PasswordModeProperty);
		}

		#endregion

		#region AlternateDisplayLocation

		/// <summary>
		/// Typed as object with no metadata, so it accepts any value and reads as null until set.
		/// </summary>
		public static readonly DependencyProperty AlternateDisplayLocationProperty =
			DependencyProperty.RegisterAttached(
			"AlternateDisplayLocation",
			typeof(object),
			typeof(Behaviours));

		public static void SetAlternateDisplayLocation(DependencyObject element, object value)
		{
			element.SetValue(AlternateDisplayLocationProperty, value);
		}

		public static object GetAlternateDisplayLocation(DependencyObject element)
		{
			return element.GetValue(AlternateDisplayLocationProperty);
		}

		#endregion

		#region HideKeyboardWhenNotVisible

		public static readonly DependencyProperty HideKeyboardWhenNotVisibleProperty =
			DependencyProperty.RegisterAttached(
			"HideKeyboardWhenNotVisible",
			typeof(bool),
			typeof(Behaviours),
			new UIPropertyMetadata(false));

		public static void SetHideKeyboardWhenNotVisible(DependencyObject element, bool value)
		{
			element.SetValue(HideKeyboardWhenNotVisibleProperty, value);
		}

		public static bool GetHideKeyboardWhenNotVisible(DependencyObject element)
		{
			return (bool)element.GetValue(HideKeyboardWhenNotVisibleProperty);
		}

		#endregion

		#region KeyboardVisible

		/// <summary>
		/// The callback fires only when the effective value actually changes, so setting the same
		/// value again raises no event. Elements that are not UIElements cannot raise routed events
		/// and are skipped.
		/// </summary>
		public static readonly DependencyProperty KeyboardVisibleProperty =
			DependencyProperty.RegisterAttached(
			"KeyboardVisible",
			typeof(bool),
			typeof(Behaviours),
			new UIPropertyMetadata(false, new PropertyChangedCallback(
				(dO, e) =>
				{
					// Raise the KeyboardVisibleChanged event on the element.
					UIElement element = dO as UIElement;
					if (element != null)
					{
						// KeyboardVisibleChangedEvent is read only when the callback runs, long
						// after static initialization, so declaring that field below this one does
						// no harm.
						element.RaiseEvent(new RoutedEventArgs(KeyboardVisibleChangedEvent));
					}
				})));

		/// <summary>
		/// Bubble routing lets a handler on a container catch the change from any descendant that
		/// raises it.
		/// </summary>
		public static readonly RoutedEvent KeyboardVisibleChangedEvent = EventManager.RegisterRoutedEvent(
			"KeyboardVisibleChanged",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(Behaviours));

		/// <summary>
		/// The Add/Remove handler pair lets XAML attach handlers with attached-event syntax.
		/// Objects that are not UIElements are ignored silently rather than throwing.
		/// </summary>
		public static void AddKeyboardVisibleChangedHandler(DependencyObject d, RoutedEventHandler handler)
		{
			UIElement element = d as UIElement;
			if (element != null)
			{
				element.AddHandler(KeyboardVisibleChangedEvent, handler);
			}
		}

		public static void RemoveKeyboardVisibleChangedHandler(DependencyObject d, RoutedEventHandler handler)
		{
			UIElement element = d as UIElement;
			if (element != null)
			{
				element.RemoveHandler(KeyboardVisibleChangedEvent, handler);
			}
		}

		public static void SetKeyboardVisible(DependencyObject element, bool value)
		{
			element.SetValue(KeyboardVisibleProperty, value);
		}

		public static bool GetKeyboardVisible(DependencyObject element)
		{
			return (bool)element.GetValue(KeyboardVisibleProperty);
		}

		#endregion

		#region IsKeyboardWindowText

		/// <summary>
		/// Defaults to false, so only elements marked explicitly are treated as keyboard-window
		/// text.
		/// </summary>
		public static readonly DependencyProperty IsKeyboardWindowTextProperty =
   DependencyProperty.RegisterAttached(
   "IsKeyboardWindowText",
   typeof(bool),
   typeof(Behaviours),
   new UIPropertyMetadata(false));

		public static void SetIsKeyboardWindowText(DependencyObject element, bool value)
		{
			element.SetValue(IsKeyboardWindowTextProperty, value);
		}

		public static bool GetIsKeyboardWindowText(DependencyObject element)
		{
			return (bool)element.GetValue(IsKeyboardWindowTextProperty);
		}

		#endregion

		#region AllowOkIfInvalid

		/// <summary>
		/// Defaults to false; an element must opt in to allow OK while its input is invalid.
		/// </summary>
		public static readonly DependencyProperty AllowOkIfInvalidProperty =
			DependencyProperty.RegisterAttached(
			"AllowOkIfInvalid",
			typeof(bool),
			typeof(Behaviours),
			new UIPropertyMetadata(false));

		public static void SetAllowOkIfInvalid(DependencyObject element, bool value)
		{
			element.SetValue(AllowOkIfInvalidProperty, value);
		}

		public static bool GetAllowOkIfInvalid(DependencyObject element)
		{
			return (bool)element.GetValue(AllowOkIfInvalidProperty);
		}

		#endregion

		#region RealValueMode

		/// <summary>
		/// Elements that never set this property use RealValueLinkingMode.Absolute.
		/// </summary>
		public static readonly DependencyProperty RealValueModeProperty =
		 DependencyProperty.RegisterAttached(
		 "RealValueMode",
		 typeof(RealValueLinkingMode),
		 typeof(Behaviours),
		 new PropertyMetadata(RealValueLinkingMode.Absolute));

		public static void SetRealValueMode(DependencyObject element, RealValueLinkingMode value)
		{
			element.SetValue(RealValueModeProperty, value);
		}

		public static RealValueLinkingMode GetRealValueMode(DependencyObject element)
		{
			return (RealValueLinkingMode)element.GetValue(RealValueModeProperty);
		}

		#endregion
	}
}
