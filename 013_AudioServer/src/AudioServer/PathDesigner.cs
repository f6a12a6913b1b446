/*
 * Contract returning a NackErrorCodes result for a ushort id and a VectorManager.
 */
using PRIRORA.AudioServer.ProductionAutomation;

namespace AudioServer;

internal interface PathDesigner
{
    NetworkStream.NackErrorCodes FormatStream(ushort id, NetworkStream.VectorManager manager);
}
