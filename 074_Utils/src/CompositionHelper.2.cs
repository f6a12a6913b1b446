/*
 * Builds a MEF container over the .dll and .exe files in the current directory, unless one is
 * passed in, and composes a throwaway PartImporter for the contract type into it, returning only
 * the container.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace PRIRORA.UtilsLib
{
  public static class CompositionHelper
  {
    public static CompositionContainer Compose( CompositionContainer container = null ) => CompositionHelper.Compose<DialogFactoryAspectToken>( container );

    public static CompositionContainer Compose<T>( CompositionContainer container = null )
    {
      if (container == null)
        container = CompositionHelper.CreateContainer();
      container.ComposeParts(new PartImporter<T>());
      return container;
    }

    /// <summary>
    /// "." resolves against the process's current working directory.
    /// </summary>
    public static CompositionContainer CreateContainer() => new CompositionContainer( (ComposablePartCatalog) new AggregateCatalog( new ComposablePartCatalog[2]
    {
      new DirectoryAssemblyCatalog( ".", "*.dll" ),
      new DirectoryAssemblyCatalog( ".", "*.exe" )
    } ), new ExportProvider[0]);
  }
}
