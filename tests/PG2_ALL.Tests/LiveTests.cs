/*
 * Checks start-live packets (0x82, answered with 0x83), the image-buffer count kept per piece and
 * side, and run-once 'E' packets. The constructor sends auto-run and reset-count and reads the 'D'
 * and 'N' packets off every PPC, so each test starts from a reset count. SendParam first gives a
 * PPC its view count and multi-scan file, then waits until the settings take effect.
 */
using System;
using System.Threading;
using ObvoRo;
using Xunit;

namespace PG2_ALL.Tests
{
    /// <summary>Start live, the image buffer and run once.</summary>
    [Collection("Cpc")]
    public class LiveTests : CpcTest
    {
        public LiveTests(CpcFixture fixture) : base(fixture)
        {
            Lix.SetAutoRun();
            F.ReceiveAll('D');
            Lix.SetResetCount();
            F.ReceiveAll('N');
        }

        private void SendAoiCommand(int id, byte doJob)
        {
            byte[] data = new byte[9];
            data[8] = doJob;
            CpcFixture.Send(F.Ppc[id], '9', data);
        }

        [Fact]
        public void StartLiveIsAnsweredAndFillsTheImageBuffer()
        {
            F.SendParam(0, 2);
            Lix.SetStartLive(1, 0);
            byte[] data;
            Assert.Equal('\x82', CpcFixture.Receive(F.Ppc[0], out data));
            Assert.False(Lix.CheckStartLiveOKFlagAllRespond(1, 0));
            CpcFixture.Send(F.Ppc[0], '\x83', new byte[1]);
            CpcFixture.WaitFor(() => Lix.CheckStartLiveOKFlagAllRespond(1, 0));
            Assert.Equal(0, Lix.CheckImageBufferNum(1, 0));

            // A second start live raises the count of piece 1, side 0 to 1, and an AOI command
            // with job byte 6 lowers it again.
            Lix.SetStartLive(1, 0);
            Assert.Equal(1, Lix.CheckImageBufferNum(1, 0));
            SendAoiCommand(0, 6);
            CpcFixture.WaitFor(() => Lix.CheckImageBufferNum(1, 0) == 0);
        }

        [Fact]
        public void PiecesAndSidesMapToTheirPpcAndMultiScanAddsItsPieces()
        {
            F.SendParam(0, 1);
            F.SendParam(1, 1, 4, "Enable=True\nPcsNumber=3\n");
            byte[] data;
            // Piece 2 on side 0 goes to PPC index 2, while pieces 3 and 0 on side 1 both go to PPC
            // index 1.
            Lix.SetStartLive(2, 0);
            Assert.Equal('\x82', CpcFixture.Receive(F.Ppc[2], out data));
            Lix.SetStartLive(3, 1);
            Assert.Equal('\x82', CpcFixture.Receive(F.Ppc[1], out data));
            Lix.SetStartLive(0, 1);
            Assert.Equal('\x82', CpcFixture.Receive(F.Ppc[1], out data));

            Assert.Equal(1, Lix.CheckImageBufferNum(2, 0));
            Assert.Equal(0, Lix.CheckImageBufferNum(1, 0));
            // Side 1 of piece 1 counts 6 once the S side has multi-scan with PcsNumber 3. Job byte
            // 8 leaves the count alone and job 6 takes off one, which the 100 ms pause then
            // confirms.
            Assert.Equal(6, Lix.CheckImageBufferNum(1, 1));
            SendAoiCommand(1, 8);
            SendAoiCommand(1, 6);
            CpcFixture.WaitFor(() => Lix.CheckImageBufferNum(1, 1) == 5);
            Thread.Sleep(100);
            Assert.Equal(5, Lix.CheckImageBufferNum(1, 1));
        }

        [Fact]
        public void RunOnceCallsTheDelegateWithItsSideAndStopsTheCount()
        {
            F.RunOnceSide = -1;
            CpcFixture.Send(F.Ppc[2], 'E', new byte[1]);
            // An 'E' from PPC index 2 gives side 0, and one from index 3 gives side 1.
            CpcFixture.WaitFor(() => F.RunOnceSide == 0);
            CpcFixture.Send(F.Ppc[3], 'E', new byte[1]);
            CpcFixture.WaitFor(() => F.RunOnceSide == 1);

            F.SendParam(0, 1);
            Lix.SetStartLive(1, 0);
            // After run once, a start live no longer raises the count.
            Assert.Equal(0, Lix.CheckImageBufferNum(1, 0));
        }
    }
}
