namespace PRIRORA.MixedFormatStageBox.Driver
{
  using System.Linq;
  using TempestDante.IODevice.Ownership;
  using PRIRORA.WelveZo.Ownership;
  using PRIRORA.WelveZo;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Ownership.Control;

  static class DeviceDriverOwnershipController
  {
    public static void RegisterOwnershipContexts( this DeviceDriver deviceDriver, OwnershipMacroDeviceParameter[] ownershipContextParameters, DomainId domainId = DomainId.prirora )
    {
      // Inputs and outputs with no ownership domain are skipped, so only channels explicitly
      // assigned to domainId are registered; domainId defaults to prirora.
      var ioCollection = deviceDriver.DanteDeviceIO.Where(dio => dio.OwnershipDomainId.HasValue && dio.OwnershipDomainId.Value == domainId);

      // ToArray evaluates the query once, so every parameter receives the same snapshot instead of
      // re-filtering per parameter. Channels not implementing IOwnable are dropped.
      var ownershipContexts = ioCollection.OfType< IOwnable >( ).Select( io => io.OwnershipContext ).ToArray();

      foreach( var ownershipContextParameter in ownershipContextParameters )
      {
        ownershipContextParameter.RegisterOwnershipContexts( ownershipContexts );
      }
    }
  }
}
