/*
 * MEF part whose private ImportMany field receives the exports of T and is exposed through Items;
 * it forwards the imports-satisfied callback to an overridable hook and drops the collection on
 * disposal.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
	public class ImportManyLoader<T> : DisposableBase, IPartImportsSatisfiedNotification
	{
		[ImportMany]
		private IEnumerable<T> items;

		public ImportManyLoader()
		{
		}

		public IEnumerable<T> Items
		{
			get
			{
				return items;
			}
		}

		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
		   OnImportsSatisfied();
		}

		protected virtual void OnImportsSatisfied()
		{
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.items = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
