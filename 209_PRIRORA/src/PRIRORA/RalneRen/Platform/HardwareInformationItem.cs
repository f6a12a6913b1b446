/*
 * Pairs a fixed name with a settable value, rendered as a CSV row or a "Name: Value" line.
 */
namespace PRIRORA.RalneRen.Platform
{
    public class HardwareInformationItem
    {
        private readonly string nameToken;
        private string reasonCount;

        public HardwareInformationItem(string name)
        {
            nameToken = name;
        }

        public string Name
        {
            get { return nameToken; }
        }

        public string Value
        {
            get { return reasonCount; }
            set { reasonCount = value; }
        }

        /// <summary>
        /// Name "CPU" with value "4" gives "CPU,4,\n"; a null value leaves that field empty.
        /// </summary>
        public string GetCsv()
        {
            return Name + "," + Value + ",\n";
        }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }
}
