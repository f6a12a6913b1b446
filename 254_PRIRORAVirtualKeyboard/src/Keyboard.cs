/*
 * Declares the keyboard's shared enums and a contract for stepping between editable fields. Each
 * enum is numbered from zero, so a new field defaults to Lowercase, Bottom or None.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using PRIRORA.Utils.NativeInterop.Win32;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.Utils;
using Options;

namespace PRIRORA.VirtualKeyboard
{
	#region Enums

	public enum CapsLockState
	{
		Lowercase = 0,
		UppercaseOnce = 1,
		UppercaseLock = 2
	}

	public enum Position
	{
		Bottom = 0,
		Right = 1,
		Last = 2
	}

	public enum ContextType
	{
		None = 0,
		PrevNext = 1
	}

	#endregion

	public interface IHasPrevNext
	{
		/// <summary>
		/// Each move returns another IHasPrevNext, so callers can chain steps across fields.
		/// </summary>
		IHasPrevNext GoToPrevious();
		IHasPrevNext GoToNext();
		PriroraTextBox EditableTextBox { get; }
	}
}
