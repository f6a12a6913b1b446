/*
 * Builds the name shown for a function by choosing between default names, the single master's
 * names and the user's own edit. It then attaches a format-component label, but only when the
 * regularity is a slave. The current display value's edit status decides whether master data is
 * consulted at all.
 */
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal static class DriveManager
    {
        /// <summary>
        /// The master connection is looked up only on a slave regularity, so non-slaves always fall
        /// back to the default names unless the user has edited the name.
        /// </summary>
        internal static NameDisplayValueEventArgs OrderResource ( NameDisplayParameters parameters )
        {
            var connection = parameters.IsSlaveRegularity ? parameters.NameGenericFunction.GetSingleMaster ( ) : null ;
            var nameEventArgs = connection?.CurrentName ;
            string longName ;
            string funcShortName ;

            // Precedence runs in this order. A user edit on this function wins. Next comes a user
            // edit on the master, whose long name is reused as the short name. Then the master's
            // long and short names apply, and finally the defaults when there is no master name.
            // For example, a Default status with a master edited to "Vox" gives "Vox" for both
            // names.
            if ( parameters.CurrentDisplayVal.LongNameEditStatus == NameEditStatus.Default )
            {
                if ( nameEventArgs == null )
                {
                    longName = parameters.DefaultLongName ;
                    funcShortName = parameters.DefaultShortName ;
                }
                else
                {
                    if ( nameEventArgs.LongNameEditStatus == NameEditStatus.User )
                    {
                        longName = nameEventArgs.LongName ;
                        funcShortName = longName ;
                    }
                    else
                    {
                        longName = parameters.MasterLongName ;
                        funcShortName = parameters.MasterShortName ;
                    }
                }
            }
            else
            {
                longName = parameters.CurrentDisplayVal.LongName ;
                funcShortName = longName ;
            }

            // Both status fields of the result copy the current display value's long-name status,
            // so inheriting a master's user-edited name does not mark this function as
            // user-edited.
            var shortNameStatus = parameters.CurrentDisplayVal.LongNameEditStatus ;

            NameDisplayValueEventArgs retVal = new NameDisplayValueEventArgs (
                                                                              shortNameStatus
                                                                            , longName
                                                                            , shortNameStatus
                                                                            , funcShortName ) ;
            string formatComponentString = "" ;

            // Mirrors the format-component rule: non-slaves get an empty string, and a slave with
            // info but no component gets "-".
            if ( parameters.IsSlaveRegularity && parameters.NameGenericFunction.ContainingNameBlock.FormatComponentInfo != null )
            {
                var formatComponent = parameters.NameGenericFunction.ContainingNameBlock.FormatComponentInfo.GetFormatComponent ( ) ;
                formatComponentString = formatComponent != null ? formatComponent.Label : "-";
            }

            retVal.FormatCompString = formatComponentString;

            return retVal ;
        }
    }
}
