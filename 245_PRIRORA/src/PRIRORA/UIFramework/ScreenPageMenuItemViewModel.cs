using System.ComponentModel;
using System.Linq;

namespace PRIRORA.UIFramework
{
	/// <summary>
	/// non-generic base class, needed so we can access the name
	/// without knowing the type.
	/// </summary>
	public abstract class ScreenPageMenuItemViewModel : ViewModel
	{
		/// <summary>
		/// Items start enabled and unchecked.
		/// </summary>
		protected ScreenPageMenuItemViewModel ( )
		{
			_enabled = true;
		}

		/// <summary>The backing variable for Name.</summary>
		private string _name;

		/// <summary>The name.</summary>
		public string Name
		{
			get
			{
				return _name;
			}
			protected set
			{
				_name = value;
			}
		}

		private bool _enabled;
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				if ( value != _enabled )
				{
					_enabled = value;
					OnPropertyChanged ( "Enabled" );
				}
			}
		}

		private bool _checked;
		public bool Checked
		{
			get
			{
				return _checked;
			}
			set
			{
				if ( value != _checked )
				{
					_checked = value;
					OnPropertyChanged ( "Checked" );
				}
			}
		}

	}

	/// <summary>
	/// Generic version needed so we when iterating through collections
	/// of tool bar page items, we can get back the enumerated value
	/// </summary>
	/// <typeparam name="TEnum">The 1st type parameter.</typeparam>
	public class ScreenPageMenuItemViewModel<TEnum> : ScreenPageMenuItemViewModel
						where TEnum : struct
	{	
		public ScreenPageMenuItemViewModel ( TEnum item )
		{
			Item = item;
			Name = GetEnumDescription( item );
		}
		/// <summary>The backing variable for Item.</summary>
		private TEnum _item;

		/// <summary>The item.</summary>
		public TEnum Item
		{
			get
			{
				return _item;
			}
			private set
			{
				_item = value;
			}
		}

		/// <summary>
		/// Reads a DescriptionAttribute from the enum field. This expects item to be a single named
		/// member; a value with no matching field, such as a combination of flags, would make
		/// GetField return null.
		/// </summary>
		private string GetEnumDescription ( TEnum enumItem )
		{
			var descriptionAttributes = (DescriptionAttribute[])enumItem.GetType().GetField( enumItem.ToString() ).GetCustomAttributes( typeof( DescriptionAttribute ), false );

			// if no description specified, just use ToString() to get the name
			return descriptionAttributes.Any( ) ? descriptionAttributes.First ( ).Description : enumItem.ToString ( );
		}
	}
}
