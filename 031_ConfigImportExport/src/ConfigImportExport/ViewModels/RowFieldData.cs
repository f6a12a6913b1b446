/*
 * Plain holder for one field's text and display width; ToString returns the text, so a list
 * showing the object shows FieldStr.
 */
namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class RowFieldData
    {
        private string _fieldStr;
        private double _fieldWidth;

        public RowFieldData()
        {
        }

        public string FieldStr
        {
            get { return _fieldStr; }
            set { _fieldStr = value; }
        }

        public double FieldWidth
        {
            get { return _fieldWidth; }
            set { _fieldWidth = value; }
        }

        public override string ToString()
        {
            return FieldStr;
        }
    }
}
