/*
 * Splits text lines into two groups by whether the second character is a space. Lines like "o
 * value" form the second group, keyed by their first character, and every other line forms the
 * first. Callers can test whether a character is present in either group, or fetch the value that
 * follows a key character. Each line is expected to be non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    static class SymbolSerializer {
        internal static IEnumerable<string> BuildMemory(this IEnumerable<string> categoryHeader) {
            // Keeps empty and one-character lines and any line whose second character is not a
            // space, so "ab" stays but "x " and "x y" are dropped.
            return categoryHeader.Where(delegate(string line) {
                if (line.Length < 2)
                    return true;
                if (line[1] != ' ')
                    return true;
                else
                    return false;
            });
        }

        internal static IEnumerable<string> ClonePane(this IEnumerable<string> categoryHeader) {
            // Needs at least three characters with a space second, so "x " falls into neither
            // group; this length check also guarantees that the index 0 reads below never fail.
            return categoryHeader.Where(delegate(string line) {
                if (line.Length <= 2)
                    return false;
                if (line[1] != ' ')
                    return false;
                return true;
            });
        }

        internal static bool LoadActivity(this IEnumerable<string> categoryHeader, char containerInstance) {
            var bookmarkAttribute = new BookmarkAttribute {
                categoryHeader = containerInstance
            };
            // The input is copied to an array so that both filters walk the same lines and a lazy
            // source is enumerated only once.
            var memory = categoryHeader.ToArray();
            // For first-group lines the character may appear anywhere in the line, but for
            // second-group lines it must be the first character.
            return
                memory.BuildMemory().Any(new Func<string, bool>(bookmarkAttribute.LoadActivity)) ||
                memory.ClonePane().Any(new Func<string, bool>(bookmarkAttribute.CloseStub));
        }

        internal static bool IncreaseAction(this IEnumerable<string> categoryHeader, char containerInstance, out string logCount) {
            var resourceSite = new ResourceSite {
                categoryHeader = containerInstance
            };
            var array = categoryHeader.ClonePane().Where(new Func<string, bool>(resourceSite.ClonePane)).ToArray();
            if (array.Length == 0) {
                logCount = null;
                return false;
            }
            // Only the first matching line counts; the key and its space are cut off and the rest
            // trimmed, so "o  out.txt " with 'o' gives "out.txt".
            logCount = array[0].Substring(2).Trim();
            return true;
        }

        sealed class BookmarkAttribute {
            public char categoryHeader;

            internal bool LoadActivity(string categoryHeader) {
                // True when any character of the line equals the stored one; an empty line gives
                // false.
                return categoryHeader.Any(new Func<char, bool>(this.IncreaseAction));
            }

            internal bool IncreaseAction(char categoryHeader) {
                return categoryHeader == this.categoryHeader;
            }

            internal bool CloseStub(string categoryHeader) {
                return categoryHeader[0] == this.categoryHeader;
            }
        }

        sealed class ResourceSite {
            public char categoryHeader;

            internal bool ClonePane(string categoryHeader) {
                return categoryHeader[0] == this.categoryHeader;
            }
        }
    }
}
