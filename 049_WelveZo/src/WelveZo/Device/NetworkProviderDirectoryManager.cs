/*
 * Sends ConMon control messages to a Dante device through the wrapped Client. A bulk status
 * request or a set of parameter states is turned into messages by MessageComposer. Each message is
 * then sent as its own request, whose callback traces failures. A static, locked random generator
 * also provides randomized delays, which callers can use as timer intervals.
 */
namespace PRIRORA.WelveZo.Device
{
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Communicates with a Dante device using its ConMon client.
/// </summary>
internal sealed class NetworkProviderDirectoryManager
{
    /// <summary>
    /// One generator is shared by every instance; SortStore takes a lock before using it, because
    /// Random is not thread-safe.
    /// </summary>
    private static readonly Random _randomGenerator = new Random();
    private static readonly SeverityTraceSource DevicesControllerTrace = new SeverityTraceSource("DevicesController");

    private readonly Client conMonClient;

    public NetworkProviderDirectoryManager(Client conMonClient)
    {
        PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
        this.conMonClient = conMonClient;
    }

    /// <summary>
    /// The result comes from Random.Next(min, max), whose upper bound is exclusive, so min = 1500
    /// and max = 6000 yield a whole number from 1500 to 5999, returned as a double. The asserts
    /// require min to be at least 1 and strictly below max.
    /// </summary>
    public static double SortStore(int min, int max)
    {
        PriroraAssert.Assert(min >= 1, "minDelayMilliseconds >= 1");
        PriroraAssert.Assert(min < max, "minDelayMilliseconds < maxDelayMilliseconds");
        int rnd;
        lock (NetworkProviderDirectoryManager._randomGenerator)
            rnd = NetworkProviderDirectoryManager._randomGenerator.Next(min, max);
        PriroraAssert.Assert(rnd >= 1, "returnValue >= 1");
        return rnd;
    }

    private static Arguments CreateBulkStatusArguments(CommsContract commsContract)
    {
        PriroraAssert.Assert(commsContract != null);
        
        // A bulk status request is a request for the CompatibilityMatrix parameter carrying the
        // negotiated contract; it is built with Result.Ok.
        return new Arguments(Result.Ok, ParameterId.CompatibilityMatrix) { CommsContract = commsContract };
    }

    public void BatchBuildServer(string deviceName, CommsContract commsContract)
    {
        PriroraAssert.Assert(deviceName != null, "deviceName != null");
        PriroraAssert.Assert(commsContract != null, "commsContract != null");

        var arguments = NetworkProviderDirectoryManager.CreateBulkStatusArguments(commsContract);
        // The composed messages are materialized so they are enumerated once and their count can
        // be checked.
        var messages = this.ComposeMessages<RequestParameterOperation>(arguments, "RequestBulkStatus", deviceName).ToArray();
        
        // A bulk status request must compose to exactly one message; zero or several throw instead
        // of sending a partial request.
        if (messages.Length != 1)
        {
            throw new InvalidOperationException("Bulk status must be defined in one message.");
        }

        var txMessage = messages[0];
        this.conMonClient.RequestSendControlMessage(this.CreateRequest(txMessage), false);
    }

    public void SaveReference(string deviceName, Arguments arguments)
    {
        PriroraAssert.Assert(deviceName != null, "deviceName != null");
        PriroraAssert.Assert(arguments != null, "arguments != null");
        
        // Unlike the bulk request, any number of messages is accepted here, and each one is sent
        // as it is enumerated.
        var messages = this.ComposeMessages<SetParameterOperation>(arguments, "SetParameterStates", deviceName);
        foreach (var txMessage in messages)
        {
            this.conMonClient.RequestSendControlMessage(this.CreateRequest(txMessage), false);
        }
    }

    private IEnumerable<TxMessage> ComposeMessages<TOperation>(Arguments arguments, string operationName, string deviceName)
        where TOperation : Operation
    {
        PriroraAssert.Assert(arguments != null);
        
        var messages = MessageComposer.Instance.ComposeMessages<TOperation>(arguments, operationName, true, deviceName);
        PriroraAssert.Assert(messages != null);

        return messages;
    }

    private TxMessageRequest CreateRequest(TxMessage textMessage)
    {
        // The callback only writes an error trace when the request reports WasSuccessful as false;
        // successful requests produce no trace.
        return new TxMessageRequest(textMessage) { Callback = request =>
        {
            if (request.WasSuccessful == false)
            {
                NetworkProviderDirectoryManager.DevicesControllerTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("TxMessageRequest {0} failed with {1}", request, request.ResultString));
            }
        } };
    }
}
}
