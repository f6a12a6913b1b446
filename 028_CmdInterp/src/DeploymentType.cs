/*
 * Prints an array of results through a caller's print action. When there are more than pageSize
 * items, it pages the output and asks before each page whether to continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
	public static class DeploymentType {
		public const int categorySet = 100;

		public static void ListTreeNode<T>(this T[] items, Action<T> print, int pageSize = 100) where T : class {
			Console.WriteLine("Got {0} results.", items.Length);
			if (items.Length == 0) {
				return;
			}
			bool paged = items.Length > pageSize;
			bool abort = false;
			using (IEnumerator<T> enumerator = items.AsEnumerable().GetEnumerator()) {
				for (int next = 1; ; ) {
					if (paged) {
						while (true) {
							int first = next;
							// With 250 items and pageSize 100, the prompts cover 1 to 100, 101 to
							// 200 and 201 to 250.
							int last = Math.Min(items.Length, first + pageSize - 1);
							Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", first, last);
							if (ReadContinueAnswer(ref abort)) {
								break;
							}
							Console.WriteLine("Invalid input...\n");
						}
						if (abort) {
							break;
						}
					}
					Console.WriteLine();
					foreach (T item in AssistantSettings.ListTreeNode(TeltanexLayout.HideFunction<T>(enumerator, pageSize))) {
						print(item);
						// next is one past the count printed, so abort is set once every item is
						// out; after 100 of 250 it is 101, and 150 remain.
						if (++next > items.Length) {
							abort = true;
						}
					}
					if (abort) {
						break;
					}
					Console.WriteLine(items.Length - next + 1 + " results remain");
				}
			}
		}

		/// <summary>
		/// Returns true for an accepted answer: an empty line continues, and a lone lowercase q or
		/// end of input sets abort. A whitespace-only or any other line is rejected.
		/// </summary>
		static bool ReadContinueAnswer(ref bool abort) {
			string line = Console.ReadLine();
			if (line == null) {
				abort = true;
				return true;
			}
			if (line.Length == 0) {
				return true;
			}
			string answer = line.Trim();
			if (answer.Length == 1 && answer[0] == 'q') {
				abort = true;
				return true;
			}
			return false;
		}

		public delegate T[] ComponentAttribute<T>(NodeList<T> filter);
		public delegate IEnumerable<T> NodeList<T>(IEnumerable<T> input);
	}
}
