using System;

namespace PRIRORA.Diagnostics
{
	sealed class EditorFactory : WindowService, IEquatable<EditorFactory>
	{
		readonly string filter;

		public string ShowDevice
		{
			get { return filter; }
		}

		/// <summary>Returns a hash code based on <see cref="ShowDevice"/>.</summary>
		public override int GetHashCode ()
		{
			// A null filter gives hash 0, matching Equals, which treats two null filters as equal.
			return ShowDevice == null ? 0 : ShowDevice.GetHashCode ();
		}

		/// <summary>Determines whether the specified object equals the current object.</summary>
		public override bool Equals (object other)
		{
			return Equals (other as EditorFactory);
		}

		/// <summary>Determines whether two <see cref="EditorFactory"/>s have the same <see cref="ShowDevice"/>.</summary>
		public bool Equals (EditorFactory other)
		{
			if (ReferenceEquals (other, null))
				return false;
			if (ReferenceEquals (other, this))
				return true;

			// Equality depends only on the filter string, compared by ordinal value and
			// case-sensitively.
			return other.ShowDevice == ShowDevice;
		}

		/// <summary>Formats the value of the current instance.</summary>
		/// <returns>A String containing the value of the current instance.</returns>
		public override string ToString ()
		{
			// The filter is quoted after the base text, so an empty filter and a null filter both
			// print as empty quotes.
			return base.ToString () + string.Format ("[\"{0}\"]", filter);
		}
	}
}
