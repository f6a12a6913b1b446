using System.Collections.Generic;

using PRIRORA.SolraLor;


namespace PRIRORA.ConsoleIO.Control
{
  /// <summary>
  /// Keeps which controllers control each controllable address, and tells who registers or
  /// deregisters whether it made the first or took away the last controller of that address.
  /// </summary>
  public sealed class ControlRegistry
  {
    private readonly Dictionary<Address, HashSet<Address>> _controllersByControllable = new Dictionary<Address, HashSet<Address>>();

    /// <summary>
    /// A controller registered again on the same controllable is counted once.
    /// </summary>
    public void RegisterControl(Address addressOfController, Address addressOfControllable, out bool isFirstAttach)
    {
      lock(_controllersByControllable)
      {
        HashSet<Address> controllers;
        if(!_controllersByControllable.TryGetValue(addressOfControllable, out controllers))
        {
          controllers = new HashSet<Address>();
          _controllersByControllable.Add(addressOfControllable, controllers);
        }
        isFirstAttach = controllers.Add(addressOfController) && controllers.Count == 1;
      }
    }

    /// <summary>
    /// A controller that is not registered on the controllable changes nothing.
    /// </summary>
    public void DeregisterControl(Address addressOfController, Address addressOfControllable, out bool lastDetach)
    {
      lock(_controllersByControllable)
      {
        HashSet<Address> controllers;
        lastDetach = _controllersByControllable.TryGetValue(addressOfControllable, out controllers)
          && controllers.Remove(addressOfController)
          && controllers.Count == 0;
        if(lastDetach)
        {
          _controllersByControllable.Remove(addressOfControllable);
        }
      }
    }
  }
}
