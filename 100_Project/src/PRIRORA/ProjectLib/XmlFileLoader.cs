namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Created once by Project.InitServer; its one caller only constructs it.
    /// </summary>
    public class XmlFileLoader
    {
        public XmlFileLoader()
        {
        }
    }
}
