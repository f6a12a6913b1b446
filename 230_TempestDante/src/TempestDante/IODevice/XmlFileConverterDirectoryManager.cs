/*
 * Declares a single operation that takes a ConMon client.
 */
namespace PRIRORA.TempestDante.IODevice
{
  internal interface XmlFileConverterDirectoryManager
  {
    void ShowSymbol(PRIRORA.DanteDotNet.ConMon.Client client);
  }
}
