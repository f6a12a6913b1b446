/*
 * Defines an eight-member enum, numbered 0 through 7 in declaration order.
 */
namespace PRIRORA.GenericFunctionLib
{
  public enum OptionsCollectionRegistryTree
  {
    urlList, 

    cancelInitialized, 

    parentVersion, 

    childUrl, 

    userDataID,

    categoryID,

    keywordsCount, 

    queryCache,
  }
}
