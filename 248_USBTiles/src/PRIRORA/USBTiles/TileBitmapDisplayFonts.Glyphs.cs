/*
 * Builds five lookup tables that map a char to a TileBitmapChar, and stores each one, wrapped in a
 * TemplateManagerAspectToken, in a static field. Each entry is a stack of row strings in which '*'
 * marks a lit cell and ' ' an unlit one. The static constructor fills the tables strictly in
 * sequence: small into queryID, medium into activeFont, mediumBold into sessionCache, large into
 * uriHandle and largeBold into pathCache. Every table is a local Dictionary that is completely
 * filled before it is handed on, together with a solid block of lit cells and three integers.
 * Entries are five rows tall in the small table, mostly six in the two medium tables and ten in
 * the two large tables.
 */
namespace PRIRORA.USBTiles
{
	using System.Collections.Generic;

	public static partial class TileBitmapDisplayFonts
	{
		/// <summary>
		/// Runs once, before the first use of any static member of TileBitmapDisplayFonts, and the
		/// runtime keeps other threads from seeing the fonts half-built. If any statement here
		/// throws, the type fails to initialise. Every later access to the class then rethrows
		/// TypeInitializationException, so all five fonts are lost, not just the one being built.
		/// </summary>
		static TileBitmapDisplayFonts()
		{
			// The 99 entries that follow cover the same characters, in the same order, as each of
			// the four later tables: 'A' to 'Z', 'a' to 'z', '0' to '9', then punctuation and
			// symbols, then five non-ASCII characters. No table has an entry for the space
			// character. Keys are char values compared exactly, so 'A' and 'a' are distinct
			// entries, and a character that needs a UTF-16 surrogate pair cannot be a key.
			// Dictionary.Add throws ArgumentException for a key already present, so entering a
			// character twice aborts the static constructor instead of replacing the first shape.
			Dictionary<char, TileBitmapChar> small = new Dictionary<char, TileBitmapChar>();
			// Each entry pairs a newly allocated string array with an integer; the array holds one
			// string per row, from top to bottom. For 'A' the five rows are each four characters
			// long and the integer is 4, with the crossbar on row 2. In most entries the integer
			// equals the row length, so widths vary from character to character: 'I' below uses 3,
			// 'M' uses 5 and 'i' uses 1. Trailing spaces are part of a row, so trimming them would
			// leave that row shorter than the integer.
			small.Add('A', new TileBitmapChar(new string[] { " ** ", "*  *", "****", "*  *", "*  *" }, 4));
			small.Add('B', new TileBitmapChar(new string[] { "*** ", "*  *", "*** ", "*  *", "*** " }, 4));
			small.Add('C', new TileBitmapChar(new string[] { " ** ", "*  *", "*   ", "*  *", " ** " }, 4));
			small.Add('D', new TileBitmapChar(new string[] { "*** ", "*  *", "*  *", "*  *", "*** " }, 4));
			small.Add('E', new TileBitmapChar(new string[] { "****", "*   ", "*** ", "*   ", "****" }, 4));
			small.Add('F', new TileBitmapChar(new string[] { "****", "*   ", "*** ", "*   ", "*   " }, 4));
			small.Add('G', new TileBitmapChar(new string[] { " ***", "*   ", "* **", "*  *", " ***" }, 4));
			small.Add('H', new TileBitmapChar(new string[] { "*  *", "*  *", "****", "*  *", "*  *" }, 4));
			// 'I' puts bars across the top and bottom rows around a one-cell stem in column 1.
			// That makes it three columns wide, one narrower than the capitals around it, and its
			// integer of 3 follows that row length rather than a cell size shared by the whole
			// table.
			small.Add('I', new TileBitmapChar(new string[] { "***", " * ", " * ", " * ", "***" }, 3));
			small.Add('J', new TileBitmapChar(new string[] { "  **", "   *", "   *", "*  *", " ** " }, 4));
			small.Add('K', new TileBitmapChar(new string[] { "*  *", "* * ", "**  ", "* * ", "*  *" }, 4));
			small.Add('L', new TileBitmapChar(new string[] { "*  ", "*  ", "*  ", "*  ", "***" }, 3));
			// 'M' takes five columns so that its rows '** **' and '* * *' have a centre column,
			// column 2, where its two diagonals meet. Most capitals in this table are four wide.
			small.Add('M', new TileBitmapChar(new string[] { "*   *", "** **", "* * *", "*   *", "*   *" }, 5));
			small.Add('N', new TileBitmapChar(new string[] { "*  *", "** *", "* **", "*  *", "*  *" }, 4));
			// The rows of 'O' are ' ** ' above three rows of '*  *' and ' ** ' below; the digit
			// '0' further down differs only in its three middle rows, which carry a diagonal.
			small.Add('O', new TileBitmapChar(new string[] { " ** ", "*  *", "*  *", "*  *", " ** " }, 4));
			small.Add('P', new TileBitmapChar(new string[] { "*** ", "*  *", "*** ", "*   ", "*   " }, 4));
			small.Add('Q', new TileBitmapChar(new string[] { " ** ", "*  *", "*  *", "* * ", " * *" }, 4));
			small.Add('R', new TileBitmapChar(new string[] { "*** ", "*  *", "*** ", "* * ", "*  *" }, 4));
			small.Add('S', new TileBitmapChar(new string[] { " ***", "*   ", " ** ", "   *", "*** " }, 4));
			small.Add('T', new TileBitmapChar(new string[] { "***", " * ", " * ", " * ", " * " }, 3));
			small.Add('U', new TileBitmapChar(new string[] { "*  *", "*  *", "*  *", "*  *", " ** " }, 4));
			small.Add('V', new TileBitmapChar(new string[] { "*  *", "*  *", "*  *", "* * ", " *  " }, 4));
			small.Add('W', new TileBitmapChar(new string[] { "*   *", "* * *", "* * *", " * * ", " * * " }, 5));
			small.Add('X', new TileBitmapChar(new string[] { "* *", "* *", " * ", "* *", "* *" }, 3));
			small.Add('Y', new TileBitmapChar(new string[] { "*  *", "*  *", " ** ", "  * ", "  * " }, 4));
			small.Add('Z', new TileBitmapChar(new string[] { "***", "  *", " * ", "*  ", "***" }, 3));
			// Lowercase letters here have the same five-row height as the capitals. Most of them,
			// like 'a', leave row 0 blank so their bodies sit in rows 1 to 4 and read as shorter
			// than the capitals. Letters with ascenders, such as 'b', 'd' and 'h', also light
			// cells in row 0.
			small.Add('a', new TileBitmapChar(new string[] { "    ", " ** ", "*  *", "* **", " * *" }, 4));
			small.Add('b', new TileBitmapChar(new string[] { "*   ", "* * ", "** *", "*  *", "*** " }, 4));
			small.Add('c', new TileBitmapChar(new string[] { "   ", " **", "*  ", "*  ", " **" }, 3));
			small.Add('d', new TileBitmapChar(new string[] { "   *", " * *", "* **", "*  *", " ***" }, 4));
			small.Add('e', new TileBitmapChar(new string[] { "   ", " **", "* *", "** ", " **" }, 3));
			small.Add('f', new TileBitmapChar(new string[] { " *", "* ", "**", "* ", "* " }, 2));
			// With no row below the baseline in this five-row table, 'g' puts its bowl into rows 0
			// to 2 and its hook into rows 3 and 4; unlike most other lowercase entries here, its
			// top row is not blank.
			small.Add('g', new TileBitmapChar(new string[] { " * ", "* *", " **", "  *", "** " }, 3));
			small.Add('h', new TileBitmapChar(new string[] { "*  ", "*  ", "** ", "* *", "* *" }, 3));
			// 'i' is one column wide, with its dot in row 0 and a blank row 1 between dot and
			// stem. That blank row is a single space, not an empty string, so each of its five
			// rows is one character long, matching the integer 1.
			small.Add('i', new TileBitmapChar(new string[] { "*", " ", "*", "*", "*" }, 1));
			small.Add('j', new TileBitmapChar(new string[] { " *", "  ", " *", " *", "* " }, 2));
			small.Add('k', new TileBitmapChar(new string[] { "*  ", "* *", "** ", "* *", "* *" }, 3));
			small.Add('l', new TileBitmapChar(new string[] { "* ", "* ", "* ", "* ", " *" }, 2));
			// 'm' and 'w' are the widest lowercase entries here at five columns each; both leave
			// row 0 blank like the other x-height letters.
			small.Add('m', new TileBitmapChar(new string[] { "     ", "** * ", "* * *", "*   *", "*   *" }, 5));
			small.Add('n', new TileBitmapChar(new string[] { "    ", "* * ", "** *", "*  *", "*  *" }, 4));
			small.Add('o', new TileBitmapChar(new string[] { "    ", " ** ", "*  *", "*  *", " ** " }, 4));
			small.Add('p', new TileBitmapChar(new string[] { "   ", "** ", "* *", "** ", "*  " }, 3));
			small.Add('q', new TileBitmapChar(new string[] { "   ", " **", "* *", " **", "  *" }, 3));
			small.Add('r', new TileBitmapChar(new string[] { "   ", "* *", "** ", "*  ", "*  " }, 3));
			// 's' is one of the two-column lowercase entries, along with 'f', 'j', 'l', 't' and
			// 'z'; only 'i', at one column, is narrower.
			small.Add('s', new TileBitmapChar(new string[] { "  ", "**", "* ", " *", "**" }, 2));
			small.Add('t', new TileBitmapChar(new string[] { "* ", "**", "* ", "* ", " *" }, 2));
			small.Add('u', new TileBitmapChar(new string[] { "    ", "*  *", "*  *", "* **", " * *" }, 4));
			small.Add('v', new TileBitmapChar(new string[] { "   ", "* *", "* *", " * ", " * " }, 3));
			small.Add('w', new TileBitmapChar(new string[] { "     ", "*   *", "* * *", "* * *", " * * " }, 5));
			small.Add('x', new TileBitmapChar(new string[] { "   ", "* *", " * ", "* *", "* *" }, 3));
			small.Add('y', new TileBitmapChar(new string[] { "   ", "* *", " **", "  *", "** " }, 3));
			small.Add('z', new TileBitmapChar(new string[] { "  ", "**", " *", "* ", "**" }, 2));
			// The middle rows of '0', '* **' and '** *', set a diagonal inside the loop, and that
			// diagonal is the only difference from the rows of 'O'.
			small.Add('0', new TileBitmapChar(new string[] { " ** ", "* **", "* **", "** *", " ** " }, 4));
			small.Add('1', new TileBitmapChar(new string[] { " * ", "** ", " * ", " * ", "***" }, 4));
			small.Add('2', new TileBitmapChar(new string[] { "*** ", "   *", " ** ", "*   ", "****" }, 4));
			small.Add('3', new TileBitmapChar(new string[] { "*** ", "   *", " ** ", "   *", "*** " }, 4));
			small.Add('4', new TileBitmapChar(new string[] { "*   ", "*   ", "* * ", "****", "  * " }, 4));
			small.Add('5', new TileBitmapChar(new string[] { "****", "*   ", "*** ", "   *", "*** " }, 4));
			small.Add('6', new TileBitmapChar(new string[] { " ** ", "*   ", "*** ", "*  *", " ** " }, 4));
			small.Add('7', new TileBitmapChar(new string[] { "****", "   *", "  * ", " *  ", " *  " }, 4));
			small.Add('8', new TileBitmapChar(new string[] { " ** ", "*  *", " ** ", "*  *", " ** " }, 4));
			small.Add('9', new TileBitmapChar(new string[] { " ** ", "*  *", " ***", "   *", " ** " }, 4));
			// The round brackets are stored as mirror images, row by row: '(' has ' *' where ')'
			// has '* '. The same holds for the square brackets and for '/' and '\' below, so a
			// change to one side of a pair needs the matching change on the other.
			small.Add('(', new TileBitmapChar(new string[] { " *", "* ", "* ", "* ", " *" }, 2));
			small.Add(')', new TileBitmapChar(new string[] { "* ", " *", " *", " *", "* " }, 2));
			small.Add('%', new TileBitmapChar(new string[] { "*  *", "  * ", "  * ", " *  ", "*  *" }, 4));
			small.Add('/', new TileBitmapChar(new string[] { "   *", "  * ", "  * ", " *  ", "*   " }, 4));
			// The key is written '\\' because a lone backslash begins an escape sequence in a C#
			// character literal; the key itself is one backslash character. Its rows are those of
			// '/' reversed left to right.
			small.Add('\\', new TileBitmapChar(new string[] { "*   ", " *  ", " *  ", "  * ", "   *" }, 4));
			// '.' is a single column of four one-space rows with one lit cell in the bottom row,
			// so it adds only one column to the text it appears in.
			small.Add('.', new TileBitmapChar(new string[] { " ", " ", " ", " ", "*" }, 1));
			small.Add(',', new TileBitmapChar(new string[] { "  ", "  ", "  ", " *", "* " }, 2));
			// ':' is one column wide, with lit cells in rows 1 and 3 and blank rows 0, 2 and 4.
			small.Add(':', new TileBitmapChar(new string[] { " ", "*", " ", "*", " " }, 1));
			small.Add(';', new TileBitmapChar(new string[] { "  ", " *", "  ", " *", "* " }, 2));
			small.Add('[', new TileBitmapChar(new string[] { "**", "* ", "* ", "* ", "**" }, 2));
			small.Add(']', new TileBitmapChar(new string[] { "**", " *", " *", " *", "**" }, 2));
			// '-' lights only row 2, the same row that holds the bar of '+' on the next line, so
			// the two sit at the same height; '=' puts its two bars on rows 1 and 3, one row above
			// and one below that line.
			small.Add('-', new TileBitmapChar(new string[] { "   ", "   ", "***", "   ", "   " }, 3));
			small.Add('+', new TileBitmapChar(new string[] { "   ", " * ", "***", " * ", "   " }, 3));
			small.Add('>', new TileBitmapChar(new string[] { "*  ", " * ", "  *", " * ", "*  " }, 3));
			small.Add('<', new TileBitmapChar(new string[] { "  *", " * ", "*  ", " * ", "  *" }, 3));
			small.Add('*', new TileBitmapChar(new string[] { " * ", "***", " * ", "* *", "   " }, 3));
			small.Add('=', new TileBitmapChar(new string[] { "   ", "***", "   ", "***", "   " }, 3));
			small.Add('?', new TileBitmapChar(new string[] { "***", "  *", " * ", "   ", " * " }, 3));
			// '!' lights rows 0 to 2, leaves row 3 blank and puts its dot in row 4, all in one
			// column.
			small.Add('!', new TileBitmapChar(new string[] { "*", "*", "*", " ", "*" }, 1));
			// The apostrophe key needs the escape '\'' inside a character literal. Its rows are
			// the same as those of '`' on the next line, so the two characters look alike; they
			// are still separate arrays, so a change to one leaves the other unchanged.
			small.Add('\'', new TileBitmapChar(new string[] { "*", "*", " ", " ", " " }, 1));
			small.Add('`', new TileBitmapChar(new string[] { "*", "*", " ", " ", " " }, 1));
			// '|' lights every row of its single column, which makes it the full height of the
			// table.
			small.Add('|', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*" }, 1));
			small.Add('^', new TileBitmapChar(new string[] { " * ", "* *", "   ", "   ", "   " }, 3));
			// A double quote needs no escape inside a character literal, unlike inside a string
			// literal, so '"' is a valid key as written.
			small.Add('"', new TileBitmapChar(new string[] { "* *", "* *", "   ", "   ", "   " }, 3));
			// '~' is five columns wide and puts its wave across rows 1 to 3, with rows 0 and 4
			// blank.
			small.Add('~', new TileBitmapChar(new string[] { "     ", " *   ", "* * *", "   * ", "     " }, 5));
			// '$' fills all five rows and five columns, and column 2 is lit in every row, which
			// gives the vertical stroke through the S shape.
			small.Add('$', new TileBitmapChar(new string[] { " ****", "* *  ", " *** ", "  * *", "**** " }, 5));
			small.Add('@', new TileBitmapChar(new string[] { "*** ", "*  *", "* **", "*   ", "****" }, 4));
			small.Add('{', new TileBitmapChar(new string[] { "  *", " * ", "** ", " * ", "  *" }, 3));
			small.Add('}', new TileBitmapChar(new string[] { "*  ", " * ", " **", " * ", "*  " }, 3));
			small.Add('&', new TileBitmapChar(new string[] { "*** ", "* * ", " *  ", "* * ", "** *" }, 4));
			small.Add('#', new TileBitmapChar(new string[] { " * * ", "****", " * * ", "****", " * * " }, 5));
			// '_' lights only the bottom row across four columns, which puts it on the same row as
			// the lowest cells of the letters.
			small.Add('_', new TileBitmapChar(new string[] { "    ", "    ", "    ", "    ", "****" }, 4));
			small.Add('\u00d8', new TileBitmapChar(new string[] { "   * ", " *** ", "* * *", " *** ", " *   " }, 5));
			// The ellipsis puts its dots in the bottom row only, in columns 0 and 2, so it is
			// narrower than three separate '.' entries with spaces between them.
			small.Add('\u2026', new TileBitmapChar(new string[] { "   ", "   ", "   ", "   ", "* *" }, 3));
			// The two faces differ only in their last two rows, which are swapped: the frowning
			// face has ' ** ' above '*  *', and the smiling face has '*  *' above ' ** '.
			small.Add('\u2639', new TileBitmapChar(new string[] { "    ", "*  *", "    ", " ** ", "*  *" }, 4));
			small.Add('\u263a', new TileBitmapChar(new string[] { "    ", "*  *", "    ", "*  *", " ** " }, 4));
			// The diamond is five columns wide and symmetric about row 2, which is its only fully
			// lit row.
			small.Add('\u2666', new TileBitmapChar(new string[] { "  *  ", " *** ", "*****", " *** ", "  *  " }, 5));
			// The small table goes to queryID along with a separate solid block: five rows of
			// '****' with integer 4, so all twenty cells are lit and the block is as tall as the
			// entries. The trailing integers are 2, 1 and 1 here; the medium tables pass 2, 1, 2
			// and the large ones 2, 2, 2.
			queryID = new TemplateManagerAspectToken(small, new TileBitmapChar(new string[] { "****", "****", "****", "****", "****" }, 4), 2, 1, 1);

			// The medium table has the same 99 keys as the small one, with most entries six rows
			// tall. The extra row lets several letters and digits take shapes that five rows
			// cannot hold, at the cost of one more column in some of them.
			Dictionary<char, TileBitmapChar> medium = new Dictionary<char, TileBitmapChar>();
			// With six rows, 'A' gets a two-row pointed apex and its crossbar on row 3, and it
			// needs five columns, one more than the small 'A'.
			medium.Add('A', new TileBitmapChar(new string[] { "  *  ", " * * ", "*   *", "*****", "*   *", "*   *" }, 5));
			medium.Add('B', new TileBitmapChar(new string[] { "*** ", "*  *", "*** ", "*  *", "*  *", "*** " }, 4));
			medium.Add('C', new TileBitmapChar(new string[] { " ** ", "*  *", "*   ", "*   ", "*  *", " ** " }, 4));
			medium.Add('D', new TileBitmapChar(new string[] { "*** ", "*  *", "*  *", "*  *", "*  *", "*** " }, 4));
			medium.Add('E', new TileBitmapChar(new string[] { "****", "*   ", "*** ", "*   ", "*   ", "****" }, 4));
			medium.Add('F', new TileBitmapChar(new string[] { "****", "*   ", "*** ", "*   ", "*   ", "*   " }, 4));
			medium.Add('G', new TileBitmapChar(new string[] { " ** ", "*  *", "*   ", "* **", "*  *", " ** " }, 4));
			medium.Add('H', new TileBitmapChar(new string[] { "*  *", "*  *", "****", "*  *", "*  *", "*  *" }, 4));
			// 'I' keeps the three-column form of the small table, with its stem stretched over
			// four middle rows instead of three.
			medium.Add('I', new TileBitmapChar(new string[] { "***", " * ", " * ", " * ", " * ", "***" }, 3));
			medium.Add('J', new TileBitmapChar(new string[] { " ****", "   * ", "   * ", "   * ", "*  * ", " **  " }, 5));
			medium.Add('K', new TileBitmapChar(new string[] { "*  *", "* * ", "**  ", "* * ", "*  *", "*  *" }, 4));
			medium.Add('L', new TileBitmapChar(new string[] { "*  ", "*  ", "*  ", "*  ", "*  ", "***" }, 3));
			medium.Add('M', new TileBitmapChar(new string[] { "*   *", "** **", "* * *", "*   *", "*   *", "*   *" }, 5));
			// 'N' grows to five columns here, which lets its diagonal step one column per row
			// through rows 1 to 4; the small 'N' has four columns.
			medium.Add('N', new TileBitmapChar(new string[] { "*   *", "**  *", "* * *", "* * *", "*  **", "*   *" }, 5));
			medium.Add('O', new TileBitmapChar(new string[] { " ** ", "*  *", "*  *", "*  *", "*  *", " ** " }, 4));
			medium.Add('P', new TileBitmapChar(new string[] { "*** ", "*  *", "*** ", "*   ", "*   ", "*   " }, 4));
			medium.Add('Q', new TileBitmapChar(new string[] { " ** ", "*  *", "*  *", "** *", "* * ", " * *" }, 4));
			medium.Add('R', new TileBitmapChar(new string[] { "*** ", "*  *", "*** ", "*  *", "*  *", "*  *" }, 4));
			medium.Add('S', new TileBitmapChar(new string[] { " ** ", "*  *", " *  ", "  * ", "*  *", " ** " }, 4));
			medium.Add('T', new TileBitmapChar(new string[] { "***", " * ", " * ", " * ", " * ", " * " }, 3));
			medium.Add('U', new TileBitmapChar(new string[] { "*  *", "*  *", "*  *", "*  *", "*  *", " ** " }, 4));
			medium.Add('V', new TileBitmapChar(new string[] { "*   *", "*   *", "*   *", "*   *", " * * ", "  *  " }, 5));
			medium.Add('W', new TileBitmapChar(new string[] { "*   *", "*   *", "*   *", "*   *", "* * *", " * * " }, 5));
			medium.Add('X', new TileBitmapChar(new string[] { "*   *", " * * ", "  *  ", "  *  ", " * * ", "*   *" }, 5));
			medium.Add('Y', new TileBitmapChar(new string[] { "*   *", "*   *", " * * ", "  *  ", "  *  ", "  *  " }, 5));
			medium.Add('Z', new TileBitmapChar(new string[] { "****", "   *", "  * ", " *  ", "*   ", "****" }, 4));
			// Lowercase x-height letters such as 'a' leave row 0 blank and use rows 1 to 5, while
			// ascenders such as 'b', 'd' and 'h' also light row 0.
			medium.Add('a', new TileBitmapChar(new string[] { "    ", " ** ", "*  *", "*  *", "* **", " * *" }, 4));
			medium.Add('b', new TileBitmapChar(new string[] { "*   ", "* * ", "** *", "*  *", "*  *", "*** " }, 4));
			medium.Add('c', new TileBitmapChar(new string[] { "   ", " **", "*  ", "*  ", "*  ", " **" }, 3));
			medium.Add('d', new TileBitmapChar(new string[] { "   *", " * *", "* **", "*  *", "*  *", " ***" }, 4));
			medium.Add('e', new TileBitmapChar(new string[] { "    ", " ** ", "*  *", "*** ", "*   ", " ***" }, 4));
			medium.Add('f', new TileBitmapChar(new string[] { "  *", " * ", " * ", "***", " * ", " * " }, 3));
			// 'g' keeps its bowl in rows 1 to 3 and its hook in rows 4 and 5, so it stays inside
			// the six rows like every other letter here.
			medium.Add('g', new TileBitmapChar(new string[] { "    ", " ** ", "*  *", " ***", "   *", " ** " }, 4));
			medium.Add('h', new TileBitmapChar(new string[] { "*   ", "*   ", "*** ", "*  *", "*  *", "*  *" }, 4));
			// 'i' has its dot in row 0, a one-space gap in row 1 and its stem in rows 2 to 5, all
			// in one column.
			medium.Add('i', new TileBitmapChar(new string[] { "*", " ", "*", "*", "*", "*" }, 1));
			medium.Add('j', new TileBitmapChar(new string[] { " *", "  ", " *", " *", " *", "* " }, 2));
			medium.Add('k', new TileBitmapChar(new string[] { "*   ", "*  *", "* * ", "**  ", "* * ", "*  *" }, 4));
			medium.Add('l', new TileBitmapChar(new string[] { "* ", "* ", "* ", "* ", "* ", " *" }, 2));
			// 'm' and 'w' are five columns wide in this table, the widest of the lowercase
			// entries, and both leave row 0 blank.
			medium.Add('m', new TileBitmapChar(new string[] { "     ", "** * ", "* * *", "*   *", "*   *", "*   *" }, 5));
			medium.Add('n', new TileBitmapChar(new string[] { "    ", "* * ", "** *", "*  *", "*  *", "*  *" }, 4));
			medium.Add('o', new TileBitmapChar(new string[] { "    ", " ** ", "*  *", "*  *", "*  *", " ** " }, 4));
			medium.Add('p', new TileBitmapChar(new string[] { "    ", "*** ", "*  *", "*  *", "*** ", "*   " }, 4));
			medium.Add('q', new TileBitmapChar(new string[] { "    ", " ***", "*  *", "*  *", " ***", "   *" }, 4));
			medium.Add('r', new TileBitmapChar(new string[] { "    ", "* * ", "** *", "*   ", "*   ", "*   " }, 4));
			medium.Add('s', new TileBitmapChar(new string[] { "   ", " **", "*  ", " * ", "  *", "** " }, 3));
			medium.Add('t', new TileBitmapChar(new string[] { "* ", "* ", "**", "* ", "* ", " *" }, 2));
			medium.Add('u', new TileBitmapChar(new string[] { "    ", "*  *", "*  *", "*  *", "* **", " * *" }, 4));
			medium.Add('v', new TileBitmapChar(new string[] { "    ", "*  *", "*  *", "*  *", " * *", "  * " }, 4));
			medium.Add('w', new TileBitmapChar(new string[] { "     ", "*   *", "*   *", "* * *", "* * *", " * * " }, 5));
			medium.Add('x', new TileBitmapChar(new string[] { "   ", "* *", "* *", " * ", "* *", "* *" }, 3));
			medium.Add('y', new TileBitmapChar(new string[] { "   ", "* *", "* *", " **", "  *", "** " }, 3));
			medium.Add('z', new TileBitmapChar(new string[] { "    ", "****", "   *", "  * ", " *  ", "****" }, 4));
			// '0' is five columns wide here, and its diagonal runs from the top right through '* *
			// *' on rows 2 and 3 to '**  *' on row 4.
			medium.Add('0', new TileBitmapChar(new string[] { " *** ", "*  **", "* * *", "* * *", "**  *", " *** " }, 5));
			medium.Add('1', new TileBitmapChar(new string[] { "  *  ", " **  ", "  *  ", "  *  ", "  *  ", " *** " }, 5));
			medium.Add('2', new TileBitmapChar(new string[] { " ** ", "*  *", "   *", " ** ", "*   ", "****" }, 5));
			medium.Add('3', new TileBitmapChar(new string[] { " ** ", "*  *", "  * ", "   *", "*  *", " ** " }, 5));
			medium.Add('4', new TileBitmapChar(new string[] { "*   ", "*   ", "* * ", "****", "  * ", "  * " }, 5));
			medium.Add('5', new TileBitmapChar(new string[] { "****", "*   ", "*** ", "   *", "   *", "*** " }, 5));
			medium.Add('6', new TileBitmapChar(new string[] { " ** ", "*   ", "*** ", "*  *", "*  *", " ** " }, 5));
			medium.Add('7', new TileBitmapChar(new string[] { "****", "   *", "   *", "  * ", " *  ", " *  " }, 5));
			medium.Add('8', new TileBitmapChar(new string[] { " *** ", "*   *", " *** ", "*   *", "*   *", " *** " }, 5));
			medium.Add('9', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", " ****", "    *", " *** " }, 5));
			medium.Add('(', new TileBitmapChar(new string[] { " **", "** ", "*  ", "*  ", "** ", " **" }, 3));
			medium.Add(')', new TileBitmapChar(new string[] { "** ", " **", "  *", "  *", " **", "** " }, 3));
			medium.Add('%', new TileBitmapChar(new string[] { "**  *", "** * ", "  *  ", "  *  ", " * **", "*  **" }, 5));
			medium.Add('/', new TileBitmapChar(new string[] { "    *", "   * ", "  *  ", "  *  ", " *   ", "*    " }, 5));
			medium.Add('\\', new TileBitmapChar(new string[] { "*    ", " *   ", "  *  ", "  *  ", "   * ", "    *" }, 5));
			// '.' is a two-by-two block in rows 4 and 5, twice the width of the small table's
			// one-cell dot.
			medium.Add('.', new TileBitmapChar(new string[] { "  ", "  ", "  ", "  ", "**", "**" }, 2));
			medium.Add(',', new TileBitmapChar(new string[] { "  ", "  ", "  ", "**", " *", "* " }, 2));
			// ':' stacks two-by-two blocks on rows 0–1 and 3–4 and leaves rows 2 and 5 blank. ';'
			// on the next line keeps the upper block and turns the lower one into a tail that
			// reaches row 5.
			medium.Add(':', new TileBitmapChar(new string[] { "**", "**", "  ", "**", "**", "  " }, 2));
			medium.Add(';', new TileBitmapChar(new string[] { "**", "**", "  ", "**", " *", "* " }, 2));
			medium.Add('[', new TileBitmapChar(new string[] { "**", "* ", "* ", "* ", "* ", "**" }, 2));
			medium.Add(']', new TileBitmapChar(new string[] { "**", " *", " *", " *", " *", "**" }, 2));
			// '-' lights only row 3. '+' on the next line puts its bar on the same row, and '='
			// places its bars on rows 2 and 4 on either side of it.
			medium.Add('-', new TileBitmapChar(new string[] { "   ", "   ", "   ", "***", "   ", "   " }, 3));
			medium.Add('+', new TileBitmapChar(new string[] { "   ", "   ", " * ", "***", " * ", "   " }, 3));
			// '>' and '<' are mirror images, each four columns wide with row 0 blank; their
			// points, '   *' and '*   ', fall on row 3.
			medium.Add('>', new TileBitmapChar(new string[] { "    ", "*   ", " ** ", "   *", " ** ", "*   " }, 4));
			medium.Add('<', new TileBitmapChar(new string[] { "    ", "   *", " ** ", "*   ", " ** ", "   *" }, 4));
			medium.Add('*', new TileBitmapChar(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     " }, 5));
			medium.Add('=', new TileBitmapChar(new string[] { "   ", "   ", "***", "   ", "***", "   " }, 3));
			medium.Add('?', new TileBitmapChar(new string[] { "***", "  *", " * ", " * ", "   ", " * " }, 3));
			// '!' lights rows 0 to 3, leaves row 4 blank and puts its dot in row 5.
			medium.Add('!', new TileBitmapChar(new string[] { "*", "*", "*", "*", " ", "*" }, 1));
			medium.Add('\'', new TileBitmapChar(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			medium.Add('`', new TileBitmapChar(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			// '|' lights all six rows of its single column.
			medium.Add('|', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*", "*" }, 1));
			medium.Add('^', new TileBitmapChar(new string[] { " * ", "* *", "   ", "   ", "   ", "   " }, 3));
			medium.Add('"', new TileBitmapChar(new string[] { "* *", "* *", "   ", "   ", "   ", "   " }, 3));
			medium.Add('~', new TileBitmapChar(new string[] { "     ", " *   ", "* * *", "   * ", "     ", "     " }, 5));
			medium.Add('$', new TileBitmapChar(new string[] { " ****", "* *  ", " *** ", "  * *", "**** ", "     " }, 5));
			medium.Add('@', new TileBitmapChar(new string[] { "*** ", "*  *", "* **", "*   ", "*   ", "****", "    " }, 4));
			medium.Add('{', new TileBitmapChar(new string[] { "  *", " * ", "** ", " * ", " * ", "  *" }, 3));
			medium.Add('}', new TileBitmapChar(new string[] { "*  ", " * ", " **", " * ", " * ", "*  " }, 3));
			medium.Add('&', new TileBitmapChar(new string[] { "*** ", "* * ", " *  ", "* * ", "** *", "    " }, 4));
			medium.Add('#', new TileBitmapChar(new string[] { " * * ", "****", " * * ", "****", " * * ", "     " }, 5));
			medium.Add('_', new TileBitmapChar(new string[] { "    ", "    ", "    ", "    ", "    ", "****" }, 4));
			// The medium 'Ø' keeps five columns and runs its stroke from the top right corner,
			// through the loop, to the bottom left.
			medium.Add('\u00d8', new TileBitmapChar(new string[] { "    *", " *** ", "* * *", "* * *", " *** ", "*    " }, 5));
			medium.Add('\u2026', new TileBitmapChar(new string[] { "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			// Both faces put two-by-two eyes in rows 0 and 1 and leave rows 2 and 5 blank; they
			// differ only in rows 3 and 4, which are swapped between the frowning and the smiling
			// face.
			medium.Add('\u2639', new TileBitmapChar(new string[] { "** **", "** **", "     ", " *** ", "*   *", "     " }, 5));
			medium.Add('\u263a', new TileBitmapChar(new string[] { "** **", "** **", "     ", "*   *", " *** ", "     " }, 5));
			medium.Add('\u2666', new TileBitmapChar(new string[] { "  *  ", " *** ", "*****", " *** ", "  *  ", "     " }, 5));
			// The medium table goes to activeFont with a separate solid block of six rows of
			// '*****' and integer 5, so thirty cells are lit. The trailing integers 2, 1, 2 differ
			// from the small table's 2, 1, 1 only in the last value.
			activeFont = new TemplateManagerAspectToken(medium, new TileBitmapChar(new string[] { "*****", "*****", "*****", "*****", "*****", "*****" }, 5), 2, 1, 2);

			// The bold medium table uses the same keys and row count as the medium one and redraws
			// the letters and digits with thicker strokes. Every entry from '(' onward has the
			// same rows and integers as the medium table's entry for that character. A later
			// change to one of those symbols in the medium table is not picked up here unless it
			// is repeated.
			Dictionary<char, TileBitmapChar> mediumBold = new Dictionary<char, TileBitmapChar>();
			// Boldness here comes from two-cell vertical strokes: 'A' has the same outline as the
			// medium 'A', but its sides are drawn as '**' in rows 2, 4 and 5.
			mediumBold.Add('A', new TileBitmapChar(new string[] { "  *  ", " *** ", "** **", "*****", "** **", "** **" }, 5));
			// 'B' keeps the medium width of 4 and turns '*  *' into '** *', thickening the left
			// stem while the bowls stay one cell thick.
			mediumBold.Add('B', new TileBitmapChar(new string[] { "*** ", "** *", "*** ", "** *", "** *", "*** " }, 4));
			mediumBold.Add('C', new TileBitmapChar(new string[] { " ** ", "** *", "**  ", "**  ", "** *", " ** " }, 4));
			mediumBold.Add('D', new TileBitmapChar(new string[] { "*** ", "** *", "** *", "** *", "** *", "*** " }, 4));
			mediumBold.Add('E', new TileBitmapChar(new string[] { "****", "**  ", "*** ", "**  ", "**  ", "****" }, 4));
			mediumBold.Add('F', new TileBitmapChar(new string[] { "****", "**  ", "*** ", "**  ", "**  ", "**  " }, 4));
			mediumBold.Add('G', new TileBitmapChar(new string[] { " ** ", "** *", "**  ", "****", "** *", " ** " }, 4));
			mediumBold.Add('H', new TileBitmapChar(new string[] { "** *", "** *", "****", "** *", "** *", "** *" }, 4));
			// 'I' grows from three columns to four, so its stem can be two cells wide, with '****'
			// bars at the top and bottom.
			mediumBold.Add('I', new TileBitmapChar(new string[] { "****", " ** ", " ** ", " ** ", " ** ", "****" }, 4));
			mediumBold.Add('J', new TileBitmapChar(new string[] { " ****", "  ** ", "  ** ", "  ** ", "* ** ", " **  " }, 5));
			mediumBold.Add('K', new TileBitmapChar(new string[] { "** *", "*** ", "**  ", "*** ", "** *", "** *" }, 4));
			mediumBold.Add('L', new TileBitmapChar(new string[] { "** ", "** ", "** ", "** ", "** ", "***" }, 3));
			mediumBold.Add('M', new TileBitmapChar(new string[] { "*   *", "** **", "*** *", "**  *", "**  *", "**  *" }, 5));
			mediumBold.Add('N', new TileBitmapChar(new string[] { "*   *", "**  *", "*** *", "*** *", "** **", "**  *" }, 5));
			mediumBold.Add('O', new TileBitmapChar(new string[] { " ** ", "** *", "** *", "** *", "** *", " ** " }, 4));
			mediumBold.Add('P', new TileBitmapChar(new string[] { "*** ", "** *", "*** ", "**  ", "**  ", "**  " }, 4));
			mediumBold.Add('Q', new TileBitmapChar(new string[] { " ** ", "** *", "** *", "** *", "*** ", " * *" }, 4));
			mediumBold.Add('R', new TileBitmapChar(new string[] { "*** ", "** *", "*** ", "** *", "** *", "** *" }, 4));
			mediumBold.Add('S', new TileBitmapChar(new string[] { "*** ", "** *", " *  ", "  * ", "** *", "*** " }, 4));
			mediumBold.Add('T', new TileBitmapChar(new string[] { "****", " ** ", " ** ", " ** ", " ** ", " ** " }, 4));
			mediumBold.Add('U', new TileBitmapChar(new string[] { "** *", "** *", "** *", "** *", "** *", " ** " }, 4));
			mediumBold.Add('V', new TileBitmapChar(new string[] { "**  *", "**  *", "**  *", "**  *", " * * ", "  *  " }, 5));
			mediumBold.Add('W', new TileBitmapChar(new string[] { "**  *", "**  *", "**  *", "**  *", "*** *", " * * " }, 5));
			mediumBold.Add('X', new TileBitmapChar(new string[] { "** **", " *** ", "  *  ", "  *  ", " *** ", "** **" }, 5));
			mediumBold.Add('Y', new TileBitmapChar(new string[] { "** **", "** **", " * * ", "  *  ", "  *  ", "  *  " }, 5));
			mediumBold.Add('Z', new TileBitmapChar(new string[] { "****", "   *", "  **", " ** ", "**  ", "****" }, 4));
			mediumBold.Add('a', new TileBitmapChar(new string[] { "    ", " ** ", "** *", "** *", "****", " * *" }, 4));
			mediumBold.Add('b', new TileBitmapChar(new string[] { "*   ", "* * ", "** *", "** *", "** *", "*** " }, 4));
			mediumBold.Add('c', new TileBitmapChar(new string[] { "   ", " **", "** ", "** ", "** ", " **" }, 3));
			mediumBold.Add('d', new TileBitmapChar(new string[] { "   *", " * *", "****", "** *", "** *", " ***" }, 4));
			mediumBold.Add('e', new TileBitmapChar(new string[] { "    ", " ** ", "** *", "*** ", "**  ", " ***" }, 4));
			mediumBold.Add('f', new TileBitmapChar(new string[] { "  **", " ** ", " ** ", "****", " ** ", " ** " }, 4));
			mediumBold.Add('g', new TileBitmapChar(new string[] { "    ", " ** ", "** *", "****", "   *", " ** " }, 4));
			mediumBold.Add('h', new TileBitmapChar(new string[] { "**  ", "**  ", "*** ", "** *", "** *", "** *" }, 4));
			// 'i' doubles to two columns, with a two-cell dot in row 0, a blank row 1 and a
			// two-cell stem in rows 2 to 5.
			mediumBold.Add('i', new TileBitmapChar(new string[] { "**", "  ", "**", "**", "**", "**" }, 2));
			mediumBold.Add('j', new TileBitmapChar(new string[] { " **", "   ", " **", " **", " **", "** " }, 3));
			mediumBold.Add('k', new TileBitmapChar(new string[] { "**  ", "** *", "*** ", "**  ", "*** ", "** *" }, 4));
			mediumBold.Add('l', new TileBitmapChar(new string[] { "** ", "** ", "** ", "** ", "** ", " **" }, 3));
			// 'm' and 'w' widen from five to six columns here, the widest entries in this table,
			// because their stems are thickened without the gaps between them closing.
			mediumBold.Add('m', new TileBitmapChar(new string[] { "      ", "*** * ", "** * *", "**   *", "**   *", "**   *" }, 6));
			mediumBold.Add('n', new TileBitmapChar(new string[] { "     ", "** * ", "*** *", "**  *", "**  *", "**  *" }, 5));
			mediumBold.Add('o', new TileBitmapChar(new string[] { "    ", " ** ", "** *", "** *", "** *", " ** " }, 4));
			mediumBold.Add('p', new TileBitmapChar(new string[] { "    ", "*** ", "** *", "** *", "*** ", "**  " }, 4));
			mediumBold.Add('q', new TileBitmapChar(new string[] { "    ", " ***", "* **", "* **", " ***", "  **" }, 4));
			mediumBold.Add('r', new TileBitmapChar(new string[] { "    ", "* * ", "** *", "**  ", "**  ", "**  " }, 4));
			mediumBold.Add('s', new TileBitmapChar(new string[] { "   ", "***", "** ", " * ", "  *", "***" }, 3));
			mediumBold.Add('t', new TileBitmapChar(new string[] { "** ", "** ", "***", "** ", "** ", " **" }, 3));
			mediumBold.Add('u', new TileBitmapChar(new string[] { "    ", "** *", "** *", "** *", "****", " * *" }, 4));
			mediumBold.Add('v', new TileBitmapChar(new string[] { "    ", "** *", "** *", "** *", " * *", "  * " }, 4));
			mediumBold.Add('w', new TileBitmapChar(new string[] { "      ", "**   *", "**   *", "** * *", "** * *", " ** * " }, 6));
			mediumBold.Add('x', new TileBitmapChar(new string[] { "     ", "** **", "** **", " *** ", "** **", "** **" }, 5));
			mediumBold.Add('y', new TileBitmapChar(new string[] { "    ", "** *", "** *", " ***", "   *", " ** " }, 4));
			mediumBold.Add('z', new TileBitmapChar(new string[] { "    ", "****", "   *", "  * ", " ** ", "****" }, 4));
			// '0' keeps the five-column outline of the medium '0' but uses '** **' and '*** *' in
			// the upper rows, so the left side and the start of the diagonal are two cells thick.
			mediumBold.Add('0', new TileBitmapChar(new string[] { " *** ", "** **", "*** *", "*** *", "**  *", " *** " }, 5));
			mediumBold.Add('1', new TileBitmapChar(new string[] { " ** ", "*** ", " ** ", " ** ", " ** ", "****" }, 5));
			mediumBold.Add('2', new TileBitmapChar(new string[] { " ** ", "* **", "  **", " ** ", "**  ", "****" }, 5));
			mediumBold.Add('3', new TileBitmapChar(new string[] { " ** ", "* **", " ** ", "  **", "* **", " ** " }, 5));
			mediumBold.Add('4', new TileBitmapChar(new string[] { "**   ", "**   ", "** * ", "*****", "   * ", "   * " }, 5));
			mediumBold.Add('5', new TileBitmapChar(new string[] { "****", "**  ", "*** ", "  **", "  **", "*** " }, 5));
			mediumBold.Add('6', new TileBitmapChar(new string[] { " ** ", "**  ", "*** ", "** *", "** *", " ** " }, 5));
			mediumBold.Add('7', new TileBitmapChar(new string[] { "****", "  **", "  **", "  * ", " *  ", " *  " }, 5));
			mediumBold.Add('8', new TileBitmapChar(new string[] { " *** ", "**  *", " *** ", "**  *", "**  *", " *** " }, 5));
			mediumBold.Add('9', new TileBitmapChar(new string[] { " *** ", "**  *", "**  *", " ****", "    *", " *** " }, 5));
			// From here to the end of this table the rows and integers are the same as in the
			// medium table, so symbols look alike in both medium fonts and only letters and digits
			// change with boldness.
			mediumBold.Add('(', new TileBitmapChar(new string[] { " **", "** ", "*  ", "*  ", "** ", " **" }, 3));
			mediumBold.Add(')', new TileBitmapChar(new string[] { "** ", " **", "  *", "  *", " **", "** " }, 3));
			mediumBold.Add('%', new TileBitmapChar(new string[] { "**  *", "** * ", "  *  ", "  *  ", " * **", "*  **" }, 5));
			mediumBold.Add('/', new TileBitmapChar(new string[] { "    *", "   * ", "  *  ", "  *  ", " *   ", "*    " }, 5));
			mediumBold.Add('\\', new TileBitmapChar(new string[] { "*    ", " *   ", "  *  ", "  *  ", "   * ", "    *" }, 5));
			mediumBold.Add('.', new TileBitmapChar(new string[] { "  ", "  ", "  ", "  ", "**", "**" }, 2));
			mediumBold.Add(',', new TileBitmapChar(new string[] { "  ", "  ", "  ", "**", " *", "* " }, 2));
			mediumBold.Add(':', new TileBitmapChar(new string[] { "**", "**", "  ", "**", "**", "  " }, 2));
			mediumBold.Add(';', new TileBitmapChar(new string[] { "**", "**", "  ", "**", " *", "* " }, 2));
			mediumBold.Add('[', new TileBitmapChar(new string[] { "**", "* ", "* ", "* ", "* ", "**" }, 2));
			mediumBold.Add(']', new TileBitmapChar(new string[] { "**", " *", " *", " *", " *", "**" }, 2));
			mediumBold.Add('-', new TileBitmapChar(new string[] { "   ", "   ", "   ", "***", "   ", "   " }, 3));
			mediumBold.Add('+', new TileBitmapChar(new string[] { "   ", "   ", " * ", "***", " * ", "   " }, 3));
			mediumBold.Add('>', new TileBitmapChar(new string[] { "    ", "*   ", " ** ", "   *", " ** ", "*   " }, 4));
			mediumBold.Add('<', new TileBitmapChar(new string[] { "    ", "   *", " ** ", "*   ", " ** ", "   *" }, 4));
			mediumBold.Add('*', new TileBitmapChar(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     " }, 5));
			mediumBold.Add('=', new TileBitmapChar(new string[] { "   ", "   ", "***", "   ", "***", "   " }, 3));
			mediumBold.Add('?', new TileBitmapChar(new string[] { "***", "  *", " * ", " * ", "   ", " * " }, 3));
			mediumBold.Add('!', new TileBitmapChar(new string[] { "*", "*", "*", "*", " ", "*" }, 1));
			mediumBold.Add('\'', new TileBitmapChar(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			mediumBold.Add('`', new TileBitmapChar(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			mediumBold.Add('|', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*", "*" }, 1));
			mediumBold.Add('^', new TileBitmapChar(new string[] { " * ", "* *", "   ", "   ", "   ", "   " }, 3));
			mediumBold.Add('"', new TileBitmapChar(new string[] { "* *", "* *", "   ", "   ", "   ", "   " }, 3));
			mediumBold.Add('~', new TileBitmapChar(new string[] { "     ", " *   ", "* * *", "   * ", "     ", "     " }, 5));
			mediumBold.Add('$', new TileBitmapChar(new string[] { " ****", "* *  ", " *** ", "  * *", "**** ", "     " }, 5));
			mediumBold.Add('@', new TileBitmapChar(new string[] { "*** ", "*  *", "* **", "*   ", "*   ", "****", "    " }, 4));
			mediumBold.Add('{', new TileBitmapChar(new string[] { "  *", " * ", "** ", " * ", " * ", "  *" }, 3));
			mediumBold.Add('}', new TileBitmapChar(new string[] { "*  ", " * ", " **", " * ", " * ", "*  " }, 3));
			mediumBold.Add('&', new TileBitmapChar(new string[] { "*** ", "* * ", " *  ", "* * ", "** *", "    " }, 4));
			mediumBold.Add('#', new TileBitmapChar(new string[] { " * * ", "****", " * * ", "****", " * * ", "     " }, 5));
			mediumBold.Add('_', new TileBitmapChar(new string[] { "    ", "    ", "    ", "    ", "    ", "****" }, 4));
			mediumBold.Add('\u00d8', new TileBitmapChar(new string[] { "    *", " *** ", "* * *", "* * *", " *** ", "*    " }, 5));
			mediumBold.Add('\u2026', new TileBitmapChar(new string[] { "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			mediumBold.Add('\u2639', new TileBitmapChar(new string[] { "** **", "** **", "     ", " *** ", "*   *", "     " }, 5));
			mediumBold.Add('\u263a', new TileBitmapChar(new string[] { "** **", "** **", "     ", "*   *", " *** ", "     " }, 5));
			mediumBold.Add('\u2666', new TileBitmapChar(new string[] { "  *  ", " *** ", "*****", " *** ", "  *  ", "     " }, 5));
			// The bold medium table goes to sessionCache with a solid block of the same size as
			// the medium one, six rows of five lit cells, built as a separate array, and with the
			// same trailing integers 2, 1, 2.
			sessionCache = new TemplateManagerAspectToken(mediumBold, new TileBitmapChar(new string[] { "*****", "*****", "*****", "*****", "*****", "*****" }, 5), 2, 1, 2);

			// The large table has the same 99 keys, each ten rows tall. Capitals and digits use
			// rows 0 to 8 and leave row 9 blank. Lowercase bodies start at row 3, with ascenders
			// from row 1, and row 9 holds the tails of 'g', 'j', 'p', 'q' and 'y'.
			Dictionary<char, TileBitmapChar> large = new Dictionary<char, TileBitmapChar>();
			// 'A' stays five columns wide but spreads over nine rows, with its crossbar on row 5
			// and a blank row 9.
			large.Add('A', new TileBitmapChar(new string[] { "  *  ", " * * ", " * * ", "*   *", "*   *", "*****", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('B', new TileBitmapChar(new string[] { "**** ", "*   *", "*   *", "*   *", "**** ", "*   *", "*   *", "*   *", "**** ", "     " }, 5));
			// Round capitals need more width at this height: 'C' takes six columns so its curve
			// can turn through ' *  * ' and '*    *', and 'D', 'G', 'N' and 'U' are also six wide.
			large.Add('C', new TileBitmapChar(new string[] { "  **  ", " *  * ", "*    *", "*     ", "*     ", "*     ", "*    *", " *  * ", "  **  ", "      " }, 6));
			large.Add('D', new TileBitmapChar(new string[] { "****  ", "*   * ", "*    *", "*    *", "*    *", "*    *", "*    *", "*   * ", "****  ", "      " }, 6));
			large.Add('E', new TileBitmapChar(new string[] { "*****", "*    ", "*    ", "*    ", "**** ", "*    ", "*    ", "*    ", "*****", "     " }, 5));
			large.Add('F', new TileBitmapChar(new string[] { "*****", "*    ", "*    ", "*    ", "**** ", "*    ", "*    ", "*    ", "*    ", "     " }, 5));
			large.Add('G', new TileBitmapChar(new string[] { "  *** ", " *   *", "*     ", "*     ", "*  ***", "*    *", "*    *", " *   *", "  *** ", "      " }, 6));
			large.Add('H', new TileBitmapChar(new string[] { "*   *", "*   *", "*   *", "*   *", "*****", "*   *", "*   *", "*   *", "*   *", "     " }, 5));
			// 'I' remains three columns, with '***' bars on rows 0 and 8 and a one-cell stem
			// between them.
			large.Add('I', new TileBitmapChar(new string[] { "***", " * ", " * ", " * ", " * ", " * ", " * ", " * ", "***", "   " }, 3));
			large.Add('J', new TileBitmapChar(new string[] { "    *", "    *", "    *", "    *", "    *", "    *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('K', new TileBitmapChar(new string[] { "*   *", "*   *", "*  * ", "* *  ", "**   ", "* *  ", "*  * ", "*   *", "*   *", "     " }, 5));
			large.Add('L', new TileBitmapChar(new string[] { "*    ", "*    ", "*    ", "*    ", "*    ", "*    ", "*    ", "*    ", "*****", "     " }, 5));
			// 'M' takes seven columns, like 'O', 'Q', 'V' and 'W', the widest capitals in this
			// table; its middle stroke drops through column 3 in rows 5 and 6.
			large.Add('M', new TileBitmapChar(new string[] { "**   **", "**   **", "* * * *", "* * * *", "* * * *", "*  *  *", "*  *  *", "*     *", "*     *", "       " }, 7));
			large.Add('N', new TileBitmapChar(new string[] { "**   *", "* *  *", "* *  *", "*  * *", "*  * *", "*   **", "*   **", "*    *", "*    *", "      " }, 6));
			large.Add('O', new TileBitmapChar(new string[] { "  ***  ", " *   * ", "*     *", "*     *", "*     *", "*     *", "*     *", " *   * ", "  ***  ", "       " }, 7));
			large.Add('P', new TileBitmapChar(new string[] { "**** ", "*   *", "*   *", "*   *", "**** ", "*    ", "*    ", "*    ", "*    ", "     " }, 5));
			large.Add('Q', new TileBitmapChar(new string[] { "  ***  ", " *   * ", "*     *", "*     *", "*     *", "*     *", "*   * *", " *   * ", "  *** *", "       " }, 7));
			large.Add('R', new TileBitmapChar(new string[] { "**** ", "*   *", "*   *", "*   *", "**** ", "*  * ", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('S', new TileBitmapChar(new string[] { " *** ", "*   *", "*    ", "*    ", " *** ", "    *", "    *", "*   *", " *** ", "     " }, 5));
			large.Add('T', new TileBitmapChar(new string[] { "*****", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "     " }, 5));
			large.Add('U', new TileBitmapChar(new string[] { "*    *", "*    *", "*    *", "*    *", "*    *", "*    *", "*    *", " *  * ", "  **  ", "      " }, 6));
			large.Add('V', new TileBitmapChar(new string[] { "*     *", "*     *", "*     *", " *   * ", " *   * ", " *   * ", "  * *  ", "  * *  ", "   *   ", "       " }, 7));
			large.Add('W', new TileBitmapChar(new string[] { "*     *", "*     *", "*     *", "*     *", "*     *", " * * * ", " * * * ", " * * * ", "  * *  ", "       " }, 7));
			large.Add('X', new TileBitmapChar(new string[] { "*   *", "*   *", "*   *", " * * ", "  *  ", " * * ", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('Y', new TileBitmapChar(new string[] { "*   *", "*   *", "*   *", " * * ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "     " }, 5));
			large.Add('Z', new TileBitmapChar(new string[] { "*****", "    *", "   * ", "  *  ", "  *  ", " *   ", " *   ", "*    ", "*****", "     " }, 5));
			// 'a' leaves rows 0 to 2 blank, draws its body in rows 3 to 8 and keeps row 9 blank,
			// the layout shared by the lowercase letters without ascenders or descenders.
			large.Add('a', new TileBitmapChar(new string[] { "     ", "     ", "     ", " *** ", "*   *", " ****", "*   *", "*  **", " ** *", "     " }, 5));
			// 'b' starts its ascender at row 1, not row 0, so ascenders end one row below the top
			// of the capitals.
			large.Add('b', new TileBitmapChar(new string[] { "     ", "*    ", "*    ", "* ** ", "**  *", "*   *", "*   *", "**  *", "* ** ", "     " }, 5));
			large.Add('c', new TileBitmapChar(new string[] { "     ", "     ", "     ", " *** ", "*   *", "*    ", "*    ", "*   *", " *** ", "     " }, 5));
			large.Add('d', new TileBitmapChar(new string[] { "     ", "    *", "    *", " ** *", "*  **", "*   *", "*   *", "*  **", " ** *", "     " }, 5));
			large.Add('e', new TileBitmapChar(new string[] { "     ", "     ", "     ", " *** ", "*   *", "*****", "*    ", "*   *", " *** ", "     " }, 5));
			large.Add('f', new TileBitmapChar(new string[] { "    ", "  **", " *  ", "*** ", " *  ", " *  ", " *  ", " *  ", " *  ", "    " }, 4));
			// 'g' draws its bowl in rows 3 to 7 and uses rows 8 and 9 for its tail, '    *' then
			// '**** ', which makes row 9 the table's descender row.
			large.Add('g', new TileBitmapChar(new string[] { "     ", "     ", "     ", " ** *", "*  **", "*   *", "*  **", " ** *", "    *", "**** " }, 5));
			large.Add('h', new TileBitmapChar(new string[] { "     ", "*    ", "*    ", "* ** ", "**  *", "*   *", "*   *", "*   *", "*   *", "     " }, 5));
			// 'i' puts its dot in row 1, leaves row 2 blank and runs its stem through rows 3 to 8;
			// rows 0 and 9 are single spaces.
			large.Add('i', new TileBitmapChar(new string[] { " ", "*", " ", "*", "*", "*", "*", "*", "*", " " }, 1));
			large.Add('j', new TileBitmapChar(new string[] { "  ", " *", "  ", " *", " *", " *", " *", " *", " *", "* " }, 2));
			large.Add('k', new TileBitmapChar(new string[] { "     ", "*    ", "*    ", "*   *", "*  * ", "* *  ", "***  ", "*  * ", "*   *", "     " }, 5));
			large.Add('l', new TileBitmapChar(new string[] { " ", "*", "*", "*", "*", "*", "*", "*", "*", " " }, 1));
			// 'm' is seven columns wide, with its three stems in columns 0, 3 and 6 on rows 4 to
			// 8.
			large.Add('m', new TileBitmapChar(new string[] { "       ", "       ", "       ", "*** ** ", "*  *  *", "*  *  *", "*  *  *", "*  *  *", "*  *  *", "       " }, 7));
			large.Add('n', new TileBitmapChar(new string[] { "     ", "     ", "     ", "* ** ", "**  *", "*   *", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('o', new TileBitmapChar(new string[] { "     ", "     ", "     ", " *** ", "*   *", "*   *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('p', new TileBitmapChar(new string[] { "     ", "     ", "     ", "* ** ", "**  *", "*   *", "**  *", "* ** ", "*    ", "*    " }, 5));
			large.Add('q', new TileBitmapChar(new string[] { "     ", "     ", "     ", " ** *", "*  **", "*   *", "*  **", " ** *", "    *", "    *" }, 5));
			large.Add('r', new TileBitmapChar(new string[] { "   ", "   ", "   ", "* *", "** ", "*  ", "*  ", "*  ", "*  ", "   " }, 3));
			large.Add('s', new TileBitmapChar(new string[] { "     ", "     ", "     ", " *** ", "*   *", " **  ", "   * ", "*   *", " *** ", "     " }, 5));
			// 't' starts at row 1 like the other ascenders, crosses with '***' on row 3 and ends
			// in '  *', turning right on row 8.
			large.Add('t', new TileBitmapChar(new string[] { "   ", " * ", " * ", "***", " * ", " * ", " * ", " * ", "  *", "   " }, 3));
			large.Add('u', new TileBitmapChar(new string[] { "     ", "     ", "     ", "*   *", "*   *", "*   *", "*   *", "*  **", " ** *", "     " }, 5));
			large.Add('v', new TileBitmapChar(new string[] { "     ", "     ", "     ", "*   *", "*   *", " * * ", " * * ", " * * ", "  *  ", "     " }, 5));
			large.Add('w', new TileBitmapChar(new string[] { "     ", "     ", "     ", "*   *", "* * *", "* * *", "* * *", " * * ", " * * ", "     " }, 5));
			large.Add('x', new TileBitmapChar(new string[] { "     ", "     ", "     ", "*   *", " * * ", "  *  ", "  *  ", " * * ", "*   *", "     " }, 5));
			large.Add('y', new TileBitmapChar(new string[] { "     ", "     ", "     ", "*   *", "*   *", " * * ", " * * ", "  *  ", "  *  ", " **  " }, 5));
			large.Add('z', new TileBitmapChar(new string[] { "     ", "     ", "     ", "*****", "   * ", "  *  ", " *   ", "*    ", "*****", "     " }, 5));
			large.Add('0', new TileBitmapChar(new string[] { " *** ", "*  **", "*  **", "* * *", "* * *", "* * *", "**  *", "**  *", " *** ", "     " }, 5));
			large.Add('1', new TileBitmapChar(new string[] { "   * ", "  ** ", " * * ", "   * ", "   * ", "   * ", "   * ", "   * ", "   * ", "     " }, 5));
			large.Add('2', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", "    *", "   * ", "  *  ", " *   ", "*    ", "*****", "     " }, 5));
			large.Add('3', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", "    *", "  ** ", "    *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('4', new TileBitmapChar(new string[] { "   * ", "  ** ", "  ** ", " * * ", " * * ", "*  * ", "*****", "   * ", "   * ", "     " }, 5));
			large.Add('5', new TileBitmapChar(new string[] { " ****", " *   ", "*    ", "**** ", "*   *", "    *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('6', new TileBitmapChar(new string[] { " *** ", "*   *", "*    ", "* ** ", "**  *", "*   *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('7', new TileBitmapChar(new string[] { "*****", "    *", "   * ", "   * ", "  *  ", "  *  ", " *   ", " *   ", " *   ", "     " }, 5));
			large.Add('8', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", "*   *", " *** ", "*   *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('9', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", "*   *", "*  **", " ** *", "    *", "*   *", " *** ", "     " }, 5));
			large.Add('(', new TileBitmapChar(new string[] { "  *", " * ", "*  ", "*  ", "*  ", "*  ", "*  ", " * ", "  *", "   " }, 3));
			large.Add(')', new TileBitmapChar(new string[] { "*  ", " * ", "  *", "  *", "  *", "  *", "  *", " * ", "*  ", "   " }, 3));
			large.Add('%', new TileBitmapChar(new string[] { "**  *", "** * ", "   * ", "   * ", "  *  ", "  *  ", " *   ", " * **", "*  **", "     " }, 5));
			large.Add('/', new TileBitmapChar(new string[] { "    *", "   * ", "   * ", "   * ", "  *  ", "  *  ", " *   ", " *   ", "*    ", "     " }, 5));
			large.Add('\\', new TileBitmapChar(new string[] { "*    ", " *   ", " *   ", " *   ", "  *  ", "  *  ", "   * ", "   * ", "    *", "     " }, 5));
			// '.' is a two-by-two block on rows 7 and 8, level with the bottom of the letters. ','
			// on the next line has the same top and adds a tail through rows 8 and 9.
			large.Add('.', new TileBitmapChar(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", "**", "  " }, 2));
			large.Add(',', new TileBitmapChar(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", " *", "* " }, 2));
			// ':' puts its two-by-two blocks on rows 1–2 and 5–6. ';' on the next line keeps the
			// upper block and turns the lower one into a tail ending on row 7.
			large.Add(':', new TileBitmapChar(new string[] { "  ", "**", "**", "  ", "  ", "**", "**", "  ", "  ", "  " }, 2));
			large.Add(';', new TileBitmapChar(new string[] { "  ", "**", "**", "  ", "  ", "**", " *", "* ", "  ", "  " }, 2));
			large.Add('[', new TileBitmapChar(new string[] { "***", "*  ", "*  ", "*  ", "*  ", "*  ", "*  ", "*  ", "***", "   " }, 3));
			large.Add(']', new TileBitmapChar(new string[] { "***", "  *", "  *", "  *", "  *", "  *", "  *", "  *", "***", "   " }, 3));
			// '-' lights row 5 across four columns. '+' on the next line also centres its bar on
			// row 5, with a one-cell stem on rows 3–4 and 6–7, and '=' uses rows 3 and 6.
			large.Add('-', new TileBitmapChar(new string[] { "    ", "    ", "    ", "    ", "    ", "****", "    ", "    ", "    ", "    " }, 4));
			large.Add('+', new TileBitmapChar(new string[] { "     ", "     ", "     ", "  *  ", "  *  ", "*****", "  *  ", "  *  ", "     ", "     " }, 5));
			large.Add('>', new TileBitmapChar(new string[] { "     ", "     ", "*    ", " *** ", "    *", " *** ", "*    ", "     ", "     ", "     " }, 5));
			large.Add('<', new TileBitmapChar(new string[] { "     ", "     ", "    *", " *** ", "*    ", " *** ", "    *", "     ", "     ", "     " }, 5));
			// '*' sits in rows 0 to 4, and rows 5 to 9 are blank, so it lines up with the top of
			// the capitals rather than the middle.
			large.Add('*', new TileBitmapChar(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     ", "     ", "     ", "     ", "     " }, 5));
			large.Add('=', new TileBitmapChar(new string[] { "    ", "    ", "    ", "****", "    ", "    ", "****", "    ", "    ", "    " }, 4));
			large.Add('?', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", "    *", "   * ", "  *  ", "  *  ", "     ", "  *  ", "     " }, 5));
			// '!' lights rows 0 to 6, leaves row 7 blank, puts its dot on row 8 and keeps row 9
			// blank.
			large.Add('!', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*", "*", "*", " ", "*", " " }, 1));
			large.Add('\'', new TileBitmapChar(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			large.Add('`', new TileBitmapChar(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			// '|' lights all ten rows, including the descender row 9, which no capital or digit
			// uses.
			large.Add('|', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*", "*", "*", "*", "*", "*" }, 1));
			large.Add('^', new TileBitmapChar(new string[] { "  *  ", " * * ", " * * ", " * * ", "*   *", "     ", "     ", "     ", "     ", "     " }, 5));
			large.Add('"', new TileBitmapChar(new string[] { "* *", "* *", "* *", "   ", "   ", "   ", "   ", "   ", "   ", "   " }, 3));
			large.Add('~', new TileBitmapChar(new string[] { "      ", "      ", "      ", "      ", " **  *", "*  ** ", "     ", "     ", "     ", "     " }, 6));
			// '$' runs its stroke into row 9 as '  *  ', and '@' on the next line closes its outer
			// curve in row 9 as well.
			large.Add('$', new TileBitmapChar(new string[] { " *** ", "* * *", "* *  ", "* *  ", " *** ", "  * *", "* * *", "* * *", " *** ", "  *  " }, 5));
			large.Add('@', new TileBitmapChar(new string[] { "  ***  ", " *   * ", "*  *  *", "* * * *", "* * * *", "* * * *", "* * * *", "*  *** ", " *    *", "  **** " }, 7));
			large.Add('{', new TileBitmapChar(new string[] { "  *", " * ", " * ", " * ", "*  ", " * ", " * ", " * ", "  *", "   " }, 3));
			large.Add('}', new TileBitmapChar(new string[] { "*  ", " * ", " * ", " * ", "  *", " * ", " * ", " * ", "*  ", "   " }, 3));
			large.Add('&', new TileBitmapChar(new string[] { " **  ", "*  * ", "*  * ", "* *  ", " *   ", "* * *", "*  * ", "*  * ", " ** *", "     " }, 5));
			large.Add('#', new TileBitmapChar(new string[] { "  * *", "  * *", " * * ", "*****", " * * ", "*****", " * * ", "* *  ", "* *  ", "     " }, 5));
			// '_' lights only row 9, which puts it below the baseline of the capitals, level with
			// the tails of 'g' and 'p'.
			large.Add('_', new TileBitmapChar(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "*****" }, 5));
			large.Add('\u00d8', new TileBitmapChar(new string[] { "    *", " *** ", "*  **", "* * *", "* * *", "* * *", "**  *", " *** ", "*    ", "     " }, 5));
			large.Add('\u2026', new TileBitmapChar(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			// The large faces are six columns wide, with eyes on rows 1 and 2. Their mouths are
			// rows 5 and 6, which are swapped between the frowning and the smiling face.
			large.Add('\u2639', new TileBitmapChar(new string[] { "      ", "**  **", "**  **", "      ", "      ", " **** ", "*    *", "      ", "      ", "      " }, 6));
			large.Add('\u263a', new TileBitmapChar(new string[] { "      ", "**  **", "**  **", "      ", "      ", "*    *", " **** ", "      ", "      ", "      " }, 6));
			// The diamond keeps the five-column shape of the smaller tables and places it in rows
			// 2 to 6, with three blank rows above and three below.
			large.Add('\u2666', new TileBitmapChar(new string[] { "     ", "     ", "  *  ", " *** ", "*****", " *** ", "  *  ", "     ", "     ", "     " }, 5));
			// The large table goes to uriHandle with a solid block of ten rows of '******' and
			// integer 6, so sixty cells are lit. The trailing integers 2, 2, 2 differ from the
			// medium tables' 2, 1, 2 in the middle value.
			uriHandle = new TemplateManagerAspectToken(large, new TileBitmapChar(new string[] { "******", "******", "******", "******", "******", "******", "******", "******", "******", "******" }, 6), 2, 2, 2);

			// The bold large table also has ten rows but shifts the lowercase layout. x-height
			// bodies start at row 2 instead of row 3, and ascenders start at row 0 with the
			// capitals. Some symbols, such as '$', '@', '&' and '#', are copied unchanged from the
			// large table, while others, such as the brackets, slashes, 'Ø' and the diamond, are
			// redrawn.
			Dictionary<char, TileBitmapChar> largeBold = new Dictionary<char, TileBitmapChar>();
			// 'A' is six columns wide here, one more than the large 'A', so its sides can be drawn
			// as '**'; its crossbar stays on row 5.
			largeBold.Add('A', new TileBitmapChar(new string[] { "  **  ", " **** ", " **** ", " *  * ", "**  **", "******", "**  **", "**  **", "**  **", "      " }, 6));
			largeBold.Add('B', new TileBitmapChar(new string[] { "***** ", "**  **", "**  **", "**  **", "***** ", "**  **", "**  **", "**  **", "***** ", "      " }, 6));
			largeBold.Add('C', new TileBitmapChar(new string[] { "  ***  ", " ** ** ", "**   **", "**     ", "**     ", "**     ", "**   **", " ** ** ", "  ***  ", "       " }, 7));
			largeBold.Add('D', new TileBitmapChar(new string[] { "*****  ", "**  ** ", "**   **", "**   **", "**   **", "**   **", "**   **", "**  ** ", "*****  ", "       " }, 7));
			largeBold.Add('E', new TileBitmapChar(new string[] { "******", "**    ", "**    ", "**    ", "***** ", "**    ", "**    ", "**    ", "******", "      " }, 6));
			largeBold.Add('F', new TileBitmapChar(new string[] { "*****", "**   ", "**   ", "**   ", "**** ", "**   ", "**   ", "**   ", "**   ", "     " }, 5));
			largeBold.Add('G', new TileBitmapChar(new string[] { "  ***  ", " ** ** ", "**   **", "**     ", "**     ", "**  ***", "**   **", " **  **", "  **** ", "       " }, 7));
			largeBold.Add('H', new TileBitmapChar(new string[] { "**   **", "**   **", "**   **", "**   **", "*******", "**   **", "**   **", "**   **", "**   **", "       " }, 7));
			largeBold.Add('I', new TileBitmapChar(new string[] { "****", " ** ", " ** ", " ** ", " ** ", " ** ", " ** ", " ** ", "****", "    " }, 4));
			largeBold.Add('J', new TileBitmapChar(new string[] { "    **", "    **", "    **", "    **", "    **", "    **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('K', new TileBitmapChar(new string[] { "**  ** ", "**  ** ", "** **  ", "****   ", "****   ", "** **  ", "**  ** ", "**   **", "**   **", "       " }, 7));
			largeBold.Add('L', new TileBitmapChar(new string[] { "**   ", "**   ", "**   ", "**   ", "**   ", "**   ", "**   ", "**   ", "*****", "     " }, 5));
			// 'M' takes nine columns, the same as 'W' and 'w', because both outer stems are two
			// cells wide and the middle V still needs room between them.
			largeBold.Add('M', new TileBitmapChar(new string[] { "**     **", "***   ***", "***   ***", "**** ****", "** * * **", "** *** **", "**  *  **", "**  *  **", "**  *  **", "         " }, 9));
			largeBold.Add('N', new TileBitmapChar(new string[] { "***  **", "**** **", "**** **", "** ****", "**  ***", "**  ***", "**   **", "**   **", "**   **", "       " }, 7));
			largeBold.Add('O', new TileBitmapChar(new string[] { "  ****  ", " **  ** ", "**    **", "**    **", "**    **", "**    **", "**    **", " **  ** ", "  ****  ", "        " }, 8));
			largeBold.Add('P', new TileBitmapChar(new string[] { "****** ", "**   **", "**   **", "**   **", "****** ", "**     ", "**     ", "**     ", "**     ", "       " }, 7));
			largeBold.Add('Q', new TileBitmapChar(new string[] { "  ****  ", " **  ** ", "**    **", "**    **", "**    **", "** ** **", "**  * **", " **  ** ", "  *** **", "        " }, 8));
			largeBold.Add('R', new TileBitmapChar(new string[] { "******  ", "**   ** ", "**   ** ", "**   ** ", "******  ", "**  **  ", "**   ** ", "**   ** ", "**    **", "        " }, 8));
			largeBold.Add('S', new TileBitmapChar(new string[] { " **** ", "**  **", "**    ", "**    ", " **** ", "    **", "    **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('T', new TileBitmapChar(new string[] { "******", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "      " }, 6));
			largeBold.Add('U', new TileBitmapChar(new string[] { "**    **", "**    **", "**    **", "**    **", "**    **", "**    **", "**    **", " **  ** ", "  ****  ", "        " }, 8));
			largeBold.Add('V', new TileBitmapChar(new string[] { "*    *", "*    *", "**  **", "**  **", "**  **", " **** ", " **** ", " **** ", "  **  ", "      " }, 6));
			largeBold.Add('W', new TileBitmapChar(new string[] { "**  *  **", "**  *  **", "**  *  **", "**  *  **", "** *** **", "**** ****", " **   ** ", " **   ** ", " **   ** ", "         " }, 9));
			largeBold.Add('X', new TileBitmapChar(new string[] { "*    *", "**  **", " **** ", " **** ", "  **  ", " **** ", " **** ", "**  **", "*    *", "      " }, 6));
			largeBold.Add('Y', new TileBitmapChar(new string[] { "*    *", "**  **", "**  **", " **** ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "      " }, 6));
			largeBold.Add('Z', new TileBitmapChar(new string[] { "*****", "   **", "   * ", "  ** ", " **  ", " **  ", "**   ", "**   ", "*****", "     " }, 5));
			// 'a' leaves only rows 0 and 1 blank and starts its body on row 2, so bold lowercase
			// bodies are one row taller than in the large table.
			largeBold.Add('a', new TileBitmapChar(new string[] { "      ", "      ", " **** ", "**  **", "    **", " *****", "**  **", "**  **", " *****", "      " }, 6));
			// 'b' lights its ascender from row 0, level with the top of the capitals, unlike the
			// large 'b', which starts on row 1.
			largeBold.Add('b', new TileBitmapChar(new string[] { "**    ", "**    ", "***** ", "**  **", "**  **", "**  **", "**  **", "**  **", "***** ", "      " }, 6));
			largeBold.Add('c', new TileBitmapChar(new string[] { "     ", "     ", " *** ", "** **", "**   ", "**   ", "**   ", "** **", " *** ", "     " }, 5));
			largeBold.Add('d', new TileBitmapChar(new string[] { "    **", "    **", " *****", "**  **", "**  **", "**  **", "**  **", "**  **", " *****", "      " }, 6));
			largeBold.Add('e', new TileBitmapChar(new string[] { "      ", "      ", " **** ", "**  **", "**  **", "******", "**    ", "**  **", " **** ", "      " }, 6));
			largeBold.Add('f', new TileBitmapChar(new string[] { "  **", " ** ", "****", " ** ", " ** ", " ** ", " ** ", " ** ", " ** ", "    " }, 4));
			// 'g' draws its bowl in rows 2 to 7 and its tail in rows 8 and 9, so the tail starts
			// one row higher than in the large 'g'.
			largeBold.Add('g', new TileBitmapChar(new string[] { "      ", "      ", " *****", "**  **", "**  **", "**  **", "**  **", "  ****", "**  **", " **** " }, 6));
			largeBold.Add('h', new TileBitmapChar(new string[] { "**    ", "**    ", "***** ", "**  **", "**  **", "**  **", "**  **", "**  **", "**  **", "      " }, 6));
			// 'i' is two columns wide, with its dot on row 0, a blank row 1 and its stem on rows 2
			// to 8.
			largeBold.Add('i', new TileBitmapChar(new string[] { "**", "  ", "**", "**", "**", "**", "**", "**", "**", "  " }, 2));
			largeBold.Add('j', new TileBitmapChar(new string[] { " **", "   ", " **", " **", " **", " **", " **", " **", " **", "** " }, 3));
			largeBold.Add('k', new TileBitmapChar(new string[] { "**    ", "**    ", "**  **", "** ** ", "****  ", "****  ", "** ** ", "** ** ", "**  **", "      " }, 6));
			largeBold.Add('l', new TileBitmapChar(new string[] { "**", "**", "**", "**", "**", "**", "**", "**", "**", "  " }, 2));
			// 'm' is ten columns wide, the widest entry in any of the five tables. Its two arches
			// are built from '***** *** ' and '*** *** **' on rows 2 and 3.
			largeBold.Add('m', new TileBitmapChar(new string[] { "          ", "          ", "***** *** ", "*** *** **", "**  **  **", "**  **  **", "**  **  **", "**  **  **", "**  **  **", "          " }, 10));
			largeBold.Add('n', new TileBitmapChar(new string[] { "      ", "      ", "***** ", "**  **", "**  **", "**  **", "**  **", "**  **", "**  **", "      " }, 6));
			largeBold.Add('o', new TileBitmapChar(new string[] { "      ", "      ", " **** ", "**  **", "**  **", "**  **", "**  **", "**  **", " **** ", "      " }, 6));
			// 'p' runs its two-cell stem through rows 8 and 9, below the body that ends on row 7.
			largeBold.Add('p', new TileBitmapChar(new string[] { "      ", "      ", "***** ", "**  **", "**  **", "**  **", "**  **", "***** ", "**    ", "**    " }, 6));
			largeBold.Add('q', new TileBitmapChar(new string[] { "      ", "      ", " *****", "**  **", "**  **", "**  **", "**  **", " *****", "    **", "    **" }, 6));
			largeBold.Add('r', new TileBitmapChar(new string[] { "    ", "    ", "****", "**  ", "**  ", "**  ", "**  ", "**  ", "**  ", "    " }, 4));
			largeBold.Add('s', new TileBitmapChar(new string[] { "     ", "     ", " *** ", "** **", "**   ", " *** ", "   **", "** **", " *** ", "     " }, 5));
			largeBold.Add('t', new TileBitmapChar(new string[] { " ** ", " ** ", "****", " ** ", " ** ", " ** ", " ** ", " ** ", "  **", "    " }, 4));
			largeBold.Add('u', new TileBitmapChar(new string[] { "      ", "      ", "**  **", "**  **", "**  **", "**  **", "**  **", "**  **", " *****", "      " }, 6));
			largeBold.Add('v', new TileBitmapChar(new string[] { "      ", "      ", "**  **", "**  **", " *  * ", " **** ", " **** ", " **** ", "  **  ", "      " }, 6));
			largeBold.Add('w', new TileBitmapChar(new string[] { "         ", "         ", "**  *  **", "**  *  **", " ** * ** ", " ******* ", " ******* ", "  ** **  ", "  ** **  ", "         " }, 9));
			largeBold.Add('x', new TileBitmapChar(new string[] { "      ", "      ", "**  **", " **** ", " **** ", "  **  ", " **** ", " **** ", "**  **", "      " }, 6));
			largeBold.Add('y', new TileBitmapChar(new string[] { "      ", "      ", "**  **", "**  **", " **** ", " **** ", "  **  ", "  **  ", "  **  ", "***   " }, 6));
			largeBold.Add('z', new TileBitmapChar(new string[] { "     ", "     ", "*****", "   **", "  ** ", " **  ", " **  ", "**   ", "*****", "     " }, 5));
			largeBold.Add('0', new TileBitmapChar(new string[] { " **** ", "**  **", "**  **", "** ***", "** ***", "*** **", "*** **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('1', new TileBitmapChar(new string[] { "   ** ", "  *** ", " **** ", "   ** ", "   ** ", "   ** ", "   ** ", "   ** ", "   ** ", "      " }, 6));
			largeBold.Add('2', new TileBitmapChar(new string[] { " **** ", "**  **", "**  **", "    **", "   ** ", "  **  ", " **   ", "**    ", "******", "      " }, 6));
			largeBold.Add('3', new TileBitmapChar(new string[] { " **** ", "**  **", "**  **", "    **", "  *** ", "    **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('4', new TileBitmapChar(new string[] { "   ** ", "  *** ", "  *** ", " **** ", " **** ", "** ** ", "******", "   ** ", "   ** ", "      " }, 6));
			largeBold.Add('5', new TileBitmapChar(new string[] { " *****", " **   ", "**    ", "***** ", "**  **", "    **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('6', new TileBitmapChar(new string[] { " **** ", "**  **", "**    ", "***** ", "**  **", "**  **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('7', new TileBitmapChar(new string[] { "******", "    **", "   ** ", "   ** ", "  **  ", "  **  ", "  **  ", " **   ", " **   ", "      " }, 6));
			largeBold.Add('8', new TileBitmapChar(new string[] { " **** ", "**  **", "**  **", "**  **", " **** ", "**  **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('9', new TileBitmapChar(new string[] { " **** ", "**  **", "**  **", "**  **", "**  **", " *****", "    **", "**  **", " **** ", "      " }, 6));
			// The round brackets grow to four columns here so that their curves can be two cells
			// thick; the large table's brackets are three columns.
			largeBold.Add('(', new TileBitmapChar(new string[] { "  **", " ** ", "**  ", "**  ", "**  ", "**  ", "**  ", " ** ", "  **", "    " }, 4));
			largeBold.Add(')', new TileBitmapChar(new string[] { "**  ", " ** ", "  **", "  **", "  **", "  **", "  **", " ** ", "**  ", "    " }, 4));
			largeBold.Add('%', new TileBitmapChar(new string[] { "**  *", "** **", "   **", "  ** ", "  ** ", " **  ", "**   ", "** **", "*  **", "     " }, 5));
			largeBold.Add('/', new TileBitmapChar(new string[] { "    *", "   **", "   **", "  ** ", "  ** ", " **  ", "**   ", "**   ", "*    ", "     " }, 5));
			largeBold.Add('\\', new TileBitmapChar(new string[] { "*    ", "**   ", "**   ", " **  ", " **  ", "  ** ", "   **", "   **", "    *", "     " }, 5));
			// '.' has the same rows as the large table's '.', two-by-two on rows 7 and 8, so it is
			// not thicker in the bold table.
			largeBold.Add('.', new TileBitmapChar(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", "**", "  " }, 2));
			largeBold.Add(',', new TileBitmapChar(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", " *", "* " }, 2));
			largeBold.Add(':', new TileBitmapChar(new string[] { "  ", "**", "**", "  ", "  ", "**", "**", "  ", "  ", "  " }, 2));
			largeBold.Add(';', new TileBitmapChar(new string[] { "  ", "**", "**", "  ", "  ", "**", " *", "* ", "  ", "  " }, 2));
			largeBold.Add('[', new TileBitmapChar(new string[] { "****", "**  ", "**  ", "**  ", "**  ", "**  ", "**  ", "**  ", "****", "    " }, 4));
			largeBold.Add(']', new TileBitmapChar(new string[] { "****", "  **", "  **", "  **", "  **", "  **", "  **", "  **", "****", "    " }, 4));
			largeBold.Add('-', new TileBitmapChar(new string[] { "    ", "    ", "    ", "    ", "    ", "****", "    ", "    ", "    ", "    " }, 4));
			largeBold.Add('+', new TileBitmapChar(new string[] { "     ", "     ", "     ", "  *  ", "  *  ", "*****", "  *  ", "  *  ", "     ", "     " }, 5));
			largeBold.Add('>', new TileBitmapChar(new string[] { "     ", "     ", "*    ", " **  ", "   **", "   **", " **  ", "*    ", "     ", "     " }, 5));
			largeBold.Add('<', new TileBitmapChar(new string[] { "     ", "     ", "    *", "  ** ", "**   ", "**   ", "  ** ", "    *", "     ", "     " }, 5));
			largeBold.Add('*', new TileBitmapChar(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     ", "     ", "     ", "     ", "     " }, 5));
			largeBold.Add('=', new TileBitmapChar(new string[] { "    ", "    ", "    ", "****", "    ", "    ", "****", "    ", "    ", "    " }, 4));
			largeBold.Add('?', new TileBitmapChar(new string[] { " *** ", "*   *", "*   *", "    *", "   * ", "  *  ", "  *  ", "     ", "  *  ", "     " }, 5));
			// '!' stays one column wide, with the same rows as in the large table.
			largeBold.Add('!', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*", "*", "*", " ", "*", " " }, 1));
			largeBold.Add('\'', new TileBitmapChar(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			largeBold.Add('`', new TileBitmapChar(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			largeBold.Add('|', new TileBitmapChar(new string[] { "*", "*", "*", "*", "*", "*", "*", "*", "*", "*" }, 1));
			largeBold.Add('^', new TileBitmapChar(new string[] { "  *  ", " * * ", " * * ", " * * ", "*   *", "     ", "     ", "     ", "     ", "     " }, 5));
			largeBold.Add('"', new TileBitmapChar(new string[] { "* *", "* *", "* *", "   ", "   ", "   ", "   ", "   ", "   ", "   " }, 3));
			largeBold.Add('~', new TileBitmapChar(new string[] { "      ", "      ", "      ", "      ", " **  *", "*  ** ", "     ", "     ", "     ", "     " }, 6));
			// '$' and '@' on the next line have the same rows and integers as their large-table
			// entries, so both large tables draw them alike.
			largeBold.Add('$', new TileBitmapChar(new string[] { " *** ", "* * *", "* *  ", "* *  ", " *** ", "  * *", "* * *", "* * *", " *** ", "  *  " }, 5));
			largeBold.Add('@', new TileBitmapChar(new string[] { "  ***  ", " *   * ", "*  *  *", "* * * *", "* * * *", "* * * *", "* * * *", "*  *** ", " *    *", "  **** " }, 7));
			largeBold.Add('{', new TileBitmapChar(new string[] { "  *", " * ", " * ", " * ", "*  ", " * ", " * ", " * ", "  *", "   " }, 3));
			largeBold.Add('}', new TileBitmapChar(new string[] { "*  ", " * ", " * ", " * ", "  *", " * ", " * ", " * ", "*  ", "   " }, 3));
			largeBold.Add('&', new TileBitmapChar(new string[] { " **  ", "*  * ", "*  * ", "* *  ", " *   ", "* * *", "*  * ", "*  * ", " ** *", "     " }, 5));
			largeBold.Add('#', new TileBitmapChar(new string[] { "  * *", "  * *", " * * ", "*****", " * * ", "*****", " * * ", "* *  ", "* *  ", "     " }, 5));
			largeBold.Add('_', new TileBitmapChar(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "*****" }, 5));
			// 'Ø' is redrawn six columns wide, with a thicker loop than the five-column large 'Ø'.
			largeBold.Add('\u00d8', new TileBitmapChar(new string[] { "    **", " **** ", "** ***", "******", "******", "******", "*** **", " **** ", "**    ", "      " }, 6));
			largeBold.Add('\u2026', new TileBitmapChar(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			largeBold.Add('\u2639', new TileBitmapChar(new string[] { "      ", "**  **", "**  **", "      ", "      ", " **** ", "*    *", "      ", "      ", "      " }, 6));
			largeBold.Add('\u263a', new TileBitmapChar(new string[] { "      ", "**  **", "**  **", "      ", "      ", "*    *", " **** ", "      ", "      ", "      " }, 6));
			// The bold diamond is seven columns wide and spans rows 1 to 7, widest on row 4, where
			// the large table's diamond spans rows 2 to 6 in five columns.
			largeBold.Add('\u2666', new TileBitmapChar(new string[] { "       ", "   *   ", "  ***  ", " ***** ", "*******", " ***** ", "  ***  ", "   *   ", "       ", "       " }, 7));
			// The bold large table goes to pathCache with a solid ten-by-six block of the same
			// size as the large one, built as its own array, and with the same trailing integers
			// 2, 2, 2.
			pathCache = new TemplateManagerAspectToken(largeBold, new TileBitmapChar(new string[] { "******", "******", "******", "******", "******", "******", "******", "******", "******", "******" }, 6), 2, 2, 2);
		}
	}
}
