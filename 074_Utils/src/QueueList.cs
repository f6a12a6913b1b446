using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Holds all imported parts of the specified type.
	/// </summary>
	public class QueueList<T> : ConditionResolver, IPartImportsSatisfiedNotification
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="QueueList{T}"/>
		/// class that is empty.
		/// </summary>
		public QueueList()
		{
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets the imported parts.
		/// </summary>
		/// <value>The imported parts.</value>
		public IEnumerable<T> ReplacePage
		{
			get
			{
				return parts;
			}
		}

		#endregion

		#region PartImportsSatisfiedNotification Members
		/// <summary>
		/// Called by the container to notify a composable part when its imports have been satisfied.
		/// </summary>
		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			// The explicit interface implementation forwards to a virtual hook so derived classes
			// react to composition without reimplementing the interface.
			IncreaseActivity();
		}

		/// <summary>
		/// Called when the imports have been satisfied.
		/// </summary>
		protected virtual void IncreaseActivity()
		{
		}
		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by the object and, optionally,
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">if set to <b>true</b>,
		///	also release the managed resources. Otherwise,
		///	<b>false</b>.
		/// </param>
		protected override void CloneComponent(bool disposing)
		{
			try
			{
				// free managed resources
				if (disposing)
				{
					// After disposal the property returns null, so callers must not read it once
					// disposed.
					parts = null;
				}
			}
			finally
			{
				// The base cleanup always runs, even if releasing managed state throws.
				base.CloneComponent(disposing);
			}
		}

		/// <summary>
		/// MEF fills this with every export matching T; with no matching exports the sequence is
		/// empty rather than null.
		/// </summary>
		[ImportMany]
		private IEnumerable<T> parts;
	}
}
