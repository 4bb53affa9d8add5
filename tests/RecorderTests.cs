/*
 * Runs the built recorder as a child process with Base64-encoded arguments inside a fresh
 * temporary directory, then opens ChannelRewardsLog.xlsx with ClosedXML and checks its sheets and
 * cells. Each user has one row per reward sheet: name in column 1, redemption count in column 2,
 * and one date per redemption from column 3 rightward. The error cases check three things: the
 * process still exits with 0, the message appears both on standard error and in error.log, and the
 * workbook bytes stay unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ClosedXML.Excel;
using Xunit;

namespace ChannelPointRecorder.Tests
{
    /// <summary>
    /// Starts the built program as the streaming tool does, each test in a working directory of
    /// its own, and reads ChannelRewardsLog.xlsx back.
    /// </summary>
    public class RecorderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty directory;
        /// Dispose deletes it recursively, together with the workbook and log.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Returns the exit code and all of standard error; standard output is not redirected and
        /// goes to the console.
        /// </summary>
        private (int, string) Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") {
                WorkingDirectory = dir, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ChannelPointRecorder.dll"));
            foreach (string a in args) { psi.ArgumentList.Add(a); }
            using (Process p = Process.Start(psi)) {
                // Standard error is read to the end before WaitForExit, because waiting first
                // could block if the child fills the pipe buffer.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, err);
            }
        }

        private static string Base64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        private void Redeem(string userName, string rewardName)
        {
            // Comparing with (0, "") requires a zero exit code and nothing at all written to
            // standard error.
            Assert.Equal((0, ""), Run(Base64(userName), Base64(rewardName), Base64("text")));
        }

        private XLWorkbook Open()
        {
            return new XLWorkbook(Path.Combine(dir, "ChannelRewardsLog.xlsx"));
        }

        private static void AssertToday(IXLCell cell)
        {
            // Only the date part is compared, so any time of day stored in the cell is ignored.
            Assert.Equal(DateTime.Today, cell.GetDateTime().Date);
            Assert.Equal("yy/MM/dd", cell.Style.NumberFormat.Format);
        }

        [Fact]
        public void FirstRedemptionCreatesWorkbookWithRewardSheet()
        {
            Redeem("alice", "Hydrate");

            using (XLWorkbook book = Open()) {
                IXLWorksheet ws = Assert.Single(book.Worksheets);
                Assert.Equal("Hydrate", ws.Name);
                Assert.Equal("alice", ws.Cell(1, 1).GetString());
                Assert.Equal(1, ws.Cell(1, 2).GetDouble());
                AssertToday(ws.Cell(1, 3));
                // A first redemption fills columns 1 to 3 only, so column 4 must stay empty.
                Assert.True(ws.Cell(1, 4).IsEmpty());
            }
            Assert.False(File.Exists(Path.Combine(dir, "error.log")));
        }

        [Fact]
        public void SameUserAgainRaisesCountAndDatesNextColumn()
        {
            Redeem("alice", "Hydrate");
            // The second run of the same user and reward must update row 1, with count 2 and a
            // second date in column 4, instead of adding row 2.
            Redeem("alice", "Hydrate");

            using (XLWorkbook book = Open()) {
                IXLWorksheet ws = book.Worksheet("Hydrate");
                Assert.Equal(2, ws.Cell(1, 2).GetDouble());
                AssertToday(ws.Cell(1, 4));
                Assert.True(ws.Cell(2, 1).IsEmpty());
            }
        }

        [Fact]
        public void NewUserTakesNextRow()
        {
            Redeem("alice", "Hydrate");
            Redeem("太郎", "Hydrate");

            using (XLWorkbook book = Open()) {
                IXLWorksheet ws = book.Worksheet("Hydrate");
                Assert.Equal("太郎", ws.Cell(2, 1).GetString());
                Assert.Equal(1, ws.Cell(2, 2).GetDouble());
                AssertToday(ws.Cell(2, 3));
                Assert.Equal(1, ws.Cell(1, 2).GetDouble());
            }
        }

        [Fact]
        public void NewRewardGetsOwnSheetAndLeavesFirstAlone()
        {
            Redeem("alice", "Hydrate");
            Redeem("bob", "Stretch");

            using (XLWorkbook book = Open()) {
                Assert.Equal(new[] { "Hydrate", "Stretch" },
                    new[] { book.Worksheet(1).Name, book.Worksheet(2).Name });
                IXLWorksheet ws = book.Worksheet("Stretch");
                Assert.Equal("bob", ws.Cell(1, 1).GetString());
                Assert.Equal(1, ws.Cell(1, 2).GetDouble());
                AssertToday(ws.Cell(1, 3));
                Assert.Equal("alice", book.Worksheet("Hydrate").Cell(1, 1).GetString());
                Assert.True(book.Worksheet("Hydrate").Cell(2, 1).IsEmpty());
            }
        }

        [Fact]
        public void MistakesAreLoggedAndLeaveWorkbookAlone()
        {
            string file = Path.Combine(dir, "ChannelRewardsLog.xlsx");
            string log = Path.Combine(dir, "error.log");
            Redeem("alice", "Hydrate");
            byte[] saved = File.ReadAllBytes(file);
            void AssertLogged(string message, params string[] args)
            {
                // The log is deleted before each run so that the message check sees only what this
                // run wrote.
                File.Delete(log);
                (int code, string err) = Run(args);
                Assert.Equal(0, code);
                Assert.Contains(message, err);
                Assert.Contains(message, File.ReadAllText(log));
                // Byte equality shows the failing run did not rewrite the workbook.
                Assert.Equal(saved, File.ReadAllBytes(file));
            }

            AssertLogged("NEED 3 ARGS", Base64("alice"), Base64("Hydrate"));
            AssertLogged("NEED NAME OF USER AND REWARD", "", Base64("Hydrate"), "");
            AssertLogged("NEED NAME OF USER AND REWARD", Base64("alice"), "", "");
            AssertLogged("Base-64", "not base64!", Base64("Hydrate"), "");
            // "hydrate" differs from the existing "Hydrate" sheet only in letter case, and the
            // test expects it to be refused rather than added.
            AssertLogged("SHEET CREATE ERROR", Base64("bob"), Base64("hydrate"), "");
            using (XLWorkbook book = Open()) {
                // Filling row 1 from column 3 to column 10000 leaves alice no free date column.
                book.Worksheet("Hydrate").Range(1, 3, 1, 10000).Value = 1;
                book.Save();
            }
            // The baseline is taken again because the fill above changed the file.
            saved = File.ReadAllBytes(file);
            AssertLogged("COLUMN INDEX OVERFLOW", Base64("alice"), Base64("Hydrate"), "");
            saved = Encoding.UTF8.GetBytes("not a workbook");
            File.WriteAllBytes(file, saved);
            // For a file that is not a workbook, the test only requires " : " in both outputs and
            // the bad bytes left as they were.
            AssertLogged(" : ", Base64("alice"), Base64("Hydrate"), "");
        }
    }
}
