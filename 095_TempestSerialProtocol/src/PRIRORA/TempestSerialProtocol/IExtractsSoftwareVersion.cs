/*
 * Turns a software-version reply into a uint, leaving the payload format to each implementation.
 */
namespace PRIRORA.TempestSerialProtocol
{
public interface IExtractsSoftwareVersion
{
   uint ExtractSoftwareVersion(RxMessage rxMessage);
}
}
