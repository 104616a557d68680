using Database;
using Xunit;

namespace FWLoader.Tests
{
    /// <summary>WOSN_DB.Process_Serial_Number: which serial numbers are ASD boards, and how they are normalised.</summary>
    public class SerialNumberRulesTests
    {
        [Theory]
        [InlineData("S2107A00001", true, "2107A00001")]   // 11 characters: the leading S is dropped
        [InlineData("X2107A00001", false, "X2107A00001")] // 11 characters without the S
        [InlineData("2107000001", true, "2107A00001")]    // a 0 in the fifth place becomes A
        [InlineData("2107a00001", true, "2107a00001")]
        [InlineData("2107B00001", false, "2107B00001")]
        [InlineData("2107", false, "2107")]               // too short to have a fifth place
        [InlineData("", false, "")]
        public void Process_Serial_Number_accepts_an_A_in_the_fifth_place(string serial, bool asd, string normalised)
        {
            Assert.Equal(asd, new WOSN_DB().Process_Serial_Number(ref serial));
            Assert.Equal(normalised, serial);
        }
    }
}
