namespace PRIRORA.UtilsLib
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.UtilsLib;
	using System.ComponentModel.Composition.Primitives;

	/// <summary>
	/// Base class for an ComposablePart that imports multiple <typeparamref name="T"/> instances.
	/// A single instance of this type, adorned with [Export], will import all instances of <typeparamref name="T"/>
	/// that can be imported by MEF.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ComposablePart<T> : OutlineContextStubLoader, IPartImportsSatisfiedNotification
	{
		/// <summary>
		/// Gets a set objects of type <typeparamref name="T"/>.
		/// </summary>
		[ImportMany(AllowRecomposition = false)]
		private IEnumerable<T> imports;

		/// <summary>
		/// Gets a set objects of type <typeparamref name="T"/>.
		/// </summary>
		public IEnumerable<T> Imports
		{
			get { return this.imports; }
		}

		/// <summary>
		/// Called when the imports are satisfied.
		/// </summary>
		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			this.HandleImportsSatisfied();
		}

		/// <summary>
		/// Method that derived classes can override to add extra behavior when imports
		/// are satisfied.
		/// </summary>
		protected virtual void HandleImportsSatisfied()
		{
		}

		#region IDisposable
		/// <summary>
		/// Disposes this part and also releases exported objects.
		/// </summary>
		/// <param name="disposing">Indicates whether pf not we're being disposed actively. Most often (should) this be <code>true</code>.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The base dispose runs in finally so base cleanup happens even if clearing here
				// throws.
				if (disposing)
				{
					this.imports = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		#endregion
	}
}
