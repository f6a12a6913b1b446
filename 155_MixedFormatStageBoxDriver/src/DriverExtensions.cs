/*
 * Collects the ownership contexts of the driver's Dante device IO whose ownership domain equals
 * the given domain, which is 1 by default. It then hands that same array to each macro-device
 * parameter in turn.
 */
namespace PRIRORA.MixedFormatStageBox.Driver
{
    using System.Linq;

    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.MixedFormatStageBox.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    internal static class DriverExtensions
    {
        public static void RegisterOwnershipContexts(
            this DeviceDriver driver,
            OwnershipMacroDeviceParameter[] macroDeviceParameters,
            DomainId domainId = (DomainId)1)
        {
            // IO with no ownership domain is skipped, and IO that is not IOwnable is dropped by
            // OfType, so the array may be empty. ToArray runs the query once, so every parameter
            // receives the same contexts.
            var ownershipContexts = driver.DanteDeviceIO
                .Where(dio => dio.OwnershipDomainId.HasValue && dio.OwnershipDomainId.Value == domainId)
                .OfType<IOwnable>()
                .Select(io => io.OwnershipContext)
                .ToArray();

            foreach (var macroDeviceParameter in macroDeviceParameters)
            {
                macroDeviceParameter.RegisterOwnershipContexts(ownershipContexts);
            }
        }
    }
}
