/*
 * The adapter roles used as keys of the adapter dictionary; each carries Description text, such as
 * "Connectivity" for Lan.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkUtils
{
  public enum NetAdapterId
  {
    [Description("Primary OCP")]
    OcpPrimary,
    [Description("Secondary OCP")]
    OcpSecondary,
    [Description("Dante Primary")]
    DantePrimary,
    [Description("Dante Secondary")]
    DanteSecondary,
    [Description("Connectivity")]
    Lan,
    [Description("Studio Integration")]
    StudioIntegration
  }
}
