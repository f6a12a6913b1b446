/*
 * Keeps a list of ports that is locked on every access, and Ports hands out a copy. PortsChanged
 * is raised after the lock is released.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System;
using System.Collections.Generic;

public class SerialPortsStore
{
   private readonly List<SerialPort> _ports = new();

   public event EventHandler PortsChanged;

   public SerialPortsStore()
   {
   }

   public SerialPort[] Ports
   {
      get
      {
         lock (_ports)
         {
            return _ports.ToArray();
         }
      }
   }

   public void AddPort(SerialPort port)
   {
      lock (_ports)
      {
         _ports.Add(port);
      }

      OnPortsChanged();
   }

   public void RemovePort(SerialPort port)
   {
      lock (_ports)
      {
         _ports.Remove(port);
      }

      OnPortsChanged();
   }

   public void DropAllPorts()
   {
      lock (_ports)
      {
         // An empty store returns without raising PortsChanged. RemovePort raises it even when the
         // port was not in the list.
         if (_ports.Count == 0)
         {
            return;
         }

         // Ports are disconnected while the lock is held, so other callers wait until every Close
         // finishes.
         foreach (var port in _ports)
         {
            port.Disconnect();
         }

         _ports.Clear();
      }

      OnPortsChanged();
   }

   private void OnPortsChanged()
   {
      PortsChanged?.Invoke(this, EventArgs.Empty);
   }
}
}
