/*
 * Event data carrying a batch of DialogData from one source, tagged with a sequence number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
  [DataContract]
  public class DialogDataEventArgs : DirectDataEventArgs
  {
    public DialogDataEventArgs (IEnumerable<DialogData> DialogDatas, Guid mdmSourceId, int seqNo)
    {
      // ToList takes a snapshot, so later changes to the passed sequence do not alter Dialogs; a
      // null argument throws.
      Dialogs = DialogDatas.ToList ();
      SourceId = mdmSourceId;
      SeqNo = seqNo;
    }

    [DataMember]
    public int SeqNo { get; private set; }

    [DataMember]
    public Guid SourceId { get; private set; }

    [DataMember]
    public IEnumerable<DialogData> Dialogs { get; private set; }

    public override string ToString ()
    {
      return string.Format ("Source Id {0} seqNo {1} numDialogs {2}", SourceId, SeqNo, Dialogs.Count ());
    }
  }
}
