/*
 * Carries a ProxyClientDetails instance to event handlers; the value is fixed at construction and
 * can be read but not replaced from outside.
 */
namespace Project
{
	using System;
	using PRIRORA.ProjectLib;

	/// <summary>
	/// Definition for a proxy client action event argument.
	/// </summary>
	public class DirectoryEditorServerLayout : EventArgs
	{
		#region Private Members

		//
		// Fields...
		//
		private ProxyClientDetails details;

		#endregion Private Members

		#region Public Constructor

		public DirectoryEditorServerLayout(ProxyClientDetails details)
		{
			this.Details = details;
		}

		#endregion Public Constructor

		#region Public Properties

		public ProxyClientDetails Details
		{
			get
			{
				return this.details;
			}
			// Private, so the details are set only through the constructor.
			private set
			{
				this.details = value;
			}
		}

		#endregion Public Properties
	}
}
