/*
 * Declares an internal contract with a single read-only property, DetachMenuItem, which hands
 * callers an IReadOnlyList of GenericFunction objects; through this interface callers can
 * enumerate and index the list but cannot add or remove entries.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Automation;
using PRIRORA.ConsoleRouting;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLorGenericControlLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RoutingEngine.AudioRouting;
using PRIRORA.RoutingEngine.Parameters;
using PRIRORA.RoutingEngine.Source;
using PRIRORA.TrackingControlLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVikLib;
using PRIRORA.AudioServer.Project;
using PRIRORA.RoutingEngine.Assigner.Controllers;
using IpMidiTypes = PRIRORA.IpMidi.IpMidiTypes;

namespace AudioServer
{
  internal interface ActionTree
  {
    System.Collections.Generic.IReadOnlyList<PRIRORA.GenericFunctionLib.GenericFunction> DetachMenuItem { get; }
  }
}
