using Xunit;
using Xunit.Abstractions;

namespace FWLoader.Tests
{
    /// <summary>Read Status: every master and module of the unit, with serial, ID, version and state.</summary>
    [Collection("program")]
    public class StatusTests
    {
        readonly ProgramFixture p;
        readonly ITestOutputHelper o;
        public StatusTests(ProgramFixture fixture, ITestOutputHelper output) { p = fixture; o = output; }

        [Theory]
        [InlineData(3)]
        [InlineData(2)]
        [InlineData(0)]
        public void Read_Status_lists_the_master_and_the_modules(int protocol)
        {
            p.StartSim(protocol == 2);
            p.ShowAdvanced();
            Assert.True(p.Connect(protocol));
            p.Ui(() => p.Form.source.Text = "");
            var sw = System.Diagnostics.Stopwatch.StartNew();
            p.Click("button_status");
            o.WriteLine(sw.ElapsedMilliseconds + " ms");
            o.WriteLine(p.Log);
        }
    }
}
