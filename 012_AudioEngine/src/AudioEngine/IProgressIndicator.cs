/*
 * Write-only flag through which implementers are told whether work is in progress.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal interface IProgressIndicator
    {
        bool InProgress { set; }
    }
}
