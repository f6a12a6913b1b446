/*
 * Enumerates six dialog kinds, including password, progress and blocking-operation dialogs.
 */
using System;

namespace PRIRORA.NetworkTypes.DirectData
{
    public enum DialogType
    {
        PasswordChangePrompt, Progress, UserPrompt, PasswordPrompt, SurfaceLock, BlockingOperation
    }
}
