/*
 * Binds one DAW control message to a port number and a port channel. Both are derived from the
 * regularity and the regular through DawPortChanMapping. For example, DAW has 8 regulars per port,
 * so the regular DAW.Min()+10 maps to port DAWBUTTONS.Min()+1, channel 2. The constructor
 * registers a receive callback at once, and each incoming value raises InputReceived tagged with
 * this message. SendMessage sends on the same channel either to this handler's port or to every
 * port that the config block lists.
 */
using System;
using AudioServer;
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.DawControl
{
  public class DawControlMessageHandler
  {
    public event EventHandler<DawInputEventArgs> InputReceived;
    private readonly DawControlMessage _dawControlMessage;
    private readonly bool _sendOnAllPorts;
    private readonly int _daw;
    private readonly int _portChannel;

    public DawControlMessageHandler(DawControlMessage dawControlMessage, AssignerRegularity regularity, int regular, bool sendOnAllPorts = false)
    {
      _dawControlMessage = dawControlMessage;
      _sendOnAllPorts = sendOnAllPorts;
      _daw = DawPortChanMapping.GetPortNum(regularity, regular);
      _portChannel = DawPortChanMapping.GetPortChannel(regularity, regular);
      // Registration happens here, so constructing a handler subscribes it for that port and
      // channel.
      WindowService.TheDawControlManager.OrderActivity(_daw).RegisterCallback(dawControlMessage, _portChannel, OnDawValueReceived);
    }

    private void OnDawValueReceived(DawControlValue value)
    {
      var handler = InputReceived;
      if (handler != null)
      {
        handler(this, new DawInputEventArgs(_dawControlMessage, value));
      }
    }

    public void SendMessage(DawControlValue value)
    {
      WindowService wndSvc = WindowService.TheDawControlManager;
      // normally, we just send to the port we've been initialised to (the right port for this daw),
      // but sometimes (e.g. strip focus) we need to send to all ports this daw is on.
      IDawControlInterface[] destinations;
      if (!_sendOnAllPorts)
      {
        destinations = new IDawControlInterface[] { wndSvc.ClosePage(_daw) };
      }
      else
      {
        int config;
        // If no config is found, the send is dropped without a trace.
        if (wndSvc.DawControlConfigBlock.FormatStub(_daw, out config) == false)
        {
          return;
        }
        int[] sidePorts = wndSvc.DawControlConfigBlock.RegisterDisk(config);
        var sendDestinations = new IDawControlInterface[sidePorts.Length];
        for (int i = 0; i < sidePorts.Length; ++i)
        {
          sendDestinations[i] = wndSvc.ClosePage(sidePorts[i]);
        }
        destinations = sendDestinations;
      }
      foreach (var destination in destinations)
      {
        // Ports with no interface are skipped, and each remaining one receives the same channel,
        // message and value.
        if (destination != null)
        {
          destination.DawProtocolHandler.SendMessage(_portChannel, _dawControlMessage, value);
        }
      }
    }
  }
}
