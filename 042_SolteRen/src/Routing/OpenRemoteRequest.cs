/*
 * Holds a browsed name and a managed-domain flag for a request built on RequestWithCallback; both
 * values are set once in the constructor.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{
  public class OpenRemoteRequest : RequestWithCallback<OpenRemoteRequest>
  {
    private readonly string m_browsedName;
    private readonly bool m_isInManagedDomain;

    /// <summary>
    /// MarshalAs U1 makes the flag cross a native boundary as a one-byte value, and the getter's
    /// return uses the same layout.
    /// </summary>
    public OpenRemoteRequest(string browsedName, [MarshalAs(UnmanagedType.U1)] bool isInManagedDomain)
    {
      m_browsedName = browsedName;
      m_isInManagedDomain = isInManagedDomain;
    }

    public string BrowsedName { get { return m_browsedName; } }

    public bool IsInManagedDomain { [return: MarshalAs(UnmanagedType.U1)] get { return m_isInManagedDomain; } }

    public override String ToString()
    {
      // Appends the name in brackets to the base text: base "R" with name "Mic" gives "R[Mic]",
      // and a null name gives "R[]".
      StringBuilder suffix = new StringBuilder(base.ToString());
      String browsedName = m_browsedName;
      suffix.Append("[").Append(browsedName).Append("]");
      return suffix.ToString();
    }
  }
}
