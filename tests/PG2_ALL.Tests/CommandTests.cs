/*
 * Checks that each command call on WelreLix reaches all four PPCs of the shared fixture as one
 * packet of the expected type, with its name text and job byte where given. It also checks that
 * the matching all-respond check turns true only after the last PPC answers. AssertSent reads the
 * packet off every PPC, so nothing is left over for the next test, and AssertAnswers then plays
 * the answers from the PPC side.
 */
using System;
using System.Text;
using System.Threading;
using ObvoRo;
using Xunit;

namespace PG2_ALL.Tests
{
    /// <summary>The CPC commands that every PPC gets and answers.</summary>
    [Collection("Cpc")]
    public class CommandTests : CpcTest
    {
        public CommandTests(CpcFixture fixture) : base(fixture)
        {
        }

        /// <summary>Every PPC gets type with the SendString payload and cDoJob, if given.</summary>
        private void AssertSent(char type, string payload = null, byte doJob = 0)
        {
            foreach (byte[] data in F.ReceiveAll(type))
            {
                if (payload == null)
                    continue;
                // The data starts after the 6-byte header, so bytes 0..39 hold the zero-padded
                // text and byte 40 the job byte, e.g. "RecipeA" and 73 for a load file.
                Assert.Equal(payload, Encoding.ASCII.GetString(data, 0, 40).TrimEnd('\0'));
                Assert.Equal(doJob, data[40]);
            }
        }

        /// <summary>All-respond is false until the last PPC has answered.</summary>
        private void AssertAnswers(char answer, Func<bool> allRespond)
        {
            // Checked before any answer, so a flag still set from an earlier exchange fails here.
            Assert.False(allRespond());
            for (int i = 0; i < 3; i++)
                CpcFixture.Send(F.Ppc[i], answer, new byte[1]);
            // The pause lets the three answers arrive, so the false that follows shows that three
            // answers out of four are not enough.
            Thread.Sleep(200);
            Assert.False(allRespond());
            CpcFixture.Send(F.Ppc[3], answer, new byte[1]);
            CpcFixture.WaitFor(allRespond);
        }

        [Fact]
        public void LoadFileIsSentAndAnswered()
        {
            Lix.SetLoadFile("RecipeA");
            AssertSent('I', "RecipeA", 73);
            AssertAnswers('i', Lix.CheckLoadFileOKFlagAllRespond);
            Assert.True(Lix.ReadLoadFileOKFlag(2));
        }

        [Fact]
        public void SaveFileIsSentAndAnswered()
        {
            Lix.SetSaveFile("RecipeB");
            AssertSent('H', "RecipeB", 72);
            // Before any answer, the save flag of PPC index 0 is still false.
            Assert.False(Lix.ReadSaveFileOKFlag(0));
            AssertAnswers('h', Lix.CheckSaveFileOKFlagAllRespond);
            Assert.True(Lix.ReadSaveFileOKFlag(0));
        }

        [Fact]
        public void DeleteFileIsSentAndAnswered()
        {
            Lix.SetDeleteFile("RecipeC");
            AssertSent('J', "RecipeC", 74);
            AssertAnswers('j', Lix.CheckDeleteFileOKFlagAllRespond);
        }

        [Fact]
        public void VisionSettingNameIsSent()
        {
            Lix.SetSendVSNameFile("VS_1");
            AssertSent('K', "VS_1", 75);
        }

        [Fact]
        public void SendVisionSettingsIsSentAndAnswered()
        {
            Lix.SetSendVSFile();
            AssertSent('L');
            AssertAnswers('l', Lix.CheckSendVSFileAllRespond);
        }

        [Fact]
        public void CheckVisionSettingsSendsTheTotal()
        {
            Lix.SetCheckVs(321);
            // This packet carries no text: the total is an Int32 at data offset 0, and the next
            // four bytes stay zero.
            foreach (byte[] data in F.ReceiveAll('Y'))
            {
                Assert.Equal(321, BitConverter.ToInt32(data, 0));
                Assert.Equal(0, BitConverter.ToInt32(data, 4));
            }
        }

        [Fact]
        public void TwoDCodeNumberIsSentAndAnswered()
        {
            Lix.ResetTwoDCodeNumFlag();
            Lix.SetTwoDCodeNum("12");
            AssertSent('\x96', "12", 150);
            AssertAnswers('\x97', Lix.CheckTwoDCodeNumFlagAllRespond);
            // Resetting after all four answers turns the all-respond check back to false.
            Lix.ResetTwoDCodeNumFlag();
            Assert.False(Lix.CheckTwoDCodeNumFlagAllRespond());
        }

        [Fact]
        public void AutoRunIsSentAndAnswered()
        {
            Lix.SetAutoRun();
            AssertSent('D');
            AssertAnswers('d', Lix.CheckAutoRunOKFlagAllRespond);
        }

        [Fact]
        public void ExchangesAreLoggedToTheLogFile()
        {
            Assert.Equal(CpcFixture.LogFile, Lix.GetLogFileName());
            Lix.SetLoadFile("Logged");
            F.ReceiveAll('I');
            CpcFixture.Send(F.Ppc[1], 'i', new byte[1]);
            // Only PPC index 1 answers, and the log names it PPC:2, so the log numbers PPCs from
            // 1; the send line for the fourth PPC is already in the log by then.
            CpcFixture.WaitFor(() => CpcFixture.LogText().Contains("Receive SOCKET_LoadFileOK From PPC:2"));
            Assert.Contains("Send SOCKET_LoadFile To PPC:4 RecipeName:Logged", CpcFixture.LogText());
        }
    }
}
