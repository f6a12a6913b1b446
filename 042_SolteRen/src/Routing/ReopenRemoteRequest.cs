/*
 * Stores a browsed name and a managed-domain flag for a reopen request derived from
 * RequestWithCallback; both are readonly and fixed once it is constructed.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{
  public class ReopenRemoteRequest : RequestWithCallback<ReopenRemoteRequest>
  {
    private readonly string m_browsedName;
    private readonly bool m_isInManagedDomain;

    public ReopenRemoteRequest(string browsedName, [MarshalAs(UnmanagedType.U1)] bool isInManagedDomain)
    {
      m_browsedName = browsedName;
      m_isInManagedDomain = isInManagedDomain;
    }

    public string BrowsedName { get { return m_browsedName; } }

    /// <summary>
    /// The U1 attribute returns the flag as a single byte to native callers, matching the
    /// constructor parameter.
    /// </summary>
    public bool IsInManagedDomain { [return: MarshalAs(UnmanagedType.U1)] get { return m_isInManagedDomain; } }

    public override String ToString()
    {
      // Builds base text plus "[name]", so base "R" with name "Spk" gives "R[Spk]"; a null name
      // leaves empty brackets.
      StringBuilder suffix = new StringBuilder(base.ToString());
      String browsedName = m_browsedName;
      suffix.Append("[").Append(browsedName).Append("]");
      return suffix.ToString();
    }
  }
}
