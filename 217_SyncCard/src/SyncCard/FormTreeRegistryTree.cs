/*
 * Two groups of byte constants. The first numbers codes from 1 to 23 in sequence, with 13 skipped.
 * The second defines single-bit values from 1 to 64, which can be combined with bitwise OR and
 * tested with AND.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	public class FormTreeRegistryTree
	{
    /// <summary>
    /// Each value is distinct but not a bit, so these constants must be compared for equality,
    /// never masked.
    /// </summary>
    public const byte urlList = 1, 
      cancelInitialized = 2, 
      parentVersion = 3, 
      childUrl = 4, 
      userDataID = 5, 
      categoryID = 6, 
      keywordsCount = 7, 
      queryCache = 8, 
      containerCollection = 9, 
      categoryEnabled = 10, 
      lineList = 11, 
      namesLength = 12, 
      userDataInitialized = 14, 
      variableCollection = 15, 
      userDataCollection = 16, 
      rootValues = 17, 
      keywordsPosition = 18, 
      rootWindow = 19, 
      filterInitialized = 20, 
      uriToken = 21, 
      handlerCollection = 22, 
      wrapperLength = 23;  
  }

  public class StreamManagerRegistryTree
  {
    /// <summary>
    /// Each constant is one bit, so any subset fits in one byte without overlap.
    /// </summary>
    public const byte urlList = 1,
      cancelInitialized = 2,
      parentVersion = 4,
      childUrl = 8,
      userDataID = 16,
      categoryID = 32,
      keywordsCount = 64;
  }
}
