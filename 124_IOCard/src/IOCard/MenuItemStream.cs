namespace PRIRORA.IOCard
{
  /// <summary>Defines an offset map for reading I/O card settings.</summary>
  enum MenuItemStream
  {
    Offset0 = 0,
    Offset2 = 2, Offset18 = 18, Offset34 = 34, Offset35 = 35, Offset36 = 36,
    Offset37 = 37, Offset38 = 38,
    Offset49 = 49, Offset50 = 50, Offset51 = 51, Offset52 = 52, Offset53 = 53, Offset54 = 54
  }
}
