/*
 * Tests LoadRTApplication on a simulated board. A successful load reports progress, registers one
 * real-time application named after the file, and leaves it running in RAM, unless a
 * DownloadSteerer feature directs it to flash. A running application is stopped first and the
 * DS230x IO boards are reset, with an InfoResetting message. A missing file or a board locked by
 * another access returns null.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.PlatformObjects;
using Xunit;

namespace DS1006PlatformTests
{
    /// <summary>Loading a real-time application.</summary>
    public class LoadTests
    {
        [Fact]
        public void LoadRTApplication_LoadsIntoRamWithProgress()
        {
            using (Bench bench = new Bench())
            {
                List<string> progress = new List<string>();
                // Each progress event is recorded as "percent status", so the expected sequence
                // can be compared as strings.
                bench.Platform.LoadProgressChanged += (sender, e) => progress.Add(e.Percent + " " + e.Status);
                IRealTimeApplication application = bench.Platform.LoadRTApplication(Bench.Application(1024), LoadOption.Default);
                Assert.Equal("bench1024", application.Name);
                Assert.Same(application, bench.Platform.RTApplications.Single());
                // For a 1024-byte file the percentages rise in eighths and are truncated (12.5
                // becomes 12, 37.5 becomes 37). They end at 100 Busy followed by a separate 100
                // Ready.
                Assert.Equal(new[] { "0 Busy", "12 Busy", "25 Busy", "37 Busy", "50 Busy", "62 Busy", "75 Busy", "87 Busy", "100 Busy", "100 Ready" }, progress);
                Assert.Equal(SimulatedBoard.ApplicationRunning, bench.Board.ApplicationState);
                Assert.Null(bench.Board.FlashApplication);
                // The application name, "bench1024", is the file name without its directory or
                // .x86 extension.
                Assert.Equal("bench1024", bench.Board.DspApp);
                Assert.Empty(bench.Messages);
            }
        }

        [Fact]
        public void LoadRTApplication_StopsARunningApplicationAndResetsTheDs230xIO()
        {
            using (Bench bench = new Bench(b =>
            {
                b.SubItems.Add(new ClibSubItem(10, "DS2301", "Other"));
                b.ApplicationState = SimulatedBoard.ApplicationRunning;
            }))
            {
                Assert.NotNull(bench.Platform.LoadRTApplication(Bench.Application(10), LoadOption.Default));
                Assert.Equal(new[] { "InfoResetting" }, bench.Messages);
                // Sub items are DS2302, DS4302 and the added DS2301: only the two DS230x boards
                // get ResetDSPs set.
                Assert.Equal(new object[] { true, null, true }, bench.Board.SubItems.Select(item => item.GetProperty("ResetDSPs")));
            }
        }

        [Fact]
        public void LoadRTApplication_GoesToFlashWhenTheSteererSaysSo()
        {
            using (Bench bench = new Bench())
            {
                DownloadSteerer steerer = new DownloadSteerer();
                // The steerer's ApplicationTargetFlash answer is true, so the load goes to flash:
                // the file path becomes the board's flash application.
                steerer.Answers["ApplicationTargetFlash"] = true;
                bench.Features.AddFeature("DownloadSteerer", steerer);
                string path = Bench.Application(10);
                bench.Platform.LoadRTApplication(path, LoadOption.Default);
                Assert.Equal(path, bench.Board.FlashApplication);
            }
        }

        [Fact]
        public void LoadRTApplication_MissingFileOrLockedBoard_LoadsNothing()
        {
            using (Bench bench = new Bench())
            {
                // A missing file returns null without submitting any message.
                Assert.Null(bench.Platform.LoadRTApplication("missing.x86", LoadOption.Default));
                Assert.Empty(bench.Messages);
                using (IClibPlatformAccess other = bench.OtherAccess())
                {
                    other.ClibAccess.LockBoard();
                    // While another access holds the lock, the load returns null and submits one
                    // ClibError, and no application is recorded or started.
                    Assert.Null(bench.Platform.LoadRTApplication(Bench.Application(10), LoadOption.Default));
                }
                Assert.Equal(new[] { "ClibError" }, bench.Messages);
                Assert.Empty(bench.Platform.RTApplications);
                Assert.Equal(SimulatedBoard.ApplicationNotLoaded, bench.Board.ApplicationState);
            }
        }
    }
}
