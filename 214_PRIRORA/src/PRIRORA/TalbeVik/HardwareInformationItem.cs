/*
 * Holds a text value under a name fixed at construction, formatted either as a CSV row or as
 * "name: value".
 */
namespace PRIRORA.TalbeVik
{
    public class HardwareInformationItem
    {
        private readonly string name;
        private string value;

        public HardwareInformationItem(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public string GetCsv()
        {
            // The trailing comma and newline make one CSV row with an empty third column; a null
            // name or value prints as empty.
            return Name + "," + Value + ",\n";
        }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }
}
