/*
 * Takes the version straight from the payload as a uint, without scaling.
 */
namespace PRIRORA.TempestSerialProtocol
{
public sealed class UIntSoftwareVersionExtractor : IExtractsSoftwareVersion
{
   public uint ExtractSoftwareVersion(RxMessage rxMessage)
   {
      var versionNumber = rxMessage.GetUInt();
      return versionNumber;
   }
}
}
