/*
 * Both explicit ComposeMessages implementations throw NotSupportedException, so calling either
 * overload through IComposesMessages on this type fails rather than composing anything.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
  internal abstract class ActivitySerializer: IComposesMessages
  {
    SolteRen.ConMon.TxMessage[] IComposesMessages.ComposeMessages<T>(Arguments arguments, string context)
    {
      throw new NotSupportedException();
    }

    SolteRen.ConMon.TxMessage[] IComposesMessages.ComposeMessages(Operation operation, Arguments arguments, string context)
    {
      throw new NotSupportedException();
    }
  }
}
