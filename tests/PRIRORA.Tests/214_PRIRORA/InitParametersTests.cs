using System;
using System.Text;
using PRIRORA.TalbeVik;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class InitParametersTests
    {
        [Fact]
        public void StoredParameterReadsBackUnderItsType()
        {
            var parameters = new InitParameters();
            parameters.AddParameter("port", 2323);
            Assert.True(parameters.TryGetParameter("port", out int port));
            Assert.Equal(2323, port);
        }

        [Fact]
        public void MissingParameterIsFalseAndWrongTypeThrows()
        {
            var parameters = new InitParameters();
            parameters.AddParameter("name", "console");
            Assert.False(parameters.TryGetParameter("other", out string _));
            Assert.Throws<InvalidCastException>(() => parameters.TryGetParameter("name", out object _));
        }

        [Fact]
        public void PrintListsNameTypeAndValue()
        {
            var parameters = new InitParameters();
            parameters.AddParameter("rate", 48000);
            var sb = new StringBuilder();
            parameters.Print(sb);
            Assert.Equal("rate: (System.Int32) 48000" + Environment.NewLine, sb.ToString());
        }
    }
}
