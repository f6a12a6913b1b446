/*
 * Shows a format component's position on the object position display, on the output side only.
 * Incoming values are ignored. DeletePage sends the component's X, Y and Z as a three-element
 * list. A null component, or one that is not a dynamic object, sends the shared empty default
 * list, which clears the display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib.RoutingEngine.Signals;
using PRIRORA.AudioServer.AudioUtilsLib.RoutingEngine.Signals.SignalTypes;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.MusicFormatLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioServer;

/// <summary>
/// The origination point for the Binaural Renderer information
/// </summary>
class ConnectionCollection : AssignerFunction
{
    private static readonly DoubleListValueEventArgs windowMap = new();

    public ConnectionCollection(string activeSession, AssignerRegularity parentLock,
                          int optionsCache, int managerCollection) 
        : base(activeSession, parentLock, optionsCache, managerCollection, DisplayAs.ObjectPosition, windowMap,
            validInput: InputValidity.Toggle, validOutput: OutputValidity.Toggle, colourValidOverride: true)
    { }

    protected override void Input(ValueEventArgs e)
    { }

    public void DeletePage(FormatComponent activeSession)
    {
        if (activeSession == null || activeSession.ComponentType != FormatComponentType.DynamicObject)
        {
            // This default instance is shared and is sent here whenever there is no dynamic object
            // position to show.
            SendToDisplays(windowMap);
        }
        else
        {
            SendToDisplays(new DoubleListValueEventArgs(new List<double>
            {
                activeSession.XPos,
                activeSession.YPos,
                activeSession.ZPos,
            }));
        }
    }
}
