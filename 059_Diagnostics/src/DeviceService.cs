/*
 * Declares a delegate that takes a TemplateService and returns a bool.
 */
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    delegate bool DeviceService(TemplateService profile);
}
