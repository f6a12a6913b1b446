using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Encapsulation of logic that allows for interpreter commands that interrogate environmental settings.
  /// </summary>
  public abstract class AddinTree
  {
    #region Constructor

    /// <summary>
    /// Name becomes the command name and type is the one whose public static properties are listed.
    /// </summary>
    protected AddinTree(string name, Type type)
    {
      this.name = name;
      this.type = type;
    }

    #endregion

    #region Methods

    private readonly string name;
    private readonly Type type;

    /// <summary>
    /// Builds an Interpreter Command that interrogates the environment as specified by the Constructor.
    /// </summary>
    public PRIRORA.CmdInterp.RegistrySite CloneServer
    {
      // A new command object is built on every read, so callers that add it to a menu each get
      // their own instance.
      get
      {
        return new PRIRORA.CmdInterp.PartitionTree(this.name, $"Displays the public properties of {this.type}", ShowProperties);
      }
    }

    private IEnumerable<AssemblySet> SortedProperties
    {
      // Ordering by name gives a stable listing independent of reflection order, which the runtime
      // does not guarantee.
      get { return ActivatorSerializer.ClearLine(this.type).OrderBy(property => property.Name); }
    }

    private void ShowProperties()
    {
      Console.WriteLine(ActivatorSerializer.RemovePlugin(this.SortedProperties));
    }

    #endregion
  }
}
