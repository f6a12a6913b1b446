/*
 * Reports version 0 for any reply without reading it. Because the class is abstract, it is used
 * only through derived classes.
 */
namespace PRIRORA.TempestSerialProtocol
{
using PRIRORA.TempestSerialProtocol;

internal abstract class ZeroSoftwareVersionExtractor : IExtractsSoftwareVersion
{
   protected ZeroSoftwareVersionExtractor()
   {
   }

   public uint ExtractSoftwareVersion(RxMessage rxMessage)
   {
      return 0;
   }
}
}
