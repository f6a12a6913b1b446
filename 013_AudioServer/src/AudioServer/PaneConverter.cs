/*
 * Contract exposing an ActionSite, an FftOverlayControllerType, a settable integer Id and two
 * events, plus two queries, one returning two integers through out parameters.
 */
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer;

internal interface PaneConverter
{
    ActionSite SelectIntercancellingFunction { get; }
    FftOverlayControllerType Type { get; }

    void CopyDevice(out int first, out int second);
    float CopyServer();

    event EventHandler nameInstance;
    event EventHandler<RealValueEventArgs> nextKeywords;
    int Id { get; set; }
}
