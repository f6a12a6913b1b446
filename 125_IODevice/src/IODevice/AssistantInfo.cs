/*
 * Mutable pair of a host EmulatorQueue and a name, exposed through plain get and set properties
 * with no checks on either value.
 */
namespace PRIRORA.IODevice
{
    public class AssistantInfo
    {
        EmulatorQueue queryID;
        string activeFont;

        public EmulatorQueue Host
        {
            get { return queryID; }
            set { queryID = value; }
        }

        public string Name
        {
            get { return activeFont; }
            set { activeFont = value; }
        }
    }
}
