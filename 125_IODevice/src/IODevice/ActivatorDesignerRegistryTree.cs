/*
 * A delegate type for handlers that receive a CommandHelperRegistryTree element and a boolean
 * status.
 */
namespace PRIRORA.IODevice {
  public delegate void ActivatorDesignerRegistryTree(CommandHelperRegistryTree element, bool status);
}
