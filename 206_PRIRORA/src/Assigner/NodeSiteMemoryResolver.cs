/*
 * Registers a command that lists assignable functions from one result source: it wraps getResults
 * in a query, adds the shared filters from parsed arguments, then prints or exports through
 * OpenWindow before disposing.
 */
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;

namespace PRIRORA.Assigner
{
  sealed class NodeSiteMemoryResolver : ToolboxOptionsMemoryResolver
  {
    readonly ResultOutput.GetResults<AssignableFunction> getResults;
    public NodeSiteMemoryResolver(string name, string description, ResultOutput.GetResults<AssignableFunction> getResults)
    {
      this.getResults = getResults;
      Cmd = new Cmd(name, description, Run, Arguments);
    }

    void Run(UserArgumentValues args)
    {
      using (var query = new Query<AssignableFunction>(getResults))
      {
        ApplyFilters(args, query);
        OpenWindow(args, query);
      }
    }
  }
}
