/*
 * Tests the text-scanning helpers, which mark the end of the text with -1 or '\0', along with
 * splitting, number parsing and formatting, prefix and suffix matching, setting references and
 * comment stripping.
 */
namespace Game.Tests
{
	using Xunit;

	public class HelpersTextTests
	{
		[Fact]
		public void TokensStopAtTheLineEndAndDropQuotes()
		{
			string s = "Item \"Start Game\"  42\nnext line";
			int pos = 0;
			Assert.Equal("Item", Helpers.ReadToken(s, ref pos));
			Assert.Equal("Start Game", Helpers.ReadToken(s, ref pos));
			Assert.Equal("42", Helpers.ReadToken(s, ref pos, true, false));
			// The empty token after 42 shows that reading stops at the line end, with pos left on
			// the '\n'.
			Assert.Equal("", Helpers.ReadToken(s, ref pos));
			Assert.Equal(s.IndexOf('\n'), pos);
			pos = 0;
			// ReadKeyword returns the token lowercased.
			Assert.Equal("item", Helpers.ReadKeyword(s, ref pos));
			pos = 4;
			// Starting on the blank at index 4 with this flag false gives an empty token.
			Assert.Equal("", Helpers.ReadToken(s, ref pos, false));
			pos = -1;
			// A position of -1, the end marker, yields an empty token.
			Assert.Equal("", Helpers.ReadToken(s, ref pos));
		}

		[Fact]
		public void LinesBlanksAndCharactersUseMinusOneAsTheEnd()
		{
			string s = "a b\nc  \nd";
			// NextLine returns the index just after the '\n', which is 4 here, and -1 when no
			// newline follows.
			Assert.Equal(4, Helpers.NextLine(s, 0));
			Assert.Equal(-1, Helpers.NextLine(s, 8));
			Assert.Equal(-1, Helpers.NextLine(s, -1));
			Assert.Equal(2, Helpers.SkipBlanks(s, 1));
			// Only blanks remain from index 1 on, so the result is -1.
			Assert.Equal(-1, Helpers.SkipBlanks("x  ", 1));
			Assert.Equal('\0', Helpers.CharAt(s, 99));
			Assert.Equal('\0', Helpers.CharAt(s, -1));
			int pos = 0;
			// Reading stops before '!' and the trailing blanks are left off the result, while pos
			// is left on the '!'.
			Assert.Equal("x + 1", Helpers.ReadUntil("x + 1  !OnEnter", ref pos, true, '!'));
			Assert.Equal('!', Helpers.CharAt("x + 1  !OnEnter", pos));
		}

		[Fact]
		public void SplitTrimsAndDropsEmptyParts()
		{
			// Each part is trimmed and the empty part between ",," is dropped, but inner spaces
			// stay.
			Assert.Equal(new[] { "a", "b 0.5", "c . 2" }, Helpers.SplitTrimmed("a, b 0.5,, c . 2", ','));
			Assert.Equal(new[] { "Sec", "Key" }, Helpers.SplitTrimmed("Sec/Key", '/'));
			// The '\r' before each '\n' is removed by the trimming.
			Assert.Equal(new[] { "x.menu", "y.menu" }, Helpers.SplitTrimmed("x.menu\r\ny.menu\n", new[] { '\n' }));
		}

		[Fact]
		public void NumbersParseAndFormat()
		{
			Assert.Equal(-3, Helpers.ParseLeadingInt("-3"));
			// Parsing reads an optional minus and then digits up to the first non-digit, so "3-5"
			// gives 3, and starting at index 2 gives 5.
			Assert.Equal(3, Helpers.ParseLeadingInt("3-5"));
			Assert.Equal(5, Helpers.ParseLeadingInt("3-5", 2));
			Assert.Equal(0, Helpers.ParseLeadingInt(""));
			Assert.True(Helpers.TryParseHex("0xFF", out uint u) && u == 255);
			// Hex is accepted with or without "0x", and a value above int's range still fits in
			// the uint.
			Assert.True(Helpers.TryParseHex("80FF0000", out u) && u == 0x80FF0000);
			Assert.False(Helpers.TryParseHex("zz", out u));
			Assert.Equal("0.5", Helpers.FormatNumber(0.5f));
			Assert.Equal("3", Helpers.FormatNumber(3));
			// 12500 is grouped with a comma, and the suffix is appended as given.
			Assert.Equal("12,500 $", Helpers.FormatAmount(12500, " $"));
		}

		[Fact]
		public void PrefixesSuffixesAndPaths()
		{
			Assert.True(Helpers.StartsWithIgnoreCase("#Alternate 2", "#alternate"));
			Assert.False(Helpers.MatchesAt("TooDCex", "TooDc"));
			Assert.True(Helpers.MatchesAt("ab\"$ $x\"", "\"$ $", 2));
			Assert.True(Helpers.EndsWithExact("Music_Loop", "Loop"));
			// A leading /Section/Key becomes {Section.Key}, while 10/2 is left alone as a
			// division.
			Assert.Equal("{Video.Quality}*2", Helpers.RewriteSettingReferences("/Video/Quality*2"));
			Assert.Equal("10/2", Helpers.RewriteSettingReferences("10/2"));
			// Line and block comments, blank lines, indentation, '\r' and the final newline are
			// all removed, while the "//" inside the quoted URL is kept.
			Assert.Equal("Item A\n{\nUrl \"http://x\"", Helpers.CleanText("  Item A // note\r\n\r\n{\n/* a\nb */Url \"http://x\"\n"));
		}
	}
}
