/*
 * Builds the "ProcessUtil" command level, which always holds a show command and gets
 * WriteGlobalSettingsCommand's "Write" command only when ProcessUtil reports that it supports
 * global settings files.
 */
#define TRACE

using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using CmdLevelDefinition = PRIRORA.CmdInterp.CmdLevel;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;

using PRIRORA.Diagnostics.Environmental;
using PRIRORA.UtilsLib;

#pragma warning disable 1591

namespace PRIRORA.Diagnostics.Environmental
{
   public static class CommandsBuilder
   {
      [NotNull]
      public static CmdBase Build()
      {
         var ret = new CmdLevelDefinition("ProcessUtil", "Commands that interrogate environmental settings such as those of ProcessUtil.");

         ret.AddCmd(new ShowProcessUtilCommand().Cmd);

         if(ProcessUtil.SupportsGlobalSettingsFiles)
            ret.AddCmd(new WriteGlobalSettingsCommand().Command);

         return ret;
      }
   }
}
