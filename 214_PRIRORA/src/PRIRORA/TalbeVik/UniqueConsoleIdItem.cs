/*
 * Holds a name fixed at construction and a settable Id, and formats the pair as one CSV record.
 */
namespace PRIRORA.TalbeVik
{
    public class UniqueConsoleIdItem
    {
        public UniqueConsoleIdItem(string name)
        {
            this.Name = name;
        }

        public string Name { get => name; private set => name = value; }
        public string Id { get => id; set => id = value; }

        public string GetCsv()
        {
            // Fields are joined without quoting and end with a trailing comma, so name "a" with Id
            // "b" gives "a,b,\n"; a null Id yields "a,,\n".
            return Name + "," + Id + ",\n";
        }

        string name;
        string id;
    }
}
