/*
 * Checks the in-material exchange with the local peer. SetStartInMaterialCheck sends it a '3'
 * packet with the mode name and job byte 51. Its '4' answer, an InMaterialDataSocket, sets the
 * check flag and fills GetInMaterialDataResult with one entry per trough. The constructor clears
 * the flag so that each test starts with it false.
 */
using System.Text;
using ObvoRo;
using ObvoRo.MessageCenter;
using Xunit;

namespace PG2_ALL.Tests
{
    [Collection("Cpc")]
    public class InMaterialTests : CpcTest
    {
        public InMaterialTests(CpcFixture fixture) : base(fixture)
        {
            Lix.ResetStartInMaterialCheckFlag();
        }

        private void Answer(int troughs, bool[] have, bool[] subHave)
        {
            WelreLix.InMaterialDataSocket answer = new WelreLix.InMaterialDataSocket();
            answer.InMaterialTroughNumber = troughs;
            // There are two sub-regions per trough, so sub-region j of trough i sits at index i *
            // 2 + j: {false, false, true, false} gives trough 1 the sub-regions {true, false}.
            answer.InMaterialTroughSubNumber = 2;
            answer.MaterialTroughHave = new bool[20];
            answer.MaterialTroughSubHave = new bool[80];
            have.CopyTo(answer.MaterialTroughHave, 0);
            subHave.CopyTo(answer.MaterialTroughSubHave, 0);
            CpcFixture.Send(F.Local, '4', Constant.StructToBytes(answer));
        }

        [Fact]
        public void CheckIsSentToTheLocalPeerAndItsAnswerRead()
        {
            Lix.SetStartInMaterialCheck(WelreLix.InMaterialDataMode.LowPosition);
            byte[] data;
            Assert.Equal('3', CpcFixture.Receive(F.Local, out data));
            Assert.Equal("LowPosition", Encoding.ASCII.GetString(data, 0, 40).TrimEnd('\0'));
            Assert.Equal(51, data[40]);
            Assert.False(Lix.ReadStartInMaterialCheckFlag());

            Answer(2, new[] { false, true }, new[] { false, false, true, false });
            CpcFixture.WaitFor(Lix.ReadStartInMaterialCheckFlag);
            var result = Lix.GetInMaterialDataResult();
            Assert.Equal(2, result.Count);
            Assert.False(result[0].HaveMaterial);
            Assert.True(result[1].HaveMaterial);
            Assert.Equal(new[] { true, false }, result[1].SubRegionHaveMaterial);

            Lix.ResetStartInMaterialCheckFlag();
            Assert.False(Lix.ReadStartInMaterialCheckFlag());
            // Resetting the flag also clears the result.
            Assert.Null(Lix.GetInMaterialDataResult());
        }

        [Fact]
        public void AnswerWithoutTroughsGivesNoResult()
        {
            Answer(1, new[] { true }, new bool[0]);
            CpcFixture.WaitFor(() => Lix.GetInMaterialDataResult() != null);
            // A later answer with zero troughs makes the result null again, while the flag stays
            // set.
            Answer(0, new bool[0], new bool[0]);
            CpcFixture.WaitFor(() => Lix.GetInMaterialDataResult() == null);
            Assert.True(Lix.ReadStartInMaterialCheckFlag());
        }
    }
}
