/*
 * Gives the process a product user GUID that lasts across runs. The static constructor first tries
 * to load the GUID from a file in the config folder; only when that fails does it make a new value
 * and write it back. CreateKey must run before SerializeGuid, because the save writes whatever
 * ProductUserGuid holds at that moment. A failure is traced rather than thrown, so if the GUID was
 * never set the property keeps its empty-string default.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Summary description for ProductUserGuidSystem.
    /// </summary>
    public static class ProductUserGuidSystem
    {
        #region Constants

        private const string ProductUserGuidFileName = "ProductUserGuid.cfg";

        #endregion


        #region Private Fields

        private static readonly SeverityTraceSource SeverityTraceSource = 
			new SeverityTraceSource(MethodBase.GetCurrentMethod()?.DeclaringType?.Name, SourceLevels.Information);

        /// <summary>
        /// Stays empty when neither loading nor creating succeeds, so readers must allow for an
        /// empty value.
        /// </summary>
        private static string m_productUserGuid = "";

        #endregion


        #region Ctors

        static ProductUserGuidSystem()
        {
            try
            {
                // A missing file, an unreadable file or a stored empty GUID all return false here
                // and lead to a new GUID.
                if (DeserialiseGuid() == false)
                {
                    CreateKey();
                    // If saving throws, the new GUID is still kept in memory for this run, but the
                    // next run finds no file and makes another.
                    SerializeGuid();
                }
            }
            catch (Exception e)
            {
                SeverityTraceSource.TraceEvent(TraceEventType.Error, "Unable to initialise user GUID with {0}", e);
            }
        }

        #endregion


        #region Public Properties

        public static string ProductUserGuid
        {
            get => m_productUserGuid;
            private set => m_productUserGuid = value;
        }

        #endregion


        #region Private Methods

        private static bool DeserialiseGuid()
        {
            try
            {
                string filepath = Path.Combine(SystemFilePaths.ConfigFileDir, ProductUserGuidFileName);
                if (File.Exists(filepath))
                {
                    ProductUserGuidData productUserGuidData = FileSerializableObject<ProductUserGuidData>.DeserializeViaXmlSerializer(filepath);

                    if (productUserGuidData != null && !string.IsNullOrEmpty(productUserGuidData.ProductUserGuid))
                    {
                        ProductUserGuid = productUserGuidData.ProductUserGuid;
                        return true;
                    }

                    return false;
                }

                return false;
            }
            catch (Exception e)
            {
                SeverityTraceSource.TraceEvent(TraceEventType.Error, "Unable to load product user GUID with {0}", e);
                return false;
            }
        }

        private static void CreateKey()
        {
            // The hash input joins the user name, the local time in invariant format and the tick
            // count.
            ProductUserGuid = MD5Helpers.ComputeHash($"{Environment.UserName}{DateTime.Now.ToString(CultureInfo.InvariantCulture)}{Environment.TickCount}");
        }

        private static void SerializeGuid()
        {
            string path = Path.Combine(SystemFilePaths.ConfigFileDir, ProductUserGuidFileName);
            FileSerializableObject<ProductUserGuidData>.SerializeViaXmlSerializer(ProductUserGuidData.Create(ProductUserGuid), path);
        }

        #endregion
    }
}
