/*
 * Drives the inspection-result and defect-count logic through the fixture's simulated PPC
 * connections. Each test configures multi-scan with Start, pushes 'F' result packets or 'X' defect
 * packets through the helpers, then polls Lix getters until the expected value appears. Start runs
 * first in each test because it also resets the counts.
 */
using System;
using System.Threading;
using ObvoRo;
using Xunit;

namespace PG2_ALL.Tests
{
    /// <summary>Inspection results, defect counts and the reset of both.</summary>
    [Collection("Cpc")]
    public class ResultTests : CpcTest
    {
        public ResultTests(CpcFixture fixture) : base(fixture)
        {
        }

        /// <summary>Sets the C side's multi-scan (Enable, PcsNumber: the pieces per PPC) and resets the counts.</summary>
        private void Start(int pieces, bool multiScan = true)
        {
            F.SendParam(0, 1, 4, "Enable=" + multiScan + "\nPcsNumber=" + pieces + "\n");
            Lix.SetResetCount();
            // Consumes the 'N' packets before the test sends anything.
            F.ReceiveAll('N');
        }

        private void SendResult(int id, byte code)
        {
            // The payload is seven bytes with the result code in the last one, and the first six
            // stay zero.
            byte[] data = new byte[7];
            data[6] = code;
            CpcFixture.Send(F.Ppc[id], 'F', data);
        }

        private void SendDefects(int id, int count)
        {
            // The count goes out as four bytes in the machine's byte order.
            CpcFixture.Send(F.Ppc[id], 'X', BitConverter.GetBytes(count));
        }

        [Fact]
        public void PieceResultComesOnceBothSidesAreIn()
        {
            Start(1);
            SendResult(0, 32);
            // The pause gives the first packet time to be processed, so the -1 check really shows
            // that a piece with one side in is still unresolved.
            Thread.Sleep(200);
            Assert.Equal(-1, Lix.GetInspectResult(1));
            // Codes 32 and 0 from the two sides of piece 1 are expected to combine to result 1.
            SendResult(1, 0);
            CpcFixture.WaitFor(() => Lix.GetInspectResult(1) == 1);
        }

        [Fact]
        public void ResultsPairThePpcsOfAPieceAndNumberThePieces()
        {
            // Multi-scan is off with two pieces per PPC. PPCs 2 and 3 report before 0 and 1, and
            // PPC 1 reports twice. Pieces 1 and 2 are expected to resolve to 2, and piece 3 to 0.
            Start(2, false);
            SendResult(2, 0);
            SendResult(3, 128);
            SendResult(0, 32);
            SendResult(1, 128);
            SendResult(1, 0);
            SendResult(0, 0);
            CpcFixture.WaitFor(() => Lix.GetInspectResult(3) == 0);
            Assert.Equal(2, Lix.GetInspectResult(1));
            Assert.Equal(2, Lix.GetInspectResult(2));

            // The same two-piece setup with multi-scan on leaves piece 2 at -1 while pieces 1 and
            // 3 resolve.
            Start(2);
            SendResult(2, 32);
            SendResult(3, 0);
            SendResult(0, 0);
            SendResult(1, 0);
            CpcFixture.WaitFor(() => Lix.GetInspectResult(1) == 0);
            CpcFixture.WaitFor(() => Lix.GetInspectResult(3) == 1);
            Assert.Equal(-1, Lix.GetInspectResult(2));
        }

        [Fact]
        public void DefectCountsAddUpPerPpc()
        {
            Start(1);
            Lix.ResetDefectNumberFlag();
            SendDefects(0, 5);
            SendDefects(2, 7);
            // The sum covers every PPC: 5 from PPC 0 plus 7 from PPC 2 gives 12.
            CpcFixture.WaitFor(() => Lix.GetSumDefectNum() == 12);
            Assert.Equal(5, Lix.GetPpcDefectNum(0));
            Assert.True(Lix.CheckDefectNumberFlagAll(2));
            Assert.False(Lix.CheckDefectNumberFlagAll(1));
            // The all-respond check stays false until PPCs 1 and 3 also report, and a report of
            // zero defects still counts.
            Assert.False(Lix.CheckDefectNumberFlagAllRespond());
            SendDefects(1, 0);
            SendDefects(3, 0);
            CpcFixture.WaitFor(Lix.CheckDefectNumberFlagAllRespond);
            Lix.ResetDefectNumberFlag();
            Assert.False(Lix.CheckDefectNumberFlagAll(2));
        }

        [Fact]
        public void ResetCountClearsResultsCountsAndImageBuffers()
        {
            Start(1);
            SendResult(0, 128);
            SendResult(1, 0);
            SendDefects(0, 3);
            // Auto-run and live start are set so an image buffer fills, giving the reset something
            // to clear besides results and counts.
            Lix.SetAutoRun();
            F.ReceiveAll('D');
            Lix.SetStartLive(1, 0);
            CpcFixture.WaitFor(() => Lix.GetInspectResult(1) == 2 && Lix.GetSumDefectNum() == 3);
            Assert.Equal(1, Lix.CheckImageBufferNum(1, 0));

            // A single reset clears the piece result, both defect totals and the image buffer
            // count, and these are checked without waiting.
            Lix.SetResetCount();
            Assert.Equal(-1, Lix.GetInspectResult(1));
            Assert.Equal(0, Lix.GetSumDefectNum());
            Assert.Equal(0, Lix.GetPpcDefectNum(0));
            Assert.Equal(0, Lix.CheckImageBufferNum(1, 0));
        }
    }
}
