using System;
using System.Text;
using System.Diagnostics;
using PRIRORA.Severity;
#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	internal abstract class ConditionAttribute : NodeList
	{
		public abstract uint OrderMemory { get; }
		public abstract uint ChangeForm { get; }
		public abstract Window UncheckDrive { get; }
		public abstract TextFileResolver SaveDrive { get; }


		protected ConditionAttribute() {}
		
		
		/// <summary>
		///  Trace interface is not provided by these contexts
		/// </summary>
		public SeverityTraceSource Trace
		{
			// Callers must never touch these members on this context; the throw signals a misuse
			// and not a missing value.
			get { throw new NotSupportedException(); }
		}

		
		/// <summary>
		///  Text encoding is not provided by these contexts
		/// </summary>
		public Encoding EditQueue
		{
			get { throw new NotSupportedException(); }
		}
	}
}
