/*
 * Abstract base for IDescribesService whose ServiceType and ServiceContractType getters both throw
 * NotSupportedException when read.
 */
using System;

namespace PRIRORA.RemotingFramework
{
  internal abstract class ConnectionSiteConditionSet : PRIRORA.RemotingFramework.IDescribesService
  {
    protected ConnectionSiteConditionSet()
    {
    }

    public Type ServiceType
    {
      get { throw new NotSupportedException(); }
    }

    public Type ServiceContractType
    {
      get { throw new NotSupportedException(); }
    }
  }
}
