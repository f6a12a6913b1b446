/*
 * Holds one solo channel number, the PartitionTable that owns it and a switch. PartitionTable
 * reads the switch through FreeCondition when it decides whether a path feeding that solo channel
 * adds gain.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class ActionTable
  {
    public ActionTable(int queryHeader, PartitionTable currentKeywords)
    {
      this.SoloChanRegular = queryHeader;
      this.SoloBusProcessingBlock = currentKeywords;

      // The switch takes the table's own Regularity and Regular plus this channel number, and is
      // then handed to the table's StoreFunction with a bright red LED.
      currentKeywords.StoreFunction(this.firstUserData = new MenuItemDesigner("OutputSelect", currentKeywords.Regularity, currentKeywords.Regular, queryHeader, this), LedColourType.BrightRed);
    }

    #region properties

    public int SoloChanRegular
    {
      get { return this.queryHeader; }
      private set { this.queryHeader = value; }
    }

    public PartitionTable SoloBusProcessingBlock
    {
      get { return this.currentKeywords; }
      private set { this.currentKeywords = value; }
    }

    public bool FreeCondition => this.firstUserData.CurrentBoolValue.BoolValue;

    #endregion properties

    private int queryHeader;
    private PartitionTable currentKeywords;
    private readonly MenuItemDesigner firstUserData;
  }  // end ActionTable
}  // end AudioServer namespace
