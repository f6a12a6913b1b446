/*
 * Defines two named options with the explicit values zero and one.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
  {
    public enum OptionsService
      {
        childHandler = 0,
        sessionPosition = 1
      }
  }
