using System;

namespace PRIRORA.TempestDante.Ownership
{
	/// <summary>
	/// Provides Tempest.Dante's configured ownership behavior.
	/// </summary>
	public interface IProvidesConfiguredOwnership
	{
		/// <summary>
		/// Gets a value indicating whether this instance supports shared ownership.
		/// </summary>
		/// <value>
		///   <c>true</c> if supports shared ownership; otherwise, <c>false</c>.
		/// </value>
		bool IsSharedOwnershipSupported { get; }

		/// <summary>
		/// Gets the name of the ownership.
		/// </summary>
		/// <value>
		/// The name of the ownership.
		/// </value>
		string OwnershipName { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is ownership shared.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is ownership shared; otherwise, <c>false</c>.
		/// </value>
		bool IsOwnershipShared { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is the active owner.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is the active owner; otherwise, <c>false</c>.
		/// </value>
		bool IsActiveOwner { get; }

		/// <summary>
		/// Occurs when ownership name changed.
		/// </summary>
		event EventHandler OwnershipNameChanged;

		/// <summary>
		/// Occurs when is ownership shared changed.
		/// </summary>
		event EventHandler IsOwnershipSharedChanged;

		/// <summary>
		/// Occurs when [is active owner changed].
		/// </summary>
		event EventHandler IsActiveOwnerChanged;
	}
}
