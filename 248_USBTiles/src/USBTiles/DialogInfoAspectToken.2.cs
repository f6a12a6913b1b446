namespace USBTiles
{
	using System.Collections.Generic;

	public static partial class DialogInfoAspectToken
	{
		/// <summary>
		/// Runs once, before the first use of any static member of DialogInfoAspectToken, and the
		/// runtime keeps other threads from seeing the fonts half-built. If any statement here
		/// throws, the type fails to initialise. Every later access to the class then rethrows
		/// TypeInitializationException, so all five fonts are lost, not just the one being built.
		/// </summary>
		static DialogInfoAspectToken()
		{
			// Dictionary.Add throws ArgumentException on a key that is already present. A
			// character listed twice in any of the five tables therefore breaks the whole
			// constructor instead of overriding the earlier glyph. To change a glyph, edit its
			// existing line rather than adding a second one.
			Dictionary<char, ViewDesignerAspectToken> small = new Dictionary<char, ViewDesignerAspectToken>();
			// Worked case: 'A' is five rows of four characters with width 4. Its third row "****"
			// is the crossbar and its top row " ** " is the apex.
			small.Add('A', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "****", "*  *", "*  *" }, 4));
			small.Add('B', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*** ", "*  *", "*** " }, 4));
			small.Add('C', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*   ", "*  *", " ** " }, 4));
			small.Add('D', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*  *", "*  *", "*** " }, 4));
			small.Add('E', new ViewDesignerAspectToken(new string[] { "****", "*   ", "*** ", "*   ", "****" }, 4));
			small.Add('F', new ViewDesignerAspectToken(new string[] { "****", "*   ", "*** ", "*   ", "*   " }, 4));
			small.Add('G', new ViewDesignerAspectToken(new string[] { " ***", "*   ", "* **", "*  *", " ***" }, 4));
			small.Add('H', new ViewDesignerAspectToken(new string[] { "*  *", "*  *", "****", "*  *", "*  *" }, 4));
			// Widths vary by glyph, so text set in this font is proportional. 'I', 'L', 'T', 'X'
			// and 'Z' are 3 wide, 'M' and 'W' are 5, and most other capitals are 4.
			small.Add('I', new ViewDesignerAspectToken(new string[] { "***", " * ", " * ", " * ", "***" }, 3));
			small.Add('J', new ViewDesignerAspectToken(new string[] { "  **", "   *", "   *", "*  *", " ** " }, 4));
			small.Add('K', new ViewDesignerAspectToken(new string[] { "*  *", "* * ", "**  ", "* * ", "*  *" }, 4));
			small.Add('L', new ViewDesignerAspectToken(new string[] { "*  ", "*  ", "*  ", "*  ", "***" }, 3));
			small.Add('M', new ViewDesignerAspectToken(new string[] { "*   *", "** **", "* * *", "*   *", "*   *" }, 5));
			small.Add('N', new ViewDesignerAspectToken(new string[] { "*  *", "** *", "* **", "*  *", "*  *" }, 4));
			small.Add('O', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*  *", "*  *", " ** " }, 4));
			small.Add('P', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*** ", "*   ", "*   " }, 4));
			small.Add('Q', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*  *", "* * ", " * *" }, 4));
			small.Add('R', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*** ", "* * ", "*  *" }, 4));
			small.Add('S', new ViewDesignerAspectToken(new string[] { " ***", "*   ", " ** ", "   *", "*** " }, 4));
			small.Add('T', new ViewDesignerAspectToken(new string[] { "***", " * ", " * ", " * ", " * " }, 3));
			small.Add('U', new ViewDesignerAspectToken(new string[] { "*  *", "*  *", "*  *", "*  *", " ** " }, 4));
			small.Add('V', new ViewDesignerAspectToken(new string[] { "*  *", "*  *", "*  *", "* * ", " *  " }, 4));
			small.Add('W', new ViewDesignerAspectToken(new string[] { "*   *", "* * *", "* * *", " * * ", " * * " }, 5));
			small.Add('X', new ViewDesignerAspectToken(new string[] { "* *", "* *", " * ", "* *", "* *" }, 3));
			small.Add('Y', new ViewDesignerAspectToken(new string[] { "*  *", "*  *", " ** ", "  * ", "  * " }, 4));
			small.Add('Z', new ViewDesignerAspectToken(new string[] { "***", "  *", " * ", "*  ", "***" }, 3));
			// Lowercase letters without an ascender leave the first row blank. That keeps them a
			// row shorter than the capitals in a five-row cell.
			small.Add('a', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "*  *", "* **", " * *" }, 4));
			small.Add('b', new ViewDesignerAspectToken(new string[] { "*   ", "* * ", "** *", "*  *", "*** " }, 4));
			small.Add('c', new ViewDesignerAspectToken(new string[] { "   ", " **", "*  ", "*  ", " **" }, 3));
			small.Add('d', new ViewDesignerAspectToken(new string[] { "   *", " * *", "* **", "*  *", " ***" }, 4));
			small.Add('e', new ViewDesignerAspectToken(new string[] { "   ", " **", "* *", "** ", " **" }, 3));
			small.Add('f', new ViewDesignerAspectToken(new string[] { " *", "* ", "**", "* ", "* " }, 2));
			small.Add('g', new ViewDesignerAspectToken(new string[] { " * ", "* *", " **", "  *", "** " }, 3));
			small.Add('h', new ViewDesignerAspectToken(new string[] { "*  ", "*  ", "** ", "* *", "* *" }, 3));
			// Width 1. The blank second row is the gap between the dot and the stem, so "i" and
			// "!" differ only in where that gap sits.
			small.Add('i', new ViewDesignerAspectToken(new string[] { "*", " ", "*", "*", "*" }, 1));
			small.Add('j', new ViewDesignerAspectToken(new string[] { " *", "  ", " *", " *", "* " }, 2));
			small.Add('k', new ViewDesignerAspectToken(new string[] { "*  ", "* *", "** ", "* *", "* *" }, 3));
			small.Add('l', new ViewDesignerAspectToken(new string[] { "* ", "* ", "* ", "* ", " *" }, 2));
			small.Add('m', new ViewDesignerAspectToken(new string[] { "     ", "** * ", "* * *", "*   *", "*   *" }, 5));
			small.Add('n', new ViewDesignerAspectToken(new string[] { "    ", "* * ", "** *", "*  *", "*  *" }, 4));
			small.Add('o', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "*  *", "*  *", " ** " }, 4));
			small.Add('p', new ViewDesignerAspectToken(new string[] { "   ", "** ", "* *", "** ", "*  " }, 3));
			small.Add('q', new ViewDesignerAspectToken(new string[] { "   ", " **", "* *", " **", "  *" }, 3));
			small.Add('r', new ViewDesignerAspectToken(new string[] { "   ", "* *", "** ", "*  ", "*  " }, 3));
			small.Add('s', new ViewDesignerAspectToken(new string[] { "  ", "**", "* ", " *", "**" }, 2));
			small.Add('t', new ViewDesignerAspectToken(new string[] { "* ", "**", "* ", "* ", " *" }, 2));
			small.Add('u', new ViewDesignerAspectToken(new string[] { "    ", "*  *", "*  *", "* **", " * *" }, 4));
			small.Add('v', new ViewDesignerAspectToken(new string[] { "   ", "* *", "* *", " * ", " * " }, 3));
			small.Add('w', new ViewDesignerAspectToken(new string[] { "     ", "*   *", "* * *", "* * *", " * * " }, 5));
			small.Add('x', new ViewDesignerAspectToken(new string[] { "   ", "* *", " * ", "* *", "* *" }, 3));
			small.Add('y', new ViewDesignerAspectToken(new string[] { "   ", "* *", " **", "  *", "** " }, 3));
			small.Add('z', new ViewDesignerAspectToken(new string[] { "  ", "**", " *", "* ", "**" }, 2));
			small.Add('0', new ViewDesignerAspectToken(new string[] { " ** ", "* **", "* **", "** *", " ** " }, 4));
			small.Add('1', new ViewDesignerAspectToken(new string[] { " * ", "** ", " * ", " * ", "***" }, 4));
			small.Add('2', new ViewDesignerAspectToken(new string[] { "*** ", "   *", " ** ", "*   ", "****" }, 4));
			small.Add('3', new ViewDesignerAspectToken(new string[] { "*** ", "   *", " ** ", "   *", "*** " }, 4));
			small.Add('4', new ViewDesignerAspectToken(new string[] { "*   ", "*   ", "* * ", "****", "  * " }, 4));
			small.Add('5', new ViewDesignerAspectToken(new string[] { "****", "*   ", "*** ", "   *", "*** " }, 4));
			small.Add('6', new ViewDesignerAspectToken(new string[] { " ** ", "*   ", "*** ", "*  *", " ** " }, 4));
			small.Add('7', new ViewDesignerAspectToken(new string[] { "****", "   *", "  * ", " *  ", " *  " }, 4));
			small.Add('8', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", " ** ", "*  *", " ** " }, 4));
			small.Add('9', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", " ***", "   *", " ** " }, 4));
			small.Add('(', new ViewDesignerAspectToken(new string[] { " *", "* ", "* ", "* ", " *" }, 2));
			small.Add(')', new ViewDesignerAspectToken(new string[] { "* ", " *", " *", " *", "* " }, 2));
			small.Add('%', new ViewDesignerAspectToken(new string[] { "*  *", "  * ", "  * ", " *  ", "*  *" }, 4));
			small.Add('/', new ViewDesignerAspectToken(new string[] { "   *", "  * ", "  * ", " *  ", "*   " }, 4));
			small.Add('\\', new ViewDesignerAspectToken(new string[] { "*   ", " *  ", " *  ", "  * ", "   *" }, 4));
			// Only the bottom row is set, so the period sits on the baseline and takes a single
			// column.
			small.Add('.', new ViewDesignerAspectToken(new string[] { " ", " ", " ", " ", "*" }, 1));
			small.Add(',', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", " *", "* " }, 2));
			small.Add(':', new ViewDesignerAspectToken(new string[] { " ", "*", " ", "*", " " }, 1));
			small.Add(';', new ViewDesignerAspectToken(new string[] { "  ", " *", "  ", " *", "* " }, 2));
			small.Add('[', new ViewDesignerAspectToken(new string[] { "**", "* ", "* ", "* ", "**" }, 2));
			small.Add(']', new ViewDesignerAspectToken(new string[] { "**", " *", " *", " *", "**" }, 2));
			small.Add('-', new ViewDesignerAspectToken(new string[] { "   ", "   ", "***", "   ", "   " }, 3));
			small.Add('+', new ViewDesignerAspectToken(new string[] { "   ", " * ", "***", " * ", "   " }, 3));
			small.Add('>', new ViewDesignerAspectToken(new string[] { "*  ", " * ", "  *", " * ", "*  " }, 3));
			small.Add('<', new ViewDesignerAspectToken(new string[] { "  *", " * ", "*  ", " * ", "  *" }, 3));
			small.Add('*', new ViewDesignerAspectToken(new string[] { " * ", "***", " * ", "* *", "   " }, 3));
			small.Add('=', new ViewDesignerAspectToken(new string[] { "   ", "***", "   ", "***", "   " }, 3));
			small.Add('?', new ViewDesignerAspectToken(new string[] { "***", "  *", " * ", "   ", " * " }, 3));
			small.Add('!', new ViewDesignerAspectToken(new string[] { "*", "*", "*", " ", "*" }, 1));
			// The apostrophe and the backtick have the same pattern in this set and in every other
			// one, so they render alike.
			small.Add('\'', new ViewDesignerAspectToken(new string[] { "*", "*", " ", " ", " " }, 1));
			small.Add('`', new ViewDesignerAspectToken(new string[] { "*", "*", " ", " ", " " }, 1));
			small.Add('|', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*" }, 1));
			small.Add('^', new ViewDesignerAspectToken(new string[] { " * ", "* *", "   ", "   ", "   " }, 3));
			small.Add('"', new ViewDesignerAspectToken(new string[] { "* *", "* *", "   ", "   ", "   " }, 3));
			small.Add('~', new ViewDesignerAspectToken(new string[] { "     ", " *   ", "* * *", "   * ", "     " }, 5));
			small.Add('$', new ViewDesignerAspectToken(new string[] { " ****", "* *  ", " *** ", "  * *", "**** " }, 5));
			small.Add('@', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "* **", "*   ", "****" }, 4));
			small.Add('{', new ViewDesignerAspectToken(new string[] { "  *", " * ", "** ", " * ", "  *" }, 3));
			small.Add('}', new ViewDesignerAspectToken(new string[] { "*  ", " * ", " **", " * ", "*  " }, 3));
			small.Add('&', new ViewDesignerAspectToken(new string[] { "*** ", "* * ", " *  ", "* * ", "** *" }, 4));
			small.Add('#', new ViewDesignerAspectToken(new string[] { " * * ", "****", " * * ", "****", " * * " }, 5));
			small.Add('_', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "    ", "****" }, 4));
			small.Add('\u00d8', new ViewDesignerAspectToken(new string[] { "   * ", " *** ", "* * *", " *** ", " *   " }, 5));
			small.Add('\u2026', new ViewDesignerAspectToken(new string[] { "   ", "   ", "   ", "   ", "* *" }, 3));
			small.Add('\u2639', new ViewDesignerAspectToken(new string[] { "    ", "*  *", "    ", " ** ", "*  *" }, 4));
			small.Add('\u263a', new ViewDesignerAspectToken(new string[] { "    ", "*  *", "    ", "*  *", " ** " }, 4));
			small.Add('\u2666', new ViewDesignerAspectToken(new string[] { "  *  ", " *** ", "*****", " *** ", "  *  " }, 5));
			// The solid block is passed as its own argument, not as a dictionary entry, so no key
			// lookup in small returns it. It is five rows of "****", which makes 20 set cells. The
			// trailing integers for this set are 2, 1, 1.
			queryID = new TemplateManagerAspectToken(small, new ViewDesignerAspectToken(new string[] { "****", "****", "****", "****", "****" }, 4), 2, 1, 1);

			// The medium set is one row taller than small, at six rows. Its entries are new
			// instances, so editing a medium glyph never changes the small glyph for the same
			// character.
			Dictionary<char, ViewDesignerAspectToken> medium = new Dictionary<char, ViewDesignerAspectToken>();
			// 'A' widens here to 5 columns with a pointed apex, where the small 'A' is 4 columns
			// with a flat top.
			medium.Add('A', new ViewDesignerAspectToken(new string[] { "  *  ", " * * ", "*   *", "*****", "*   *", "*   *" }, 5));
			medium.Add('B', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*** ", "*  *", "*  *", "*** " }, 4));
			medium.Add('C', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*   ", "*   ", "*  *", " ** " }, 4));
			medium.Add('D', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*  *", "*  *", "*  *", "*** " }, 4));
			medium.Add('E', new ViewDesignerAspectToken(new string[] { "****", "*   ", "*** ", "*   ", "*   ", "****" }, 4));
			medium.Add('F', new ViewDesignerAspectToken(new string[] { "****", "*   ", "*** ", "*   ", "*   ", "*   " }, 4));
			medium.Add('G', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*   ", "* **", "*  *", " ** " }, 4));
			medium.Add('H', new ViewDesignerAspectToken(new string[] { "*  *", "*  *", "****", "*  *", "*  *", "*  *" }, 4));
			medium.Add('I', new ViewDesignerAspectToken(new string[] { "***", " * ", " * ", " * ", " * ", "***" }, 3));
			medium.Add('J', new ViewDesignerAspectToken(new string[] { " ****", "   * ", "   * ", "   * ", "*  * ", " **  " }, 5));
			medium.Add('K', new ViewDesignerAspectToken(new string[] { "*  *", "* * ", "**  ", "* * ", "*  *", "*  *" }, 4));
			medium.Add('L', new ViewDesignerAspectToken(new string[] { "*  ", "*  ", "*  ", "*  ", "*  ", "***" }, 3));
			medium.Add('M', new ViewDesignerAspectToken(new string[] { "*   *", "** **", "* * *", "*   *", "*   *", "*   *" }, 5));
			medium.Add('N', new ViewDesignerAspectToken(new string[] { "*   *", "**  *", "* * *", "* * *", "*  **", "*   *" }, 5));
			medium.Add('O', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*  *", "*  *", "*  *", " ** " }, 4));
			medium.Add('P', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*** ", "*   ", "*   ", "*   " }, 4));
			medium.Add('Q', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "*  *", "** *", "* * ", " * *" }, 4));
			medium.Add('R', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "*** ", "*  *", "*  *", "*  *" }, 4));
			medium.Add('S', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", " *  ", "  * ", "*  *", " ** " }, 4));
			medium.Add('T', new ViewDesignerAspectToken(new string[] { "***", " * ", " * ", " * ", " * ", " * " }, 3));
			medium.Add('U', new ViewDesignerAspectToken(new string[] { "*  *", "*  *", "*  *", "*  *", "*  *", " ** " }, 4));
			medium.Add('V', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", "*   *", "*   *", " * * ", "  *  " }, 5));
			medium.Add('W', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", "*   *", "*   *", "* * *", " * * " }, 5));
			medium.Add('X', new ViewDesignerAspectToken(new string[] { "*   *", " * * ", "  *  ", "  *  ", " * * ", "*   *" }, 5));
			medium.Add('Y', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", " * * ", "  *  ", "  *  ", "  *  " }, 5));
			medium.Add('Z', new ViewDesignerAspectToken(new string[] { "****", "   *", "  * ", " *  ", "*   ", "****" }, 4));
			// As in the small set, lowercase letters without an ascender start with a blank row.
			// With six rows that leaves five for the x-height and descender.
			medium.Add('a', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "*  *", "*  *", "* **", " * *" }, 4));
			medium.Add('b', new ViewDesignerAspectToken(new string[] { "*   ", "* * ", "** *", "*  *", "*  *", "*** " }, 4));
			medium.Add('c', new ViewDesignerAspectToken(new string[] { "   ", " **", "*  ", "*  ", "*  ", " **" }, 3));
			medium.Add('d', new ViewDesignerAspectToken(new string[] { "   *", " * *", "* **", "*  *", "*  *", " ***" }, 4));
			medium.Add('e', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "*  *", "*** ", "*   ", " ***" }, 4));
			medium.Add('f', new ViewDesignerAspectToken(new string[] { "  *", " * ", " * ", "***", " * ", " * " }, 3));
			// 'g', 'p', 'q' and 'y' put their tail in the bottom row. That row is the baseline row
			// for capitals.
			medium.Add('g', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "*  *", " ***", "   *", " ** " }, 4));
			medium.Add('h', new ViewDesignerAspectToken(new string[] { "*   ", "*   ", "*** ", "*  *", "*  *", "*  *" }, 4));
			// Width 1, with the dot in the first row and a blank gap in the second.
			medium.Add('i', new ViewDesignerAspectToken(new string[] { "*", " ", "*", "*", "*", "*" }, 1));
			medium.Add('j', new ViewDesignerAspectToken(new string[] { " *", "  ", " *", " *", " *", "* " }, 2));
			medium.Add('k', new ViewDesignerAspectToken(new string[] { "*   ", "*  *", "* * ", "**  ", "* * ", "*  *" }, 4));
			medium.Add('l', new ViewDesignerAspectToken(new string[] { "* ", "* ", "* ", "* ", "* ", " *" }, 2));
			medium.Add('m', new ViewDesignerAspectToken(new string[] { "     ", "** * ", "* * *", "*   *", "*   *", "*   *" }, 5));
			medium.Add('n', new ViewDesignerAspectToken(new string[] { "    ", "* * ", "** *", "*  *", "*  *", "*  *" }, 4));
			medium.Add('o', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "*  *", "*  *", "*  *", " ** " }, 4));
			medium.Add('p', new ViewDesignerAspectToken(new string[] { "    ", "*** ", "*  *", "*  *", "*** ", "*   " }, 4));
			medium.Add('q', new ViewDesignerAspectToken(new string[] { "    ", " ***", "*  *", "*  *", " ***", "   *" }, 4));
			medium.Add('r', new ViewDesignerAspectToken(new string[] { "    ", "* * ", "** *", "*   ", "*   ", "*   " }, 4));
			medium.Add('s', new ViewDesignerAspectToken(new string[] { "   ", " **", "*  ", " * ", "  *", "** " }, 3));
			medium.Add('t', new ViewDesignerAspectToken(new string[] { "* ", "* ", "**", "* ", "* ", " *" }, 2));
			medium.Add('u', new ViewDesignerAspectToken(new string[] { "    ", "*  *", "*  *", "*  *", "* **", " * *" }, 4));
			medium.Add('v', new ViewDesignerAspectToken(new string[] { "    ", "*  *", "*  *", "*  *", " * *", "  * " }, 4));
			medium.Add('w', new ViewDesignerAspectToken(new string[] { "     ", "*   *", "*   *", "* * *", "* * *", " * * " }, 5));
			medium.Add('x', new ViewDesignerAspectToken(new string[] { "   ", "* *", "* *", " * ", "* *", "* *" }, 3));
			medium.Add('y', new ViewDesignerAspectToken(new string[] { "   ", "* *", "* *", " **", "  *", "** " }, 3));
			medium.Add('z', new ViewDesignerAspectToken(new string[] { "    ", "****", "   *", "  * ", " *  ", "****" }, 4));
			medium.Add('0', new ViewDesignerAspectToken(new string[] { " *** ", "*  **", "* * *", "* * *", "**  *", " *** " }, 5));
			medium.Add('1', new ViewDesignerAspectToken(new string[] { "  *  ", " **  ", "  *  ", "  *  ", "  *  ", " *** " }, 5));
			medium.Add('2', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "   *", " ** ", "*   ", "****" }, 5));
			medium.Add('3', new ViewDesignerAspectToken(new string[] { " ** ", "*  *", "  * ", "   *", "*  *", " ** " }, 5));
			medium.Add('4', new ViewDesignerAspectToken(new string[] { "*   ", "*   ", "* * ", "****", "  * ", "  * " }, 5));
			medium.Add('5', new ViewDesignerAspectToken(new string[] { "****", "*   ", "*** ", "   *", "   *", "*** " }, 5));
			medium.Add('6', new ViewDesignerAspectToken(new string[] { " ** ", "*   ", "*** ", "*  *", "*  *", " ** " }, 5));
			medium.Add('7', new ViewDesignerAspectToken(new string[] { "****", "   *", "   *", "  * ", " *  ", " *  " }, 5));
			medium.Add('8', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", " *** ", "*   *", "*   *", " *** " }, 5));
			medium.Add('9', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", " ****", "    *", " *** " }, 5));
			// The round brackets are 3 wide here against 2 in the small set, and they use doubled
			// dots at the bends.
			medium.Add('(', new ViewDesignerAspectToken(new string[] { " **", "** ", "*  ", "*  ", "** ", " **" }, 3));
			medium.Add(')', new ViewDesignerAspectToken(new string[] { "** ", " **", "  *", "  *", " **", "** " }, 3));
			medium.Add('%', new ViewDesignerAspectToken(new string[] { "**  *", "** * ", "  *  ", "  *  ", " * **", "*  **" }, 5));
			medium.Add('/', new ViewDesignerAspectToken(new string[] { "    *", "   * ", "  *  ", "  *  ", " *   ", "*    " }, 5));
			medium.Add('\\', new ViewDesignerAspectToken(new string[] { "*    ", " *   ", "  *  ", "  *  ", "   * ", "    *" }, 5));
			// The period is a 2 by 2 block in the last two rows, not the single dot of the small
			// set. ':' and ';' follow the same doubled style.
			medium.Add('.', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "  ", "**", "**" }, 2));
			medium.Add(',', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "**", " *", "* " }, 2));
			medium.Add(':', new ViewDesignerAspectToken(new string[] { "**", "**", "  ", "**", "**", "  " }, 2));
			medium.Add(';', new ViewDesignerAspectToken(new string[] { "**", "**", "  ", "**", " *", "* " }, 2));
			medium.Add('[', new ViewDesignerAspectToken(new string[] { "**", "* ", "* ", "* ", "* ", "**" }, 2));
			medium.Add(']', new ViewDesignerAspectToken(new string[] { "**", " *", " *", " *", " *", "**" }, 2));
			medium.Add('-', new ViewDesignerAspectToken(new string[] { "   ", "   ", "   ", "***", "   ", "   " }, 3));
			medium.Add('+', new ViewDesignerAspectToken(new string[] { "   ", "   ", " * ", "***", " * ", "   " }, 3));
			// '>' and '<' leave the top row blank and span rows two to six, 4 columns wide.
			medium.Add('>', new ViewDesignerAspectToken(new string[] { "    ", "*   ", " ** ", "   *", " ** ", "*   " }, 4));
			medium.Add('<', new ViewDesignerAspectToken(new string[] { "    ", "   *", " ** ", "*   ", " ** ", "   *" }, 4));
			medium.Add('*', new ViewDesignerAspectToken(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     " }, 5));
			medium.Add('=', new ViewDesignerAspectToken(new string[] { "   ", "   ", "***", "   ", "***", "   " }, 3));
			medium.Add('?', new ViewDesignerAspectToken(new string[] { "***", "  *", " * ", " * ", "   ", " * " }, 3));
			medium.Add('!', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", " ", "*" }, 1));
			medium.Add('\'', new ViewDesignerAspectToken(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			medium.Add('`', new ViewDesignerAspectToken(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			medium.Add('|', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*", "*" }, 1));
			medium.Add('^', new ViewDesignerAspectToken(new string[] { " * ", "* *", "   ", "   ", "   ", "   " }, 3));
			medium.Add('"', new ViewDesignerAspectToken(new string[] { "* *", "* *", "   ", "   ", "   ", "   " }, 3));
			medium.Add('~', new ViewDesignerAspectToken(new string[] { "     ", " *   ", "* * *", "   * ", "     ", "     " }, 5));
			medium.Add('$', new ViewDesignerAspectToken(new string[] { " ****", "* *  ", " *** ", "  * *", "**** ", "     " }, 5));
			medium.Add('@', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "* **", "*   ", "*   ", "****", "    " }, 4));
			medium.Add('{', new ViewDesignerAspectToken(new string[] { "  *", " * ", "** ", " * ", " * ", "  *" }, 3));
			medium.Add('}', new ViewDesignerAspectToken(new string[] { "*  ", " * ", " **", " * ", " * ", "*  " }, 3));
			medium.Add('&', new ViewDesignerAspectToken(new string[] { "*** ", "* * ", " *  ", "* * ", "** *", "    " }, 4));
			medium.Add('#', new ViewDesignerAspectToken(new string[] { " * * ", "****", " * * ", "****", " * * ", "     " }, 5));
			medium.Add('_', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "    ", "    ", "****" }, 4));
			medium.Add('\u00d8', new ViewDesignerAspectToken(new string[] { "    *", " *** ", "* * *", "* * *", " *** ", "*    " }, 5));
			medium.Add('\u2026', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			medium.Add('\u2639', new ViewDesignerAspectToken(new string[] { "** **", "** **", "     ", " *** ", "*   *", "     " }, 5));
			medium.Add('\u263a', new ViewDesignerAspectToken(new string[] { "** **", "** **", "     ", "*   *", " *** ", "     " }, 5));
			medium.Add('\u2666', new ViewDesignerAspectToken(new string[] { "  *  ", " *** ", "*****", " *** ", "  *  ", "     " }, 5));
			// The fallback block is six rows of "*****", making 30 set cells, and the trailing
			// integers are 2, 1, 2. mediumBold uses the same shape and integers.
			activeFont = new TemplateManagerAspectToken(medium, new ViewDesignerAspectToken(new string[] { "*****", "*****", "*****", "*****", "*****", "*****" }, 5), 2, 1, 2);

			// The bold set keeps six rows and thickens most capitals by doubling the left stroke,
			// as in "** *". That is why 'I' and 'T' go from width 3 to 4, and 'm' and 'w' reach 6.
			Dictionary<char, ViewDesignerAspectToken> mediumBold = new Dictionary<char, ViewDesignerAspectToken>();
			mediumBold.Add('A', new ViewDesignerAspectToken(new string[] { "  *  ", " *** ", "** **", "*****", "** **", "** **" }, 5));
			mediumBold.Add('B', new ViewDesignerAspectToken(new string[] { "*** ", "** *", "*** ", "** *", "** *", "*** " }, 4));
			mediumBold.Add('C', new ViewDesignerAspectToken(new string[] { " ** ", "** *", "**  ", "**  ", "** *", " ** " }, 4));
			mediumBold.Add('D', new ViewDesignerAspectToken(new string[] { "*** ", "** *", "** *", "** *", "** *", "*** " }, 4));
			mediumBold.Add('E', new ViewDesignerAspectToken(new string[] { "****", "**  ", "*** ", "**  ", "**  ", "****" }, 4));
			mediumBold.Add('F', new ViewDesignerAspectToken(new string[] { "****", "**  ", "*** ", "**  ", "**  ", "**  " }, 4));
			mediumBold.Add('G', new ViewDesignerAspectToken(new string[] { " ** ", "** *", "**  ", "****", "** *", " ** " }, 4));
			mediumBold.Add('H', new ViewDesignerAspectToken(new string[] { "** *", "** *", "****", "** *", "** *", "** *" }, 4));
			mediumBold.Add('I', new ViewDesignerAspectToken(new string[] { "****", " ** ", " ** ", " ** ", " ** ", "****" }, 4));
			mediumBold.Add('J', new ViewDesignerAspectToken(new string[] { " ****", "  ** ", "  ** ", "  ** ", "* ** ", " **  " }, 5));
			mediumBold.Add('K', new ViewDesignerAspectToken(new string[] { "** *", "*** ", "**  ", "*** ", "** *", "** *" }, 4));
			mediumBold.Add('L', new ViewDesignerAspectToken(new string[] { "** ", "** ", "** ", "** ", "** ", "***" }, 3));
			mediumBold.Add('M', new ViewDesignerAspectToken(new string[] { "*   *", "** **", "*** *", "**  *", "**  *", "**  *" }, 5));
			mediumBold.Add('N', new ViewDesignerAspectToken(new string[] { "*   *", "**  *", "*** *", "*** *", "** **", "**  *" }, 5));
			mediumBold.Add('O', new ViewDesignerAspectToken(new string[] { " ** ", "** *", "** *", "** *", "** *", " ** " }, 4));
			mediumBold.Add('P', new ViewDesignerAspectToken(new string[] { "*** ", "** *", "*** ", "**  ", "**  ", "**  " }, 4));
			mediumBold.Add('Q', new ViewDesignerAspectToken(new string[] { " ** ", "** *", "** *", "** *", "*** ", " * *" }, 4));
			mediumBold.Add('R', new ViewDesignerAspectToken(new string[] { "*** ", "** *", "*** ", "** *", "** *", "** *" }, 4));
			mediumBold.Add('S', new ViewDesignerAspectToken(new string[] { "*** ", "** *", " *  ", "  * ", "** *", "*** " }, 4));
			mediumBold.Add('T', new ViewDesignerAspectToken(new string[] { "****", " ** ", " ** ", " ** ", " ** ", " ** " }, 4));
			mediumBold.Add('U', new ViewDesignerAspectToken(new string[] { "** *", "** *", "** *", "** *", "** *", " ** " }, 4));
			mediumBold.Add('V', new ViewDesignerAspectToken(new string[] { "**  *", "**  *", "**  *", "**  *", " * * ", "  *  " }, 5));
			mediumBold.Add('W', new ViewDesignerAspectToken(new string[] { "**  *", "**  *", "**  *", "**  *", "*** *", " * * " }, 5));
			mediumBold.Add('X', new ViewDesignerAspectToken(new string[] { "** **", " *** ", "  *  ", "  *  ", " *** ", "** **" }, 5));
			mediumBold.Add('Y', new ViewDesignerAspectToken(new string[] { "** **", "** **", " * * ", "  *  ", "  *  ", "  *  " }, 5));
			mediumBold.Add('Z', new ViewDesignerAspectToken(new string[] { "****", "   *", "  **", " ** ", "**  ", "****" }, 4));
			mediumBold.Add('a', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "** *", "** *", "****", " * *" }, 4));
			mediumBold.Add('b', new ViewDesignerAspectToken(new string[] { "*   ", "* * ", "** *", "** *", "** *", "*** " }, 4));
			mediumBold.Add('c', new ViewDesignerAspectToken(new string[] { "   ", " **", "** ", "** ", "** ", " **" }, 3));
			mediumBold.Add('d', new ViewDesignerAspectToken(new string[] { "   *", " * *", "****", "** *", "** *", " ***" }, 4));
			mediumBold.Add('e', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "** *", "*** ", "**  ", " ***" }, 4));
			mediumBold.Add('f', new ViewDesignerAspectToken(new string[] { "  **", " ** ", " ** ", "****", " ** ", " ** " }, 4));
			mediumBold.Add('g', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "** *", "****", "   *", " ** " }, 4));
			mediumBold.Add('h', new ViewDesignerAspectToken(new string[] { "**  ", "**  ", "*** ", "** *", "** *", "** *" }, 4));
			// 'i' is two columns wide here, and 'j' three, matching the doubled stroke.
			mediumBold.Add('i', new ViewDesignerAspectToken(new string[] { "**", "  ", "**", "**", "**", "**" }, 2));
			mediumBold.Add('j', new ViewDesignerAspectToken(new string[] { " **", "   ", " **", " **", " **", "** " }, 3));
			mediumBold.Add('k', new ViewDesignerAspectToken(new string[] { "**  ", "** *", "*** ", "**  ", "*** ", "** *" }, 4));
			mediumBold.Add('l', new ViewDesignerAspectToken(new string[] { "** ", "** ", "** ", "** ", "** ", " **" }, 3));
			// Width 6 is the widest glyph in this set, shared only with 'w'.
			mediumBold.Add('m', new ViewDesignerAspectToken(new string[] { "      ", "*** * ", "** * *", "**   *", "**   *", "**   *" }, 6));
			mediumBold.Add('n', new ViewDesignerAspectToken(new string[] { "     ", "** * ", "*** *", "**  *", "**  *", "**  *" }, 5));
			mediumBold.Add('o', new ViewDesignerAspectToken(new string[] { "    ", " ** ", "** *", "** *", "** *", " ** " }, 4));
			mediumBold.Add('p', new ViewDesignerAspectToken(new string[] { "    ", "*** ", "** *", "** *", "*** ", "**  " }, 4));
			mediumBold.Add('q', new ViewDesignerAspectToken(new string[] { "    ", " ***", "* **", "* **", " ***", "  **" }, 4));
			mediumBold.Add('r', new ViewDesignerAspectToken(new string[] { "    ", "* * ", "** *", "**  ", "**  ", "**  " }, 4));
			mediumBold.Add('s', new ViewDesignerAspectToken(new string[] { "   ", "***", "** ", " * ", "  *", "***" }, 3));
			mediumBold.Add('t', new ViewDesignerAspectToken(new string[] { "** ", "** ", "***", "** ", "** ", " **" }, 3));
			mediumBold.Add('u', new ViewDesignerAspectToken(new string[] { "    ", "** *", "** *", "** *", "****", " * *" }, 4));
			mediumBold.Add('v', new ViewDesignerAspectToken(new string[] { "    ", "** *", "** *", "** *", " * *", "  * " }, 4));
			mediumBold.Add('w', new ViewDesignerAspectToken(new string[] { "      ", "**   *", "**   *", "** * *", "** * *", " ** * " }, 6));
			mediumBold.Add('x', new ViewDesignerAspectToken(new string[] { "     ", "** **", "** **", " *** ", "** **", "** **" }, 5));
			mediumBold.Add('y', new ViewDesignerAspectToken(new string[] { "    ", "** *", "** *", " ***", "   *", " ** " }, 4));
			mediumBold.Add('z', new ViewDesignerAspectToken(new string[] { "    ", "****", "   *", "  * ", " ** ", "****" }, 4));
			// The bold digits are drawn differently from the medium digits, but the width argument
			// is 5 in both sets.
			mediumBold.Add('0', new ViewDesignerAspectToken(new string[] { " *** ", "** **", "*** *", "*** *", "**  *", " *** " }, 5));
			mediumBold.Add('1', new ViewDesignerAspectToken(new string[] { " ** ", "*** ", " ** ", " ** ", " ** ", "****" }, 5));
			mediumBold.Add('2', new ViewDesignerAspectToken(new string[] { " ** ", "* **", "  **", " ** ", "**  ", "****" }, 5));
			mediumBold.Add('3', new ViewDesignerAspectToken(new string[] { " ** ", "* **", " ** ", "  **", "* **", " ** " }, 5));
			mediumBold.Add('4', new ViewDesignerAspectToken(new string[] { "**   ", "**   ", "** * ", "*****", "   * ", "   * " }, 5));
			mediumBold.Add('5', new ViewDesignerAspectToken(new string[] { "****", "**  ", "*** ", "  **", "  **", "*** " }, 5));
			mediumBold.Add('6', new ViewDesignerAspectToken(new string[] { " ** ", "**  ", "*** ", "** *", "** *", " ** " }, 5));
			mediumBold.Add('7', new ViewDesignerAspectToken(new string[] { "****", "  **", "  **", "  * ", " *  ", " *  " }, 5));
			mediumBold.Add('8', new ViewDesignerAspectToken(new string[] { " *** ", "**  *", " *** ", "**  *", "**  *", " *** " }, 5));
			mediumBold.Add('9', new ViewDesignerAspectToken(new string[] { " *** ", "**  *", "**  *", " ****", "    *", " *** " }, 5));
			// From here to the end of the table the patterns match the medium set character for
			// character. Each is still its own instance, so a change to one set has to be repeated
			// in the other to keep them alike.
			mediumBold.Add('(', new ViewDesignerAspectToken(new string[] { " **", "** ", "*  ", "*  ", "** ", " **" }, 3));
			mediumBold.Add(')', new ViewDesignerAspectToken(new string[] { "** ", " **", "  *", "  *", " **", "** " }, 3));
			mediumBold.Add('%', new ViewDesignerAspectToken(new string[] { "**  *", "** * ", "  *  ", "  *  ", " * **", "*  **" }, 5));
			mediumBold.Add('/', new ViewDesignerAspectToken(new string[] { "    *", "   * ", "  *  ", "  *  ", " *   ", "*    " }, 5));
			mediumBold.Add('\\', new ViewDesignerAspectToken(new string[] { "*    ", " *   ", "  *  ", "  *  ", "   * ", "    *" }, 5));
			mediumBold.Add('.', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "  ", "**", "**" }, 2));
			mediumBold.Add(',', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "**", " *", "* " }, 2));
			mediumBold.Add(':', new ViewDesignerAspectToken(new string[] { "**", "**", "  ", "**", "**", "  " }, 2));
			mediumBold.Add(';', new ViewDesignerAspectToken(new string[] { "**", "**", "  ", "**", " *", "* " }, 2));
			mediumBold.Add('[', new ViewDesignerAspectToken(new string[] { "**", "* ", "* ", "* ", "* ", "**" }, 2));
			mediumBold.Add(']', new ViewDesignerAspectToken(new string[] { "**", " *", " *", " *", " *", "**" }, 2));
			mediumBold.Add('-', new ViewDesignerAspectToken(new string[] { "   ", "   ", "   ", "***", "   ", "   " }, 3));
			mediumBold.Add('+', new ViewDesignerAspectToken(new string[] { "   ", "   ", " * ", "***", " * ", "   " }, 3));
			mediumBold.Add('>', new ViewDesignerAspectToken(new string[] { "    ", "*   ", " ** ", "   *", " ** ", "*   " }, 4));
			mediumBold.Add('<', new ViewDesignerAspectToken(new string[] { "    ", "   *", " ** ", "*   ", " ** ", "   *" }, 4));
			mediumBold.Add('*', new ViewDesignerAspectToken(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     " }, 5));
			mediumBold.Add('=', new ViewDesignerAspectToken(new string[] { "   ", "   ", "***", "   ", "***", "   " }, 3));
			mediumBold.Add('?', new ViewDesignerAspectToken(new string[] { "***", "  *", " * ", " * ", "   ", " * " }, 3));
			mediumBold.Add('!', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", " ", "*" }, 1));
			mediumBold.Add('\'', new ViewDesignerAspectToken(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			mediumBold.Add('`', new ViewDesignerAspectToken(new string[] { "*", "*", " ", " ", " ", " " }, 1));
			mediumBold.Add('|', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*", "*" }, 1));
			mediumBold.Add('^', new ViewDesignerAspectToken(new string[] { " * ", "* *", "   ", "   ", "   ", "   " }, 3));
			mediumBold.Add('"', new ViewDesignerAspectToken(new string[] { "* *", "* *", "   ", "   ", "   ", "   " }, 3));
			mediumBold.Add('~', new ViewDesignerAspectToken(new string[] { "     ", " *   ", "* * *", "   * ", "     ", "     " }, 5));
			mediumBold.Add('$', new ViewDesignerAspectToken(new string[] { " ****", "* *  ", " *** ", "  * *", "**** ", "     " }, 5));
			mediumBold.Add('@', new ViewDesignerAspectToken(new string[] { "*** ", "*  *", "* **", "*   ", "*   ", "****", "    " }, 4));
			mediumBold.Add('{', new ViewDesignerAspectToken(new string[] { "  *", " * ", "** ", " * ", " * ", "  *" }, 3));
			mediumBold.Add('}', new ViewDesignerAspectToken(new string[] { "*  ", " * ", " **", " * ", " * ", "*  " }, 3));
			mediumBold.Add('&', new ViewDesignerAspectToken(new string[] { "*** ", "* * ", " *  ", "* * ", "** *", "    " }, 4));
			mediumBold.Add('#', new ViewDesignerAspectToken(new string[] { " * * ", "****", " * * ", "****", " * * ", "     " }, 5));
			mediumBold.Add('_', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "    ", "    ", "****" }, 4));
			mediumBold.Add('\u00d8', new ViewDesignerAspectToken(new string[] { "    *", " *** ", "* * *", "* * *", " *** ", "*    " }, 5));
			mediumBold.Add('\u2026', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			mediumBold.Add('\u2639', new ViewDesignerAspectToken(new string[] { "** **", "** **", "     ", " *** ", "*   *", "     " }, 5));
			mediumBold.Add('\u263a', new ViewDesignerAspectToken(new string[] { "** **", "** **", "     ", "*   *", " *** ", "     " }, 5));
			mediumBold.Add('\u2666', new ViewDesignerAspectToken(new string[] { "  *  ", " *** ", "*****", " *** ", "  *  ", "     " }, 5));
			// The fallback is the same 5 by 6 block and the integers are the same 2, 1, 2 as for
			// activeFont. Only the dictionary differs.
			sessionCache = new TemplateManagerAspectToken(mediumBold, new ViewDesignerAspectToken(new string[] { "*****", "*****", "*****", "*****", "*****", "*****" }, 5), 2, 1, 2);

			// The large set uses ten rows. Most glyphs leave the tenth row blank. 'g', 'j', 'p',
			// 'q' and 'y' reach down into it, '_' lives only there, and '|' fills all ten.
			Dictionary<char, ViewDesignerAspectToken> large = new Dictionary<char, ViewDesignerAspectToken>();
			// Large capitals mostly span rows one to nine with width 5. 'C', 'D', 'G', 'N' and 'U'
			// are 6 wide, and 'M', 'O', 'Q', 'V' and 'W' are 7.
			large.Add('A', new ViewDesignerAspectToken(new string[] { "  *  ", " * * ", " * * ", "*   *", "*   *", "*****", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('B', new ViewDesignerAspectToken(new string[] { "**** ", "*   *", "*   *", "*   *", "**** ", "*   *", "*   *", "*   *", "**** ", "     " }, 5));
			large.Add('C', new ViewDesignerAspectToken(new string[] { "  **  ", " *  * ", "*    *", "*     ", "*     ", "*     ", "*    *", " *  * ", "  **  ", "      " }, 6));
			large.Add('D', new ViewDesignerAspectToken(new string[] { "****  ", "*   * ", "*    *", "*    *", "*    *", "*    *", "*    *", "*   * ", "****  ", "      " }, 6));
			large.Add('E', new ViewDesignerAspectToken(new string[] { "*****", "*    ", "*    ", "*    ", "**** ", "*    ", "*    ", "*    ", "*****", "     " }, 5));
			large.Add('F', new ViewDesignerAspectToken(new string[] { "*****", "*    ", "*    ", "*    ", "**** ", "*    ", "*    ", "*    ", "*    ", "     " }, 5));
			large.Add('G', new ViewDesignerAspectToken(new string[] { "  *** ", " *   *", "*     ", "*     ", "*  ***", "*    *", "*    *", " *   *", "  *** ", "      " }, 6));
			large.Add('H', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", "*   *", "*   *", "*****", "*   *", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('I', new ViewDesignerAspectToken(new string[] { "***", " * ", " * ", " * ", " * ", " * ", " * ", " * ", "***", "   " }, 3));
			large.Add('J', new ViewDesignerAspectToken(new string[] { "    *", "    *", "    *", "    *", "    *", "    *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('K', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", "*  * ", "* *  ", "**   ", "* *  ", "*  * ", "*   *", "*   *", "     " }, 5));
			large.Add('L', new ViewDesignerAspectToken(new string[] { "*    ", "*    ", "*    ", "*    ", "*    ", "*    ", "*    ", "*    ", "*****", "     " }, 5));
			// At width 7 this is one of the widest large glyphs, together with 'O', 'Q', 'V', 'W',
			// 'm' and '@'.
			large.Add('M', new ViewDesignerAspectToken(new string[] { "**   **", "**   **", "* * * *", "* * * *", "* * * *", "*  *  *", "*  *  *", "*     *", "*     *", "       " }, 7));
			large.Add('N', new ViewDesignerAspectToken(new string[] { "**   *", "* *  *", "* *  *", "*  * *", "*  * *", "*   **", "*   **", "*    *", "*    *", "      " }, 6));
			large.Add('O', new ViewDesignerAspectToken(new string[] { "  ***  ", " *   * ", "*     *", "*     *", "*     *", "*     *", "*     *", " *   * ", "  ***  ", "       " }, 7));
			large.Add('P', new ViewDesignerAspectToken(new string[] { "**** ", "*   *", "*   *", "*   *", "**** ", "*    ", "*    ", "*    ", "*    ", "     " }, 5));
			large.Add('Q', new ViewDesignerAspectToken(new string[] { "  ***  ", " *   * ", "*     *", "*     *", "*     *", "*     *", "*   * *", " *   * ", "  *** *", "       " }, 7));
			large.Add('R', new ViewDesignerAspectToken(new string[] { "**** ", "*   *", "*   *", "*   *", "**** ", "*  * ", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('S', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*    ", "*    ", " *** ", "    *", "    *", "*   *", " *** ", "     " }, 5));
			large.Add('T', new ViewDesignerAspectToken(new string[] { "*****", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "     " }, 5));
			large.Add('U', new ViewDesignerAspectToken(new string[] { "*    *", "*    *", "*    *", "*    *", "*    *", "*    *", "*    *", " *  * ", "  **  ", "      " }, 6));
			large.Add('V', new ViewDesignerAspectToken(new string[] { "*     *", "*     *", "*     *", " *   * ", " *   * ", " *   * ", "  * *  ", "  * *  ", "   *   ", "       " }, 7));
			large.Add('W', new ViewDesignerAspectToken(new string[] { "*     *", "*     *", "*     *", "*     *", "*     *", " * * * ", " * * * ", " * * * ", "  * *  ", "       " }, 7));
			large.Add('X', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", "*   *", " * * ", "  *  ", " * * ", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('Y', new ViewDesignerAspectToken(new string[] { "*   *", "*   *", "*   *", " * * ", "  *  ", "  *  ", "  *  ", "  *  ", "  *  ", "     " }, 5));
			large.Add('Z', new ViewDesignerAspectToken(new string[] { "*****", "    *", "   * ", "  *  ", "  *  ", " *   ", " *   ", "*    ", "*****", "     " }, 5));
			// Lowercase letters without an ascender start at the fourth row, which leaves three
			// blank rows above the x-height.
			large.Add('a', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " *** ", "*   *", " ****", "*   *", "*  **", " ** *", "     " }, 5));
			large.Add('b', new ViewDesignerAspectToken(new string[] { "     ", "*    ", "*    ", "* ** ", "**  *", "*   *", "*   *", "**  *", "* ** ", "     " }, 5));
			large.Add('c', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " *** ", "*   *", "*    ", "*    ", "*   *", " *** ", "     " }, 5));
			large.Add('d', new ViewDesignerAspectToken(new string[] { "     ", "    *", "    *", " ** *", "*  **", "*   *", "*   *", "*  **", " ** *", "     " }, 5));
			large.Add('e', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " *** ", "*   *", "*****", "*    ", "*   *", " *** ", "     " }, 5));
			large.Add('f', new ViewDesignerAspectToken(new string[] { "    ", "  **", " *  ", "*** ", " *  ", " *  ", " *  ", " *  ", " *  ", "    " }, 4));
			// The tail of 'g' takes row ten as "**** ", so nothing may be drawn below this glyph
			// in the same cell.
			large.Add('g', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " ** *", "*  **", "*   *", "*  **", " ** *", "    *", "**** " }, 5));
			large.Add('h', new ViewDesignerAspectToken(new string[] { "     ", "*    ", "*    ", "* ** ", "**  *", "*   *", "*   *", "*   *", "*   *", "     " }, 5));
			// Width 1. The top row is blank, the dot is in the second row, and the stem runs from
			// the fourth row to the ninth.
			large.Add('i', new ViewDesignerAspectToken(new string[] { " ", "*", " ", "*", "*", "*", "*", "*", "*", " " }, 1));
			large.Add('j', new ViewDesignerAspectToken(new string[] { "  ", " *", "  ", " *", " *", " *", " *", " *", " *", "* " }, 2));
			large.Add('k', new ViewDesignerAspectToken(new string[] { "     ", "*    ", "*    ", "*   *", "*  * ", "* *  ", "***  ", "*  * ", "*   *", "     " }, 5));
			large.Add('l', new ViewDesignerAspectToken(new string[] { " ", "*", "*", "*", "*", "*", "*", "*", "*", " " }, 1));
			large.Add('m', new ViewDesignerAspectToken(new string[] { "       ", "       ", "       ", "*** ** ", "*  *  *", "*  *  *", "*  *  *", "*  *  *", "*  *  *", "       " }, 7));
			large.Add('n', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "* ** ", "**  *", "*   *", "*   *", "*   *", "*   *", "     " }, 5));
			large.Add('o', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " *** ", "*   *", "*   *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('p', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "* ** ", "**  *", "*   *", "**  *", "* ** ", "*    ", "*    " }, 5));
			large.Add('q', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " ** *", "*  **", "*   *", "*  **", " ** *", "    *", "    *" }, 5));
			large.Add('r', new ViewDesignerAspectToken(new string[] { "   ", "   ", "   ", "* *", "** ", "*  ", "*  ", "*  ", "*  ", "   " }, 3));
			large.Add('s', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", " *** ", "*   *", " **  ", "   * ", "*   *", " *** ", "     " }, 5));
			large.Add('t', new ViewDesignerAspectToken(new string[] { "   ", " * ", " * ", "***", " * ", " * ", " * ", " * ", "  *", "   " }, 3));
			large.Add('u', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "*   *", "*   *", "*   *", "*   *", "*  **", " ** *", "     " }, 5));
			large.Add('v', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "*   *", "*   *", " * * ", " * * ", " * * ", "  *  ", "     " }, 5));
			large.Add('w', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "*   *", "* * *", "* * *", "* * *", " * * ", " * * ", "     " }, 5));
			large.Add('x', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "*   *", " * * ", "  *  ", "  *  ", " * * ", "*   *", "     " }, 5));
			large.Add('y', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "*   *", "*   *", " * * ", " * * ", "  *  ", "  *  ", " **  " }, 5));
			large.Add('z', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "*****", "   * ", "  *  ", " *   ", "*    ", "*****", "     " }, 5));
			large.Add('0', new ViewDesignerAspectToken(new string[] { " *** ", "*  **", "*  **", "* * *", "* * *", "* * *", "**  *", "**  *", " *** ", "     " }, 5));
			large.Add('1', new ViewDesignerAspectToken(new string[] { "   * ", "  ** ", " * * ", "   * ", "   * ", "   * ", "   * ", "   * ", "   * ", "     " }, 5));
			large.Add('2', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", "    *", "   * ", "  *  ", " *   ", "*    ", "*****", "     " }, 5));
			large.Add('3', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", "    *", "  ** ", "    *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('4', new ViewDesignerAspectToken(new string[] { "   * ", "  ** ", "  ** ", " * * ", " * * ", "*  * ", "*****", "   * ", "   * ", "     " }, 5));
			large.Add('5', new ViewDesignerAspectToken(new string[] { " ****", " *   ", "*    ", "**** ", "*   *", "    *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('6', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*    ", "* ** ", "**  *", "*   *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('7', new ViewDesignerAspectToken(new string[] { "*****", "    *", "   * ", "   * ", "  *  ", "  *  ", " *   ", " *   ", " *   ", "     " }, 5));
			large.Add('8', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", "*   *", " *** ", "*   *", "*   *", "*   *", " *** ", "     " }, 5));
			large.Add('9', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", "*   *", "*  **", " ** *", "    *", "*   *", " *** ", "     " }, 5));
			large.Add('(', new ViewDesignerAspectToken(new string[] { "  *", " * ", "*  ", "*  ", "*  ", "*  ", "*  ", " * ", "  *", "   " }, 3));
			large.Add(')', new ViewDesignerAspectToken(new string[] { "*  ", " * ", "  *", "  *", "  *", "  *", "  *", " * ", "*  ", "   " }, 3));
			large.Add('%', new ViewDesignerAspectToken(new string[] { "**  *", "** * ", "   * ", "   * ", "  *  ", "  *  ", " *   ", " * **", "*  **", "     " }, 5));
			large.Add('/', new ViewDesignerAspectToken(new string[] { "    *", "   * ", "   * ", "   * ", "  *  ", "  *  ", " *   ", " *   ", "*    ", "     " }, 5));
			large.Add('\\', new ViewDesignerAspectToken(new string[] { "*    ", " *   ", " *   ", " *   ", "  *  ", "  *  ", "   * ", "   * ", "    *", "     " }, 5));
			// The period is a 2 by 2 block on rows eight and nine. The comma adds a tail in row
			// ten.
			large.Add('.', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", "**", "  " }, 2));
			large.Add(',', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", " *", "* " }, 2));
			large.Add(':', new ViewDesignerAspectToken(new string[] { "  ", "**", "**", "  ", "  ", "**", "**", "  ", "  ", "  " }, 2));
			large.Add(';', new ViewDesignerAspectToken(new string[] { "  ", "**", "**", "  ", "  ", "**", " *", "* ", "  ", "  " }, 2));
			large.Add('[', new ViewDesignerAspectToken(new string[] { "***", "*  ", "*  ", "*  ", "*  ", "*  ", "*  ", "*  ", "***", "   " }, 3));
			large.Add(']', new ViewDesignerAspectToken(new string[] { "***", "  *", "  *", "  *", "  *", "  *", "  *", "  *", "***", "   " }, 3));
			large.Add('-', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "    ", "    ", "****", "    ", "    ", "    ", "    " }, 4));
			large.Add('+', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "  *  ", "  *  ", "*****", "  *  ", "  *  ", "     ", "     " }, 5));
			large.Add('>', new ViewDesignerAspectToken(new string[] { "     ", "     ", "*    ", " *** ", "    *", " *** ", "*    ", "     ", "     ", "     " }, 5));
			large.Add('<', new ViewDesignerAspectToken(new string[] { "     ", "     ", "    *", " *** ", "*    ", " *** ", "    *", "     ", "     ", "     " }, 5));
			// '*' sits in the top five rows, so it reads as a raised mark next to capitals.
			large.Add('*', new ViewDesignerAspectToken(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     ", "     ", "     ", "     ", "     " }, 5));
			large.Add('=', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "****", "    ", "    ", "****", "    ", "    ", "    " }, 4));
			large.Add('?', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", "    *", "   * ", "  *  ", "  *  ", "     ", "  *  ", "     " }, 5));
			large.Add('!', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*", "*", "*", " ", "*", " " }, 1));
			large.Add('\'', new ViewDesignerAspectToken(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			large.Add('`', new ViewDesignerAspectToken(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			large.Add('|', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*", "*", "*", "*", "*", "*" }, 1));
			large.Add('^', new ViewDesignerAspectToken(new string[] { "  *  ", " * * ", " * * ", " * * ", "*   *", "     ", "     ", "     ", "     ", "     " }, 5));
			large.Add('"', new ViewDesignerAspectToken(new string[] { "* *", "* *", "* *", "   ", "   ", "   ", "   ", "   ", "   ", "   " }, 3));
			large.Add('~', new ViewDesignerAspectToken(new string[] { "      ", "      ", "      ", "      ", " **  *", "*  ** ", "     ", "     ", "     ", "     " }, 6));
			large.Add('$', new ViewDesignerAspectToken(new string[] { " *** ", "* * *", "* *  ", "* *  ", " *** ", "  * *", "* * *", "* * *", " *** ", "  *  " }, 5));
			large.Add('@', new ViewDesignerAspectToken(new string[] { "  ***  ", " *   * ", "*  *  *", "* * * *", "* * * *", "* * * *", "* * * *", "*  *** ", " *    *", "  **** " }, 7));
			large.Add('{', new ViewDesignerAspectToken(new string[] { "  *", " * ", " * ", " * ", "*  ", " * ", " * ", " * ", "  *", "   " }, 3));
			large.Add('}', new ViewDesignerAspectToken(new string[] { "*  ", " * ", " * ", " * ", "  *", " * ", " * ", " * ", "*  ", "   " }, 3));
			large.Add('&', new ViewDesignerAspectToken(new string[] { " **  ", "*  * ", "*  * ", "* *  ", " *   ", "* * *", "*  * ", "*  * ", " ** *", "     " }, 5));
			large.Add('#', new ViewDesignerAspectToken(new string[] { "  * *", "  * *", " * * ", "*****", " * * ", "*****", " * * ", "* *  ", "* *  ", "     " }, 5));
			// The underscore is set only in the tenth row, below the baseline the letters sit on.
			large.Add('_', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "*****" }, 5));
			large.Add('\u00d8', new ViewDesignerAspectToken(new string[] { "    *", " *** ", "*  **", "* * *", "* * *", "* * *", "**  *", " *** ", "*    ", "     " }, 5));
			large.Add('\u2026', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			large.Add('\u2639', new ViewDesignerAspectToken(new string[] { "      ", "**  **", "**  **", "      ", "      ", " **** ", "*    *", "      ", "      ", "      " }, 6));
			large.Add('\u263a', new ViewDesignerAspectToken(new string[] { "      ", "**  **", "**  **", "      ", "      ", "*    *", " **** ", "      ", "      ", "      " }, 6));
			large.Add('\u2666', new ViewDesignerAspectToken(new string[] { "     ", "     ", "  *  ", " *** ", "*****", " *** ", "  *  ", "     ", "     ", "     " }, 5));
			// The fallback block is ten rows of "******", making 60 set cells. The trailing
			// integers are 2, 2, 2 for both large sets.
			uriHandle = new TemplateManagerAspectToken(large, new ViewDesignerAspectToken(new string[] { "******", "******", "******", "******", "******", "******", "******", "******", "******", "******" }, 6), 2, 2, 2);

			// The large bold set keeps ten rows but widens most letters to double strokes. Widths
			// here reach 8 for 'O', 'Q', 'R' and 'U', 9 for 'M', 'W' and 'w', and 10 for 'm'.
			Dictionary<char, ViewDesignerAspectToken> largeBold = new Dictionary<char, ViewDesignerAspectToken>();
			largeBold.Add('A', new ViewDesignerAspectToken(new string[] { "  **  ", " **** ", " **** ", " *  * ", "**  **", "******", "**  **", "**  **", "**  **", "      " }, 6));
			largeBold.Add('B', new ViewDesignerAspectToken(new string[] { "***** ", "**  **", "**  **", "**  **", "***** ", "**  **", "**  **", "**  **", "***** ", "      " }, 6));
			largeBold.Add('C', new ViewDesignerAspectToken(new string[] { "  ***  ", " ** ** ", "**   **", "**     ", "**     ", "**     ", "**   **", " ** ** ", "  ***  ", "       " }, 7));
			largeBold.Add('D', new ViewDesignerAspectToken(new string[] { "*****  ", "**  ** ", "**   **", "**   **", "**   **", "**   **", "**   **", "**  ** ", "*****  ", "       " }, 7));
			largeBold.Add('E', new ViewDesignerAspectToken(new string[] { "******", "**    ", "**    ", "**    ", "***** ", "**    ", "**    ", "**    ", "******", "      " }, 6));
			largeBold.Add('F', new ViewDesignerAspectToken(new string[] { "*****", "**   ", "**   ", "**   ", "**** ", "**   ", "**   ", "**   ", "**   ", "     " }, 5));
			largeBold.Add('G', new ViewDesignerAspectToken(new string[] { "  ***  ", " ** ** ", "**   **", "**     ", "**     ", "**  ***", "**   **", " **  **", "  **** ", "       " }, 7));
			largeBold.Add('H', new ViewDesignerAspectToken(new string[] { "**   **", "**   **", "**   **", "**   **", "*******", "**   **", "**   **", "**   **", "**   **", "       " }, 7));
			largeBold.Add('I', new ViewDesignerAspectToken(new string[] { "****", " ** ", " ** ", " ** ", " ** ", " ** ", " ** ", " ** ", "****", "    " }, 4));
			largeBold.Add('J', new ViewDesignerAspectToken(new string[] { "    **", "    **", "    **", "    **", "    **", "    **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('K', new ViewDesignerAspectToken(new string[] { "**  ** ", "**  ** ", "** **  ", "****   ", "****   ", "** **  ", "**  ** ", "**   **", "**   **", "       " }, 7));
			largeBold.Add('L', new ViewDesignerAspectToken(new string[] { "**   ", "**   ", "**   ", "**   ", "**   ", "**   ", "**   ", "**   ", "*****", "     " }, 5));
			largeBold.Add('M', new ViewDesignerAspectToken(new string[] { "**     **", "***   ***", "***   ***", "**** ****", "** * * **", "** *** **", "**  *  **", "**  *  **", "**  *  **", "         " }, 9));
			largeBold.Add('N', new ViewDesignerAspectToken(new string[] { "***  **", "**** **", "**** **", "** ****", "**  ***", "**  ***", "**   **", "**   **", "**   **", "       " }, 7));
			largeBold.Add('O', new ViewDesignerAspectToken(new string[] { "  ****  ", " **  ** ", "**    **", "**    **", "**    **", "**    **", "**    **", " **  ** ", "  ****  ", "        " }, 8));
			largeBold.Add('P', new ViewDesignerAspectToken(new string[] { "****** ", "**   **", "**   **", "**   **", "****** ", "**     ", "**     ", "**     ", "**     ", "       " }, 7));
			largeBold.Add('Q', new ViewDesignerAspectToken(new string[] { "  ****  ", " **  ** ", "**    **", "**    **", "**    **", "** ** **", "**  * **", " **  ** ", "  *** **", "        " }, 8));
			largeBold.Add('R', new ViewDesignerAspectToken(new string[] { "******  ", "**   ** ", "**   ** ", "**   ** ", "******  ", "**  **  ", "**   ** ", "**   ** ", "**    **", "        " }, 8));
			largeBold.Add('S', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**    ", "**    ", " **** ", "    **", "    **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('T', new ViewDesignerAspectToken(new string[] { "******", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "      " }, 6));
			largeBold.Add('U', new ViewDesignerAspectToken(new string[] { "**    **", "**    **", "**    **", "**    **", "**    **", "**    **", "**    **", " **  ** ", "  ****  ", "        " }, 8));
			largeBold.Add('V', new ViewDesignerAspectToken(new string[] { "*    *", "*    *", "**  **", "**  **", "**  **", " **** ", " **** ", " **** ", "  **  ", "      " }, 6));
			largeBold.Add('W', new ViewDesignerAspectToken(new string[] { "**  *  **", "**  *  **", "**  *  **", "**  *  **", "** *** **", "**** ****", " **   ** ", " **   ** ", " **   ** ", "         " }, 9));
			largeBold.Add('X', new ViewDesignerAspectToken(new string[] { "*    *", "**  **", " **** ", " **** ", "  **  ", " **** ", " **** ", "**  **", "*    *", "      " }, 6));
			largeBold.Add('Y', new ViewDesignerAspectToken(new string[] { "*    *", "**  **", "**  **", " **** ", "  **  ", "  **  ", "  **  ", "  **  ", "  **  ", "      " }, 6));
			largeBold.Add('Z', new ViewDesignerAspectToken(new string[] { "*****", "   **", "   * ", "  ** ", " **  ", " **  ", "**   ", "**   ", "*****", "     " }, 5));
			// Bold lowercase starts one row higher than regular large lowercase, with only two
			// blank rows above the x-height.
			largeBold.Add('a', new ViewDesignerAspectToken(new string[] { "      ", "      ", " **** ", "**  **", "    **", " *****", "**  **", "**  **", " *****", "      " }, 6));
			largeBold.Add('b', new ViewDesignerAspectToken(new string[] { "**    ", "**    ", "***** ", "**  **", "**  **", "**  **", "**  **", "**  **", "***** ", "      " }, 6));
			largeBold.Add('c', new ViewDesignerAspectToken(new string[] { "     ", "     ", " *** ", "** **", "**   ", "**   ", "**   ", "** **", " *** ", "     " }, 5));
			largeBold.Add('d', new ViewDesignerAspectToken(new string[] { "    **", "    **", " *****", "**  **", "**  **", "**  **", "**  **", "**  **", " *****", "      " }, 6));
			largeBold.Add('e', new ViewDesignerAspectToken(new string[] { "      ", "      ", " **** ", "**  **", "**  **", "******", "**    ", "**  **", " **** ", "      " }, 6));
			largeBold.Add('f', new ViewDesignerAspectToken(new string[] { "  **", " ** ", "****", " ** ", " ** ", " ** ", " ** ", " ** ", " ** ", "    " }, 4));
			largeBold.Add('g', new ViewDesignerAspectToken(new string[] { "      ", "      ", " *****", "**  **", "**  **", "**  **", "**  **", "  ****", "**  **", " **** " }, 6));
			largeBold.Add('h', new ViewDesignerAspectToken(new string[] { "**    ", "**    ", "***** ", "**  **", "**  **", "**  **", "**  **", "**  **", "**  **", "      " }, 6));
			largeBold.Add('i', new ViewDesignerAspectToken(new string[] { "**", "  ", "**", "**", "**", "**", "**", "**", "**", "  " }, 2));
			largeBold.Add('j', new ViewDesignerAspectToken(new string[] { " **", "   ", " **", " **", " **", " **", " **", " **", " **", "** " }, 3));
			largeBold.Add('k', new ViewDesignerAspectToken(new string[] { "**    ", "**    ", "**  **", "** ** ", "****  ", "****  ", "** ** ", "** ** ", "**  **", "      " }, 6));
			largeBold.Add('l', new ViewDesignerAspectToken(new string[] { "**", "**", "**", "**", "**", "**", "**", "**", "**", "  " }, 2));
			// Width 10 is the widest glyph in all five sets. A line of these uses columns fastest
			// of any glyph.
			largeBold.Add('m', new ViewDesignerAspectToken(new string[] { "          ", "          ", "***** *** ", "*** *** **", "**  **  **", "**  **  **", "**  **  **", "**  **  **", "**  **  **", "          " }, 10));
			largeBold.Add('n', new ViewDesignerAspectToken(new string[] { "      ", "      ", "***** ", "**  **", "**  **", "**  **", "**  **", "**  **", "**  **", "      " }, 6));
			largeBold.Add('o', new ViewDesignerAspectToken(new string[] { "      ", "      ", " **** ", "**  **", "**  **", "**  **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('p', new ViewDesignerAspectToken(new string[] { "      ", "      ", "***** ", "**  **", "**  **", "**  **", "**  **", "***** ", "**    ", "**    " }, 6));
			largeBold.Add('q', new ViewDesignerAspectToken(new string[] { "      ", "      ", " *****", "**  **", "**  **", "**  **", "**  **", " *****", "    **", "    **" }, 6));
			largeBold.Add('r', new ViewDesignerAspectToken(new string[] { "    ", "    ", "****", "**  ", "**  ", "**  ", "**  ", "**  ", "**  ", "    " }, 4));
			largeBold.Add('s', new ViewDesignerAspectToken(new string[] { "     ", "     ", " *** ", "** **", "**   ", " *** ", "   **", "** **", " *** ", "     " }, 5));
			largeBold.Add('t', new ViewDesignerAspectToken(new string[] { " ** ", " ** ", "****", " ** ", " ** ", " ** ", " ** ", " ** ", "  **", "    " }, 4));
			largeBold.Add('u', new ViewDesignerAspectToken(new string[] { "      ", "      ", "**  **", "**  **", "**  **", "**  **", "**  **", "**  **", " *****", "      " }, 6));
			largeBold.Add('v', new ViewDesignerAspectToken(new string[] { "      ", "      ", "**  **", "**  **", " *  * ", " **** ", " **** ", " **** ", "  **  ", "      " }, 6));
			largeBold.Add('w', new ViewDesignerAspectToken(new string[] { "         ", "         ", "**  *  **", "**  *  **", " ** * ** ", " ******* ", " ******* ", "  ** **  ", "  ** **  ", "         " }, 9));
			largeBold.Add('x', new ViewDesignerAspectToken(new string[] { "      ", "      ", "**  **", " **** ", " **** ", "  **  ", " **** ", " **** ", "**  **", "      " }, 6));
			largeBold.Add('y', new ViewDesignerAspectToken(new string[] { "      ", "      ", "**  **", "**  **", " **** ", " **** ", "  **  ", "  **  ", "  **  ", "***   " }, 6));
			largeBold.Add('z', new ViewDesignerAspectToken(new string[] { "     ", "     ", "*****", "   **", "  ** ", " **  ", " **  ", "**   ", "*****", "     " }, 5));
			largeBold.Add('0', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**  **", "** ***", "** ***", "*** **", "*** **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('1', new ViewDesignerAspectToken(new string[] { "   ** ", "  *** ", " **** ", "   ** ", "   ** ", "   ** ", "   ** ", "   ** ", "   ** ", "      " }, 6));
			largeBold.Add('2', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**  **", "    **", "   ** ", "  **  ", " **   ", "**    ", "******", "      " }, 6));
			largeBold.Add('3', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**  **", "    **", "  *** ", "    **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('4', new ViewDesignerAspectToken(new string[] { "   ** ", "  *** ", "  *** ", " **** ", " **** ", "** ** ", "******", "   ** ", "   ** ", "      " }, 6));
			largeBold.Add('5', new ViewDesignerAspectToken(new string[] { " *****", " **   ", "**    ", "***** ", "**  **", "    **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('6', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**    ", "***** ", "**  **", "**  **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('7', new ViewDesignerAspectToken(new string[] { "******", "    **", "   ** ", "   ** ", "  **  ", "  **  ", "  **  ", " **   ", " **   ", "      " }, 6));
			largeBold.Add('8', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**  **", "**  **", " **** ", "**  **", "**  **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('9', new ViewDesignerAspectToken(new string[] { " **** ", "**  **", "**  **", "**  **", "**  **", " *****", "    **", "**  **", " **** ", "      " }, 6));
			largeBold.Add('(', new ViewDesignerAspectToken(new string[] { "  **", " ** ", "**  ", "**  ", "**  ", "**  ", "**  ", " ** ", "  **", "    " }, 4));
			largeBold.Add(')', new ViewDesignerAspectToken(new string[] { "**  ", " ** ", "  **", "  **", "  **", "  **", "  **", " ** ", "**  ", "    " }, 4));
			largeBold.Add('%', new ViewDesignerAspectToken(new string[] { "**  *", "** **", "   **", "  ** ", "  ** ", " **  ", "**   ", "** **", "*  **", "     " }, 5));
			largeBold.Add('/', new ViewDesignerAspectToken(new string[] { "    *", "   **", "   **", "  ** ", "  ** ", " **  ", "**   ", "**   ", "*    ", "     " }, 5));
			largeBold.Add('\\', new ViewDesignerAspectToken(new string[] { "*    ", "**   ", "**   ", " **  ", " **  ", "  ** ", "   **", "   **", "    *", "     " }, 5));
			largeBold.Add('.', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", "**", "  " }, 2));
			largeBold.Add(',', new ViewDesignerAspectToken(new string[] { "  ", "  ", "  ", "  ", "  ", "  ", "  ", "**", " *", "* " }, 2));
			largeBold.Add(':', new ViewDesignerAspectToken(new string[] { "  ", "**", "**", "  ", "  ", "**", "**", "  ", "  ", "  " }, 2));
			largeBold.Add(';', new ViewDesignerAspectToken(new string[] { "  ", "**", "**", "  ", "  ", "**", " *", "* ", "  ", "  " }, 2));
			largeBold.Add('[', new ViewDesignerAspectToken(new string[] { "****", "**  ", "**  ", "**  ", "**  ", "**  ", "**  ", "**  ", "****", "    " }, 4));
			largeBold.Add(']', new ViewDesignerAspectToken(new string[] { "****", "  **", "  **", "  **", "  **", "  **", "  **", "  **", "****", "    " }, 4));
			largeBold.Add('-', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "    ", "    ", "****", "    ", "    ", "    ", "    " }, 4));
			largeBold.Add('+', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "  *  ", "  *  ", "*****", "  *  ", "  *  ", "     ", "     " }, 5));
			largeBold.Add('>', new ViewDesignerAspectToken(new string[] { "     ", "     ", "*    ", " **  ", "   **", "   **", " **  ", "*    ", "     ", "     " }, 5));
			largeBold.Add('<', new ViewDesignerAspectToken(new string[] { "     ", "     ", "    *", "  ** ", "**   ", "**   ", "  ** ", "    *", "     ", "     " }, 5));
			largeBold.Add('*', new ViewDesignerAspectToken(new string[] { "  *  ", "* * *", " *** ", "* * *", "  *  ", "     ", "     ", "     ", "     ", "     " }, 5));
			largeBold.Add('=', new ViewDesignerAspectToken(new string[] { "    ", "    ", "    ", "****", "    ", "    ", "****", "    ", "    ", "    " }, 4));
			largeBold.Add('?', new ViewDesignerAspectToken(new string[] { " *** ", "*   *", "*   *", "    *", "   * ", "  *  ", "  *  ", "     ", "  *  ", "     " }, 5));
			largeBold.Add('!', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*", "*", "*", " ", "*", " " }, 1));
			largeBold.Add('\'', new ViewDesignerAspectToken(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			largeBold.Add('`', new ViewDesignerAspectToken(new string[] { "*", "*", "*", " ", " ", " ", " ", " ", " ", " " }, 1));
			largeBold.Add('|', new ViewDesignerAspectToken(new string[] { "*", "*", "*", "*", "*", "*", "*", "*", "*", "*" }, 1));
			largeBold.Add('^', new ViewDesignerAspectToken(new string[] { "  *  ", " * * ", " * * ", " * * ", "*   *", "     ", "     ", "     ", "     ", "     " }, 5));
			largeBold.Add('"', new ViewDesignerAspectToken(new string[] { "* *", "* *", "* *", "   ", "   ", "   ", "   ", "   ", "   ", "   " }, 3));
			largeBold.Add('~', new ViewDesignerAspectToken(new string[] { "      ", "      ", "      ", "      ", " **  *", "*  ** ", "     ", "     ", "     ", "     " }, 6));
			largeBold.Add('$', new ViewDesignerAspectToken(new string[] { " *** ", "* * *", "* *  ", "* *  ", " *** ", "  * *", "* * *", "* * *", " *** ", "  *  " }, 5));
			largeBold.Add('@', new ViewDesignerAspectToken(new string[] { "  ***  ", " *   * ", "*  *  *", "* * * *", "* * * *", "* * * *", "* * * *", "*  *** ", " *    *", "  **** " }, 7));
			largeBold.Add('{', new ViewDesignerAspectToken(new string[] { "  *", " * ", " * ", " * ", "*  ", " * ", " * ", " * ", "  *", "   " }, 3));
			largeBold.Add('}', new ViewDesignerAspectToken(new string[] { "*  ", " * ", " * ", " * ", "  *", " * ", " * ", " * ", "*  ", "   " }, 3));
			largeBold.Add('&', new ViewDesignerAspectToken(new string[] { " **  ", "*  * ", "*  * ", "* *  ", " *   ", "* * *", "*  * ", "*  * ", " ** *", "     " }, 5));
			largeBold.Add('#', new ViewDesignerAspectToken(new string[] { "  * *", "  * *", " * * ", "*****", " * * ", "*****", " * * ", "* *  ", "* *  ", "     " }, 5));
			largeBold.Add('_', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "*****" }, 5));
			// The bold O with stroke is width 6, against 5 in the regular large set.
			largeBold.Add('\u00d8', new ViewDesignerAspectToken(new string[] { "    **", " **** ", "** ***", "******", "******", "******", "*** **", " **** ", "**    ", "      " }, 6));
			largeBold.Add('\u2026', new ViewDesignerAspectToken(new string[] { "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "     ", "* * *" }, 5));
			largeBold.Add('\u2639', new ViewDesignerAspectToken(new string[] { "      ", "**  **", "**  **", "      ", "      ", " **** ", "*    *", "      ", "      ", "      " }, 6));
			largeBold.Add('\u263a', new ViewDesignerAspectToken(new string[] { "      ", "**  **", "**  **", "      ", "      ", "*    *", " **** ", "      ", "      ", "      " }, 6));
			// The diamond grows to 7 columns and seven rows here, against 5 by 5 in the regular
			// large set.
			largeBold.Add('\u2666', new ViewDesignerAspectToken(new string[] { "       ", "   *   ", "  ***  ", " ***** ", "*******", " ***** ", "  ***  ", "   *   ", "       ", "       " }, 7));
			// The fallback is the same 6 by 10 block as uriHandle, so unknown characters look the
			// same in both large sets.
			pathCache = new TemplateManagerAspectToken(largeBold, new ViewDesignerAspectToken(new string[] { "******", "******", "******", "******", "******", "******", "******", "******", "******", "******" }, 6), 2, 2, 2);
		}
	}
}
