/*
 * Collects every exported TExport instance through MEF's ImportMany when this importer is
 * composed, and exposes them through Components. Subclasses can act once the imports are filled by
 * overriding HandleImportsSatisfied.
 */
namespace PRIRORA.UtilsLib.Composition
{
	using System;
	using System.ComponentModel.Composition;
	using System.Collections.Generic;

	public class InitComponentImporter<TExport> : IPartImportsSatisfiedNotification, IDisposable
	{
		#region Private Members

		[ImportMany]
		private IEnumerable<TExport> components;

		public IEnumerable<TExport> Components
		{
			get { return components; }
		}

		#endregion

		#region IPartImportsSatisfiedNotification Members

		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			HandleImportsSatisfied();
		}

		protected virtual void HandleImportsSatisfied()
		{
		}

		#endregion

		public void Dispose()
		{
			Dispose( true );
		}

		protected virtual void Dispose(bool canDisposeManagedResources)
		{
			if (canDisposeManagedResources)
			{
				// Only drops the reference; the imported instances themselves are not disposed
				// here.
				components = null;
			}
		}
	}
}
