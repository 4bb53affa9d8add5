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
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private (int, string) Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") {
                WorkingDirectory = dir, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ChannelPointRecorder.dll"));
            foreach (string a in args) { psi.ArgumentList.Add(a); }
            using (Process p = Process.Start(psi)) {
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
            Assert.Equal((0, ""), Run(Base64(userName), Base64(rewardName), Base64("text")));
        }

        private XLWorkbook Open()
        {
            return new XLWorkbook(Path.Combine(dir, "ChannelRewardsLog.xlsx"));
        }

        private static void AssertToday(IXLCell cell)
        {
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
                Assert.True(ws.Cell(1, 4).IsEmpty());
            }
            Assert.False(File.Exists(Path.Combine(dir, "error.log")));
        }

        [Fact]
        public void SameUserAgainRaisesCountAndDatesNextColumn()
        {
            Redeem("alice", "Hydrate");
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
    }
}
