/*
 * Checks the XML text conversion in Utils. Each data type token must turn a value into the
 * expected string and read that string back into an equal value. Null and empty text must map onto
 * each other, and malformed text must raise a format error when read.
 */
using Silver.Core;

namespace Silver.BusinessControllers.Tests.Core
{
    public class UtilsTests
    {
        /// <summary>
        /// Each row holds a value, its data type token and the exact text. One row drives both
        /// directions, so the text must be exactly what decoding turns back into the value. For the
        /// binary row, Assert.Equal compares the byte arrays element by element.
        /// </summary>
        public static IEnumerable<object[]> Values()
        {
            yield return new object[] { Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), "guid", "0f8fad5b-d9cb-469f-a165-70867728950e" };
            yield return new object[] { "a < b & c", "string", "a < b & c" };
            yield return new object[] { new DateTime(2024, 2, 29), "date", "2024-02-29" };
            yield return new object[] { new DateTime(2024, 2, 29, 13, 5, 9, 120), "datetime", "2024-02-29T13:05:09.120" };
            yield return new object[] { 42, "int", "42" };
            yield return new object[] { true, "boolean", "true" };
            yield return new object[] { new byte[] { 1, 2, 255 }, "binary", "AQL/" };
        }

        [Theory]
        [MemberData(nameof(Values))]
        public void EachTokenEncodesAndDecodesBothWays(object value, string dataType, string text)
        {
            Assert.Equal(text, Utils.XmlEncode(value, dataType));
            Assert.Equal(value, Utils.XmlDecode(text, dataType));
        }

        [Fact]
        public void NullIsEmptyTextAndEmptyTextIsNull()
        {
            Assert.Equal("", Utils.XmlEncode(null, "guid"));
            Assert.Null(Utils.XmlDecode("", "int"));
        }

        [Theory]
        [InlineData("abc", "int")]
        [InlineData("not-a-guid", "guid")]
        [InlineData("yes", "boolean")]
        [InlineData("2024-13-45", "date")]
        public void BadTextFailsToDecode(string text, string dataType)
        {
            Assert.ThrowsAny<FormatException>(() => Utils.XmlDecode(text, dataType));
        }
    }
}
