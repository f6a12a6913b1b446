/*
 * Fills the path-number field: the master's long name when a slave regularity has a master with a
 * current name, otherwise the default long name.
 */
using PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class PathNumberNameDisplay : INameDisplay
    {
        /// <summary>
        /// Only the presence of the master's current name matters; its contents are not read.
        /// </summary>
        public void GenerateNameDisplay(NameDisplayParameters dispParams, ChannelNameOptionDisplayValueEventArgs channelName)
        {
            var connection = dispParams.IsSlaveRegularity ? dispParams.NameGenericFunction.GetSingleMaster ( ) : null ;
            NameValueEventArgs myNameEventArgs = connection?.CurrentName ;
            channelName.PathNumber = myNameEventArgs == null 
                                                           ? dispParams.DefaultLongName 
                                                           : dispParams.MasterLongName ;
        }
    }
}
