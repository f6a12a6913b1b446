using System;

namespace LiveAudioServer
{
  public static class DiskListEditorSerializer
  {
    /// <summary>
    /// Applies each selected option in turn: dots to spaces, "(Compensated)" to "(Comp)", then
    /// drops a trailing " M", so "Mic.1 M" becomes "Mic 1".
    /// </summary>
    public static string ChangeProcess(this string name, DeploymentInfoEditorSerializer options)
    {
        if (ReplaceBuilder(options, DeploymentInfoEditorSerializer.cancelAvailable))
          name = name.Replace('.', ' ');

        if (ReplaceBuilder(options, DeploymentInfoEditorSerializer.containerDisposed))
          name = name.Replace("(Compensated)", "(Comp)");

        // If it ends in " M" it's a split-mic device and there is potentially no terminology for these in the AoIP driver.
        // Current assumption is only mic clusters are split mic clusters.
        if (ReplaceBuilder(options, DeploymentInfoEditorSerializer.sessionPosition) && name.EndsWith(" M"))
          name = name.Remove(name.Length - 2, 2);

        return name;
    }

    public static bool ReplaceBuilder(this DeploymentInfoEditorSerializer options, DeploymentInfoEditorSerializer flag)
    { 
        // True only when every bit of the flag is set in the options.
        return (options & flag) == flag;
    }
  }
}
