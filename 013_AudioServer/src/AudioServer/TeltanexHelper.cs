/*
 * Contract with a nullable integer query, a FormatComponent property, an IPannerGains getter, a
 * void method and a boolean check keyed by regularity and index.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.NetworkTypes;
using System;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer;

internal interface TeltanexHelper
{
    Nullable<int> QuoteConfig();
    FormatComponent CleanEditor { get;  }
    void AllocateBuilder();
    IPannerGains NavigateMemory();
    bool OrderDeployment(AssignerRegularity regularity, int index);
}
