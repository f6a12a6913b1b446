/*
 * Declares one method through which a component receives a hibernation byte.
 */
namespace PRIRORA.USBTiles.TileHibernation
{
  public interface IHibernates
  {
    void SetHibernation(byte hibernationValue);
  }
}
