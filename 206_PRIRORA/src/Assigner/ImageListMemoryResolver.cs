/*
 * Registers a command that lists assignable controls from one result source: it wraps getResults
 * in a query, adds the shared filters from parsed arguments, prints or exports the matches, and
 * disposes the query.
 */
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;

namespace PRIRORA.Assigner
{
  sealed class ImageListMemoryResolver : ServerLoaderMemoryResolver
  {
    readonly ResultOutput.GetResults<AssignableControl> getResults;
    public ImageListMemoryResolver(string name, string description, ResultOutput.GetResults<AssignableControl> getResults)
    {
      this.getResults = getResults;
      Cmd = new Cmd(name, description, Run, Arguments);
    }

    void Run(UserArgumentValues args)
    {
      using (var query = new Query<AssignableControl>(getResults))
      {
        ApplyFilters(args, query);
        DisposeSelection(args, query);
      }
    }
  }
}
