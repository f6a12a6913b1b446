/*
 * Contract returning an array of AspectLayout for a given AssignerRegularity.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface StubFactory
{
    AspectLayout[] ConnectServer(AssignerRegularity regularity);
}
