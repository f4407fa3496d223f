/*
 * Checks three helpers: joining any sequence with a separator, joining numbers zero-padded to a
 * minimum width, and parsing version text so that unreadable input falls back to 0.0 instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;
using ZalvaNex;

namespace ZalvaNex.Tests.Base
{
    public class StringExtensionsTests
    {
        [Fact]
        public void ToSplitStringJoinsItems()
        {
            Assert.Equal("1,2,3", new List<int> { 1, 2, 3 }.ToSplitString(","));
            Assert.Equal("万位、千位", new[] { "万位", "千位" }.ToSplitString("、"));
            // The cast to the non-generic IList checks that untyped collections join the same way
            // as typed ones.
            Assert.Equal("a b", ((IList)new ArrayList { "a", "b" }).ToSplitString(" "));
            // With no separator argument the items are joined with nothing between them, so bytes
            // 1, 2, 3 give "123".
            Assert.Equal("123", new byte[] { 1, 2, 3 }.ToSplitString());
            // An empty sequence yields an empty string rather than throwing.
            Assert.Equal("", new List<int>().ToSplitString(","));
        }

        [Fact]
        public void ToSplitNumberStringPadsToWidth()
        {
            Assert.Equal("01 05 11", new List<byte> { 1, 5, 11 }.ToSplitNumberString(2, " "));
            Assert.Equal("1,5", new[] { 1, 5 }.ToSplitNumberString(1, ","));
            // Floats are padded as whole numbers: 3 becomes "003", and 120 already fills the
            // width, so it is unchanged.
            Assert.Equal("003-120", new[] { 3f, 120f }.ToSplitNumberString(3, "-"));
        }

        [Fact]
        public void GetVersionParsesLeniently()
        {
            Assert.Equal(new Version(1, 2, 3), "1.2.3".GetVersion());
            Assert.Equal(new Version(0, 0), "0".GetVersion());
            Assert.Equal(new Version(0, 0), "".GetVersion());
            Assert.Equal(new Version(0, 0), "abc".GetVersion());
            // A bare "2" is accepted as a version and ranks above 1.9.9.
            Assert.True("2".GetVersion() > "1.9.9".GetVersion());
        }
    }
}
