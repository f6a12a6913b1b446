/*
 * Attribute that holds one title string. AllowMultiple lets a single target carry several titles,
 * each as a separate instance.
 */
namespace PRIRORA.IODevice
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class ContextEditor : System.Attribute
    {
        readonly string m_title;

        public ContextEditor(string queryID)
        {
            m_title = queryID;
        }

        public string Title
        {
            get { return m_title; }
        }
    }
}
