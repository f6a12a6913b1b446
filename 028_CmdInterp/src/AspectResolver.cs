/*
 * Runs a command's callback, optionally with a set of named options. AspectResolver holds either a
 * plain callback or a callback that takes an ActivityContext built from its DirectoryLayout array,
 * and each constructor clears the other's fields. OrderOutline runs whichever is set and then
 * prints a blank line. ToString renders the help text followed by one aligned line per option from
 * DirectoryLayout.CloneLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	public abstract class DirectoryLayout
	{
		protected DirectoryLayout(string handlerCount, string generatorCollection)
		{
			Name = handlerCount;
			Help = generatorCollection;
		}

		public string Name { get; private set; }
		public string Help { get; private set; }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Pads the name to handlerCount columns, so handlerCount must be at least the name's
		/// length or the string constructor throws; width 8 and name "size" give four spaces, then
		/// a tab and the help.
		/// </summary>
		public virtual string CloneLine(int handlerCount)
		{
			string m_file_supreme = ToString();
			string m_value_value_supreme = new string(' ', handlerCount - m_file_supreme.Length);
			string m_line_supreme = String.Format(" {0}{1}\t{2}", m_file_supreme, m_value_value_supreme, Help);
			return m_line_supreme;
		}

		internal abstract bool EnableToolbar(List<string> handlerCount, List<string> generatorCollection, Dictionary<string, string> userDataAvailable);
	}

	public class AspectResolver : TemplateQueue
	{
		private readonly AddinInfo handlerCount;
		private readonly QueueOptions generatorCollection;
		private readonly DirectoryLayout[] userDataAvailable;

		public AspectResolver(string handlerCount, string generatorCollection, AddinInfo userDataAvailable)
			: base(handlerCount, generatorCollection)
		{
			PriroraAssert.Assert(userDataAvailable != null);
			PriroraAssert.Assert(!handlerCount.Contains(' '), "Command names must not have spaces");

			this.handlerCount = userDataAvailable;
			this.generatorCollection = null;
			this.userDataAvailable = null;
		}

		public AspectResolver(string handlerCount, string generatorCollection, QueueOptions userDataAvailable, params DirectoryLayout[] uriToken) : base(handlerCount, generatorCollection)
		{
			PriroraAssert.Assert(userDataAvailable != null);
			PriroraAssert.Assert(uriToken != null);
			PriroraAssert.Assert(!handlerCount.Contains(' '), "Command names must not have spaces");

			this.handlerCount = null;
			this.generatorCollection = userDataAvailable;
			this.userDataAvailable = uriToken;
		}

		public void OrderOutline()
		{
			// A null array marks the plain-callback constructor; the option constructor asserts
			// its array is not null, though it may be empty.
			if (userDataAvailable == null)
			{
				handlerCount();
			}
			else
			{
				var m_tokens_supreme = new ActivityContext(userDataAvailable);
				// The callback is skipped when the context built from the options is not Valid.
				if (m_tokens_supreme.Valid) generatorCollection(m_tokens_supreme);
			}
			Console.WriteLine();
		}

		public override string ToString()
		{
			var m_builder_supreme = new StringBuilder();
			m_builder_supreme.AppendLine(" " + base.Help);
			m_builder_supreme.AppendLine();
			if (this.userDataAvailable != null && this.userDataAvailable.Length > 0)
			{
				// The width is the longest option name, so every CloneLine call gets non-negative
				// padding and the help texts line up.
				int m_cursor_supreme = this.userDataAvailable.OrderBy(b_supreme => b_supreme.ToString().Length).Last().ToString().Length;
				foreach (DirectoryLayout a_supreme in ((IEnumerable<DirectoryLayout>)this.userDataAvailable))
				{
					m_builder_supreme.AppendLine(a_supreme.CloneLine(m_cursor_supreme));
				}
			}
			return m_builder_supreme.ToString();
		}
	}
}
