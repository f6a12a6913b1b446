/*
 * Finds IconLayout factories with MEF. The constructor scans the DLL files in the directory given
 * by CatalogPath and composes the matches into the factories field, which SearchServer exposes. If
 * the directory is missing, the error is written to the console and the sequence stays empty.
 * Composition errors are also only written to the console.
 */
using ComponentModel = System.ComponentModel;
using Composition = System.ComponentModel.Composition;
using Primitives = System.ComponentModel.Composition.Primitives;
using Linq = System.Linq;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
	/// <summary>
	/// Loads the device factories exported by the assemblies in the application directory.
	/// </summary>
	internal class LineStack
	{
		private const string CatalogPath = ".";
		private const string SearchPattern = "*.dll";

		/// <summary>
		/// ComposeParts fills this field with every matching export. The empty default stays if
		/// composition never runs.
		/// </summary>
		[Composition.ImportMany]
		private System.Collections.Generic.IEnumerable<IconLayout> factories = Linq.Enumerable.Empty<IconLayout>();
		public System.Collections.Generic.IEnumerable<IconLayout> SearchServer { get { return factories; } }

		/// <summary>
		/// Create a new instance of a IODevice.LineStack object.
		/// </summary>
		public LineStack()
		{
			Composition.Hosting.DirectoryCatalog catalog;
			try
			{
				catalog = new Composition.Hosting.DirectoryCatalog(CatalogPath, SearchPattern);
			}
			catch (System.IO.DirectoryNotFoundException e) { System.Console.WriteLine(e.ToString()); return; }
			var container = new Composition.Hosting.CompositionContainer(catalog);

			try
			{
				// This is the step that assigns the factories field.
				Composition.AttributedModelServices.ComposeParts(container, this);
			}
			catch (Composition.CompositionException e)
			{
				System.Console.WriteLine(e.ToString());
			}
		}
	}
}
