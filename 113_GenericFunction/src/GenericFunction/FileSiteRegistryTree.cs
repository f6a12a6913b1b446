/*
 * Declares a cloneable interface marked as a protobuf-net contract, with operations over single
 * commands and over sequences of CommandTreeRegistryTree values.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;

  using ProtoBuf;

  /// <summary>
  /// IgnoreListHandling tells protobuf-net not to serialize implementing types as lists, even if
  /// they expose list-like members.
  /// </summary>
  [ProtoContract(IgnoreListHandling = true)]
  public interface FileSiteRegistryTree : ICloneable
  {
    #region Methods

    void SortForm(CommandTreeRegistryTree command);

    void RebuildImage(
      FileSiteRegistryTree fileSite,
      StreamServiceRegistryTree streamService,
      ActionInvokerRegistryTree actionInvoker,
      bool firstFlag,
      bool secondFlag);

    CommandTreeRegistryTree ResolveDockingPane(CommandTreeRegistryTree command, bool flag);

    void LoadWindow(IEnumerable<CommandTreeRegistryTree> commands);

    void QuoteSymbol(IEnumerable<CommandTreeRegistryTree> commands);

    #endregion
  }
}
