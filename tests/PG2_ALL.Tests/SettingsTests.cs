/*
 * Checks the settings the fixture loads. It tests which connections come up from the ini addresses
 * and that the defaults are written back to the settings file. It also tests how a parameter
 * packet fills the motion values of the side it targets while leaving the other side's values as
 * they were.
 */
using System.IO;
using ObvoRo;
using Xunit;

namespace PG2_ALL.Tests
{
    [Collection("Cpc")]
    public class SettingsTests : CpcTest
    {
        public SettingsTests(CpcFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void InitialListensOnTheIniAddressesAndWritesTheDefaultsBack()
        {
            for (int i = 0; i < 4; i++)
                Assert.True(Lix.GetPpcIsConnect(i));
            // Only four PPC slots are connected, matching the PpcMaxNumber the ini holds.
            Assert.False(Lix.GetPpcIsConnect(4));
            Assert.True(Lix.GetInMaterialIsConnect());
            Assert.Equal(4, Lix.GetMaxPpcNumber());

            string ini = File.ReadAllText(CpcFixture.SettingsFile);
            Assert.Contains("PpcMaxNumber = 4", ini);
            Assert.Contains("MachineNum = 1", ini);
            Assert.Contains("CONTROL_PC = 127.0.0.5", ini);
            Assert.Contains("PROCESS_PC4 = 127.0.0.9", ini);
        }

        [Fact]
        public void ParamPacketSetsTheMotionValuesOfItsSide()
        {
            F.SendParam(0, 3);
            Assert.Equal(3f, Lix.GetMotionScanNumber(2));
            Assert.Equal(10f, Lix.GetMotionTable_Start(0));
            Assert.Equal(20f, Lix.GetMotionTable_End(0));
            Assert.Equal(new[] { 10f, 20f }, Lix.GetMotionCCD_Shift(0));
            Assert.Equal(0, Lix.GetMotionPPCNum(0));
            Assert.Equal(0, Lix.GetMotionPPCStation(0));

            F.SendParam(3, 5, 4, "Enable=True\nScanHeight=50\nscanTripRegions=3\nscanTripGap=5\n");
            Assert.Equal(5f, Lix.GetMotionScanNumber(1));
            Assert.Equal(30f, Lix.GetMotionTable_Start(1));
            // The table end is the start plus regions times height plus the gaps between regions:
            // 30 + 3*50 + 2*5 = 190.
            Assert.Equal(30f + 3 * 50 + 2 * 5, Lix.GetMotionTable_End(1));
            Assert.Equal(new[] { 30f, 40f }, Lix.GetMotionCCD_Shift(1));
            Assert.Equal(3, Lix.GetMotionPPCNum(1));
            // Side 0 keeps the end value of 20 set by the first packet.
            Assert.Equal(20f, Lix.GetMotionTable_End(0));
        }
    }
}
