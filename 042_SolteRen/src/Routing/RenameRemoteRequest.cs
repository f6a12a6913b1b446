/*
 * Carries the name for a rename request, plus a managed-domain flag, on top of
 * RequestWithCallback.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;


namespace SolteRen.Routing
{
  public class RenameRemoteRequest :
      RequestWithCallback<RenameRemoteRequest>
  {
    /// <summary>
    /// Only the constructor assigns these private fields, so they keep their values after
    /// construction.
    /// </summary>
    private String m_name;
    private bool m_isInManagedDomain;

    public RenameRemoteRequest(String name, [MarshalAs(UnmanagedType.U1)] bool isInManagedDomain)
    {
      m_name = name;
      m_isInManagedDomain = isInManagedDomain;
    }

    public String Name { get { return m_name; } }

    public bool IsInManagedDomain { [return: MarshalAs(UnmanagedType.U1)] get { return m_isInManagedDomain; } }

    public override String ToString()
    {
      // Adds the name in brackets after the base text: base "R" with name "Out1" gives "R[Out1]",
      // and a null name gives "R[]".
      StringBuilder suffix = new StringBuilder(base.ToString());
      String name = m_name;
      suffix.Append("[").Append(name).Append("]");
      return suffix.ToString();
    }
  }
}
