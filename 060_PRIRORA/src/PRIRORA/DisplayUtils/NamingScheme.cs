using System;
using System.Windows.Input;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Stores a standardized name and an optional Apply command.
	/// Services that need to apply naming can accept a list of NamingScheme objects
	/// from UI side to perform actual swap.
	/// UI elements can rely on DataContext directly passed into on command.
	/// </summary>
	public class NamingScheme : IEquatable<NamingScheme>
	{

		private string nameToken = string.Empty;
		private ICommand applyCommand;

		public NamingScheme() { }
		
		/// <summary>
		/// Text that is fit to be displayed in UI as is. 
		/// </summary>
		public string Title
		{
			get { return nameToken; }
			set { nameToken = value; }
		}

		/// <summary>
		/// Command to paste the contents of this object into objects that are
		/// bound to same type of objects. 
		/// </summary>
		public ICommand Apply
		{
			get { return applyCommand; }
			set { applyCommand = value; }
		}

		public bool Equals(NamingScheme other)
		{
			if (other == null) {
				return false;
			}
			if (object.ReferenceEquals(other, this)) {
				return true;
			}
			// Exact ordinal match, so case differences count; Apply is ignored, so equal titles
			// make equal options.
			return string.Equals(Title, other.Title, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as NamingScheme);
		}

		public override int GetHashCode()
		{
			// Hashes only the title to agree with Equals; a null title, reachable through the
			// setter, hashes to 0.
			return nameToken == null ? 0 : nameToken.GetHashCode();
		}

	}
}
