/*
 * Serialization binder that redirects six listed legacy type names to
 * PRIRORA.ProjectLib.ClientDataBehaviour in the executing assembly; every other name is resolved
 * as given.
 */
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.ClientMgr.ClientSideMgr;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Project
{
  /// <summary>
  /// Used by binary deserialization.
  /// Maps legacy Project.xxx type names onto the PRIRORA.ProjectLib type in this assembly.
  /// </summary>
  public sealed class TextFileStreamServerLayout : SerializationBinder
  {
    #region Private Constants

    private const string ProjectLibClientDataBehavior = @"PRIRORA.ProjectLib.ClientDataBehaviour";

    #endregion

    #region Static data

    private static readonly HashSet<string> dialogHandler = new HashSet<string>
    {
      "Project.ServerHelper",
      "Project.TextyFileInfo",
      "Project.BitmapDictionary",
      "Project.GroupSettings",
      "Project.ToolBarList",
      "Project.PathInfo"
    };

    #endregion

    #region Public Methods

    public override Type BindToType(string assemblyName, string typeName)
    {
      Type dto = null;

      // Matching is exact and case-sensitive on the full type name, since the HashSet uses default
      // string comparison.
      if (dialogHandler.Contains(typeName))
      {
        typeName = ProjectLibClientDataBehavior;
        assemblyName = Assembly.GetExecutingAssembly().FullName;
      }

      // Type.GetType returns null when the combined name cannot be resolved, and that null is
      // returned as is.
      dto = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));

      return dto;
    }

    #endregion
  }
}
