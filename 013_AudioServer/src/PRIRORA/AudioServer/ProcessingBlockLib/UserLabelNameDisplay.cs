/*
 * Fills the user-label field with a user-edited name when one applies, and with an empty string
 * otherwise.
 */
using PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class UserLabelNameDisplay : INameDisplay
    {
        public void GenerateNameDisplay(NameDisplayParameters dispParams, ChannelNameOptionDisplayValueEventArgs channelName)
        {
            var connection = dispParams.IsSlaveRegularity ? dispParams.NameGenericFunction.GetSingleMaster ( ) : null ;
            NameValueEventArgs myNameEventArgs = connection?.CurrentName ;
            string userLabel = null ;
            // This function's own edit wins. With no own edit, only a master name whose edit
            // status is User is taken, and only on a slave regularity.
            if ( dispParams.CurrentDisplayVal.LongNameEditStatus == NameEditStatus.Default )
            {
                if ( myNameEventArgs != null )
                {
                    if ( myNameEventArgs. LongNameEditStatus == NameEditStatus.User )
                    {
                        userLabel = myNameEventArgs.LongName ;
                    }
                }
            }
            else
            {
                userLabel = dispParams.CurrentDisplayVal.LongName ;
            }
            // Writes an empty string rather than null when no user label applies.
            channelName.UserLabel = userLabel ?? string.Empty ;
        }

    }
}
