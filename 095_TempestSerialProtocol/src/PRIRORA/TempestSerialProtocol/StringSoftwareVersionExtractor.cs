/*
 * Parses the payload string as a number using invariant culture and scales it by 1000, so "1.25"
 * gives 1250. A parse failure or overflow gives 0.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System;

public sealed class StringSoftwareVersionExtractor : IExtractsSoftwareVersion
{
   public uint ExtractSoftwareVersion(RxMessage rxMessage)
   {
      var versionString = rxMessage.GetString();

      try
      {
         return (uint)(Convert.ToDouble(versionString, System.Globalization.CultureInfo.InvariantCulture) * 1000);
      }
      catch (FormatException)
      {
         return 0U;
      }
      catch (OverflowException)
      {
         return 0U;
      }
   }
}
}
