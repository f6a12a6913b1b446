/*
 * Exposes a text status value, seeded from the constructor's status string, as an assignable
 * generic function with the legends QryS and Query State, with no storage and no grouping.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    class CommandEventArgsMemoryResolver : TextGenericFunction
    {
       /// <summary>
       /// The keywords, path, id and tile go straight to the text assigner function, and status
       /// only sets the initial value.
       /// </summary>
       public CommandEventArgsMemoryResolver(string keywords, AssignerRegularity Path, int Id, int Tile, 
           string status)
            : base(new TextValueEventArgs(status))
        {
            SetFunctions(
                new TextGenericAssignerFunction(keywords, Path, Id, Tile, 
                    new[] { "QryS", "Query State" }, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this)
            );
        }

        protected override void UpdateHardware()
        {
        }
    }
}
