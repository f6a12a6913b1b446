/*
 * Defines a three-member enum numbered 0, 1 and 2 in order.
 */
namespace PRIRORA.GenericFunctionLib
{
  public enum ToolbarManagerRegistryTree
  {
    urlList,

    cancelInitialized,

    parentVersion
  }
}
