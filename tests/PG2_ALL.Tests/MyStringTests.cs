/*
 * Checks the MyString helpers, which count and cut by code page 950 bytes. Each Chinese character
 * used here takes two bytes and each ASCII letter one, so "中文ab" is 6 bytes long. Also checks that
 * SetCpcIp refuses an octet over 255 and a name.
 */
using System.Text;
using ObvoRo;
using Xunit;
using S = ObvoRo.WelreLix.MyString;

namespace PG2_ALL.Tests
{
    public class MyStringTests
    {
        [Fact]
        public void CutsAndCountsCodePage950Bytes()
        {
            Assert.Equal(6, S.Length("中文ab"));
            // Start is counted from 1, so bytes 3..5 are 文 and a.
            Assert.Equal("文a", S.SubString("中文ab", 3, 3));
            Assert.Equal("中文", S.CutRight("中文ab", 2));
            Assert.Equal("文ab", S.CutLeft("中文ab", 2));
            // Asking for more bytes than there are gives an empty cut or the whole string, not an
            // exception.
            Assert.Equal("", S.CutLeft("ab", 3));
            Assert.Equal("ab", S.Right("ab", 5));
            Assert.Equal("", S.SubString("ab", 3, 1));
        }

        [Fact]
        public void LeftAndRightCutATwoByteCharacter()
        {
            // A count that ends inside a two-byte character does not give that whole character.
            // Left(3) stops at 中, and Right(3) is three bytes ending in b, but not 文ab.
            Assert.Equal("中", S.Left("中文ab", 3));
            Assert.Equal(3, Encoding.GetEncoding(950).GetBytes(S.Right("中文ab", 3)).Length);
            Assert.EndsWith("b", S.Right("中文ab", 3));
            Assert.NotEqual("文ab", S.Right("中文ab", 3));
        }

        [Fact]
        public void StrSegSplitsTheLastPieceOffWhenThereAreMoreThanTwo()
        {
            Assert.Equal(4, S.StrSegCount("a.b.c.d", '.'));
            // With more than two pieces, index 1 is all but the last piece and index 2 is the
            // last; with the flag set, index 3 is the plain third piece.
            Assert.Equal("a.b.c", S.StrSeg("a.b.c.d", '.', 1));
            Assert.Equal("d", S.StrSeg("a.b.c.d", '.', 2));
            Assert.Equal("c", S.StrSeg("a.b.c.d", '.', 3, true));
            Assert.Equal("b", S.StrSeg("a.b", '.', 2));
            Assert.Equal("", S.StrSeg("a.b", '.', 3));
        }

        [Fact]
        public void RepeatsConvertsAndMatches()
        {
            Assert.Equal("ababab", S.RepeatStr("ab", 3));
            Assert.Equal(new byte[] { 65, 66 }, S.ToASCIIByteArray("AB"));
            Assert.Equal("AB", S.FromASCIIByteArray(new byte[] { 65, 66 }));
            Assert.Equal("中", S.FromUnicodeByteArray(S.ToUnicodedByteArray("中")));
            Assert.Equal("AB", S.FromDefultCodeByteArray(new byte[] { 65, 66 }));
            Assert.True(S.IsLike("^R[0-9]+$", "R12"));
            Assert.False(S.IsLike("^R[0-9]+$", "R1x"));
        }

        [Fact]
        public void SetCpcIpTakesOnlyAValidAddress()
        {
            WelreLix lix = new WelreLix();
            Assert.True(lix.SetCpcIp("127.0.0.5"));
            Assert.False(lix.SetCpcIp("127.0.0.500"));
            Assert.False(lix.SetCpcIp("cpc"));
        }
    }
}
