/*
 * Splits outgoing data into packets that each fit in one message payload after the head. Items are
 * added whole to a working packet with TryAddData; when one does not fit, the caller finishes the
 * packet with CompleteMessage and goes on filling the next. MessageCount and Messages report the
 * finished packets followed by the working packet if it holds any bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal class XmlFileDesignerConditionSet : DisposableObject
    {
        public XmlFileDesignerConditionSet(ushort messageHeadSize)
        {
            // Each packet's capacity is the payload maximum less the head size: were the maximum
            // 1000 and the head 24, each packet could take 976 bytes.
            PackageSizeBytes = MessagePayload.MaxSizeBytes - messageHeadSize;
        }

        public uint PackageSizeBytes
        {
            get;
        }

        /// <summary>
        /// The working packet counts only when it holds data, and Messages yields it only then.
        /// </summary>
        public ushort MessageCount
        {
            get
            {
                int c = 0;
                if (_collections != null)
                {
                    c += _collections.Count;
                }
                if (_workingPayload.Count > 0)
                {
                    c++;
                }
                // The cast to ushort keeps only the low 16 bits, so a count above 65535 would
                // wrap.
                return (ushort)c;
            }
        }

        /// <summary>
        /// Example: with a capacity of 976 and 900 bytes held, 76 remain, so a 76-byte item fits
        /// and a 77-byte one is refused.
        /// </summary>
        public uint BytesRemaining => (uint)(PackageSizeBytes - (uint)_workingPayload.Count);

        public IEnumerable<IEnumerable<byte>> Messages
        {
            get
            {
                if (_collections != null)
                {
                    foreach (List<byte> dataList in _collections)
                    {
                        // The lists themselves are yielded, not copies, and the sequence is
                        // evaluated lazily, so bytes added to the working packet before
                        // enumeration reaches it appear in the output.
                        yield return dataList;
                    }
                }
                if (_workingPayload.Count > 0)
                {
                    yield return _workingPayload;
                }
            }
        }

        public void CompleteMessage()
        {
            // An empty packet is never moved to the finished list, which keeps every finished
            // packet non-empty.
            if (_workingPayload.Count == 0)
            {
                throw new InvalidOperationException("Working payload has not had any data added to it");
            }
            // The finished list is created only on the first completion, which is why MessageCount
            // and Messages test it for null.
            if (_collections == null)
            {
                _collections = new List<List<byte>>
                {
                    _workingPayload
                };
            }
            else
            {
                _collections.Add(_workingPayload);
            }
            _workingPayload = new List<byte>();
        }

        public bool TryAddData(ICollection<byte> data)
        {
            // An item is never split: if it does not fit it is refused whole and the working
            // packet stays unchanged, and an item larger than the capacity is refused even by an
            // empty packet.
            if (!WillDataFit((uint)data.Count))
            {
                return false;
            }
            _workingPayload.AddRange(data);
            return true;
        }

        public bool WillDataFit(uint dataItemBytes)
        {
            return dataItemBytes <= BytesRemaining;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // After disposal both lists are null, so members that read the working packet
                // throw NullReferenceException.
                _workingPayload = null;
                _collections = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private List<List<byte>> _collections;
        private List<byte> _workingPayload = new List<byte>();
    }
}
