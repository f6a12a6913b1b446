/*
 * Holds four strings describing a software item; they are set once by the constructor and only
 * read afterwards, and nothing checks them, so null or empty values pass through unchanged.
 */
namespace PRIRORA.TalbeVik.SoftwareUpdate
{
    public class SoftwareData
    {
        private readonly string os;
        /// <summary>
        /// Arguments are stored as given, in the order os, product, version, productUserGuid.
        /// </summary>
        public SoftwareData(string os, string product, string version, string productUserGuid)
        {
            this.os = os;
            this.product = product;
            this.version = version;
            this.productUserGuid = productUserGuid;
        }
        public string OS
        {
            get { return os; }
        }
        private readonly string product;
        public string Product
        {
            get { return product; }
        }
        private readonly string version;
        public string Version
        {
            get { return version; }
        }
        private readonly string productUserGuid;
        public string ProductUserGuid
        {
            get { return productUserGuid; }
        }
    }
}
