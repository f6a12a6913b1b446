/*
 * Abstract base for enum routing functions that builds three collaborators in its constructor and
 * hands them to SetFunctions together. The assigner shows the value in the settings menu. Storage
 * is chosen by priority and grouping by whether the regularity is a slave one. High-priority
 * routes are also restricted to priority input once the functions are installed.
 */
#region

using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Route using an enum.
    /// </summary>
    /// <typeparam name="outputID">Enum type of routable values</typeparam>
    internal abstract class DatabaseFactory<outputID> : EnumGenericFunction<outputID> where outputID : struct
    {
        protected DatabaseFactory ( string name, AssignerRegularity regularity, int mixerIP, int mixerPort,
                                 string[] legends, outputID sourceValue, bool highPriority,
                                 IEnumerable<outputID> querySet = null )
            : base ( new EnumValueEventArgs<outputID> ( sourceValue ),  querySet, false )
        {
            EnumGenericAssignerFunction<outputID> a =
                new EnumGenericAssignerFunction<outputID> ( name, regularity, mixerIP, mixerPort, legends,
                                                           (  this ), DisplayAs.SettingsMenu );

            GenericGrouping c;
            {
                // A non-slave regularity gets a master/slave grouping with no grouping, while a
                // slave regularity links to its master instead.
                if ( !regularity.IsSlaveRegularity () )
                {
                    c =
                        new PRIRORA.GenericFunctionLib.GenericFunctionLib.NoGroupingMasterSlaveGenericGrouping ( this );
                }
                else
                {
                    c = new LinkToMasterSlaveGenericGrouping ( this );
                }
            }


            GenericStorage b;
            // Normal-priority routes are recalled from the showfile, whereas high-priority routes
            // get no storage at all.
            if ( !highPriority )
            {
                b = new ShowfileStorageGenericStorage ( this, GenericStorageProjectItemType.Recall );
            }
            else
            {
                b = new NoGenericStorage ( this );
            }

            SetFunctions ( a,
                          b,
                          c
                );
            if ( highPriority )
            {
                // Only high-priority routes get this restriction, applied to the assigner
                // installed just above.
                a.SetInputValidity ( InputValidity.OnlyPriority, true );
            }
        }
    }
}
