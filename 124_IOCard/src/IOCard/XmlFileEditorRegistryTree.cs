/*
 * Holds a fixed table of five entries, each pairing a TreeNodeTypeRegistryTree value with an
 * ActivatorQueueRegistryTree key and a flag. NavigateSolution registers every entry on the given
 * loader through RegisterMenuItemAndTestStream, naming it after its key and passing its node type,
 * its flag and false. It returns the registered items keyed by ActivatorQueueRegistryTree.
 */
using System;
using System.Linq;
using PRIRORA.Utils;
using PRIRORA.IODevice.Memory;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.IODevice.Converters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor;
namespace PRIRORA.IOCard
{
  internal struct XmlFileEditorRegistryTree
  {
    private readonly TreeNodeTypeRegistryTree
    urlList;
    private readonly ActivatorQueueRegistryTree
    cancelInitialized;
    private readonly Boolean
    parentVersion;
    private XmlFileEditorRegistryTree(
      TreeNodeTypeRegistryTree urlList,
      ActivatorQueueRegistryTree cancelInitialized,
      Boolean parentVersion
    )
    {
      // Resets every field to its default before the explicit assignments.
      this = default(XmlFileEditorRegistryTree);
      this.urlList = urlList;
      this.cancelInitialized = cancelInitialized;
      this
        .parentVersion = parentVersion;
    }//private XmlFileEditorRegistryTree(
    /// <summary>
    /// The five keys are distinct, which ToDictionary requires or it throws ArgumentException.
    /// Every entry's flag is false.
    /// </summary>
    private static readonly
    XmlFileEditorRegistryTree[]
    childUrl =
    new XmlFileEditorRegistryTree[] {
      new XmlFileEditorRegistryTree(
        TreeNodeTypeRegistryTree.childUrl,
        ActivatorQueueRegistryTree.PhantomPower,
        false
      ),
      new XmlFileEditorRegistryTree(
        TreeNodeTypeRegistryTree.userDataID,
        ActivatorQueueRegistryTree.Attention,
        false
      ),
      new XmlFileEditorRegistryTree(
        TreeNodeTypeRegistryTree.categoryID,
        ActivatorQueueRegistryTree.Pad,
        false
      ),
      new XmlFileEditorRegistryTree(
        TreeNodeTypeRegistryTree.keywordsCount,
        ActivatorQueueRegistryTree.HpfIn,
        false
      ),
      new XmlFileEditorRegistryTree(
        TreeNodeTypeRegistryTree.queryCache,
        ActivatorQueueRegistryTree.Limiter,
        false
      )
    };
    public TreeNodeTypeRegistryTree
    InsertPane
    {
      get {
        return urlList;
      }
    }
    public ActivatorQueueRegistryTree
    LoadControl {
      get
      {
        return cancelInitialized;
      }
    }
    public Boolean QuoteOptions {
      get
      {
        return parentVersion;
      }
    }
    public static Dictionary<ActivatorQueueRegistryTree, DialogManagerRegistryTree>
    NavigateSolution(AddinLoaderRegistryTree urlList)      {
      // Captures the loader so an instance method can act as the ToDictionary value selector.
      StoreManagerRegistryTree
      structTs = new StoreManagerRegistryTree();
      structTs.urlList = urlList;
      // Entries are registered in table order while the dictionary is built, and a registration
      // that throws aborts the whole call.
      return childUrl.ToDictionary<
        XmlFileEditorRegistryTree, ActivatorQueueRegistryTree, DialogManagerRegistryTree
      >(
        SplitStore,
        structTs.TestStream
      );
    }
    private static ActivatorQueueRegistryTree
    SplitStore(XmlFileEditorRegistryTree urlList)
    {
      return urlList.LoadControl;
    }
    private sealed class StoreManagerRegistryTree
    {
      public AddinLoaderRegistryTree urlList;
      public DialogManagerRegistryTree TestStream(
        XmlFileEditorRegistryTree urlList
      ) {
        // The registered name is the key's ToString text, and the fourth argument is always false.
        return this.urlList.RegisterMenuItemAndTestStream(
          urlList.LoadControl.ToString(),
          urlList.InsertPane, urlList.QuoteOptions, false
        );
      }
    }
  }// internal struct XmlFileEditorRegistryTree
} // namespace IOCard
