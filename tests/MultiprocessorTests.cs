/*
 * Drives the DS1006 platform through the IMultiprocessorMember calls a multiprocessor host uses:
 * member flag and processor name, the optional CPU array, the hardware check loop, MP loading, the
 * termination query, real-time processor reset and IO reset. Each test checks the simulated
 * board's boot state, application state, optional CPU list or sub-item reset flags afterwards.
 * Writes to an unplugged board submit ClibError messages instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using Xunit;

namespace DS1006PlatformTests
{
    /// <summary>The multiprocessor member calls.</summary>
    public class MultiprocessorTests
    {
        [Fact]
        public void MultiprocessorHost_TakesTheMemberThroughAnApplicationRun()
        {
            using (Bench bench = new Bench())
            {
                IMultiprocessorMember member = bench.Mp;
                List<int> progress = new List<int>();
                bench.Platform.LoadProgressChanged += (sender, e) => progress.Add(e.Percent);
                member.IsMpMember = true;
                member.ProcessorName = "Master";
                // The optional CPU array is written straight to the board and read back from it
                // unchanged.
                member.WriteOptionalCPUArray(new[] { 4711, 4712 });
                Assert.Equal(new[] { 4711, 4712 }, bench.Board.OptionalCPUs);
                Assert.True(member.WriteHWCheckKeyword());
                Assert.True(member.StartHardwareCheckLoop());
                Assert.True(member.WaitForHardwareCheckLoop(500));
                Assert.NotNull(member.LoadMPApplication(Bench.Application(10), LoadOption.Default));
                // Right after the MP load the application is not terminated, which suggests it is
                // running.
                Assert.False(member.IsMemberApplicationTerminated());
                // ResetRtp leaves the boot state BootHeldInReset and the application NotLoaded, as
                // checked below.
                Assert.True(member.ResetRtp());
                member.ClearOptionalCPUArray();

                Assert.True(member.IsMpMember);
                Assert.Equal("Master", bench.Get(PlatformInformation.ProcessorName));
                // The processor name set on the member appears both in the platform information
                // and as a property of the hardware tree root.
                Assert.Equal("Master", bench.Platform.HardwareTree.Root.GetProperty("ProcessorName").Value);
                // LoadMPApplication raised no LoadProgressChanged events, unlike
                // LoadRTApplication.
                Assert.Empty(progress);
                Assert.Empty(bench.Board.OptionalCPUs);
                Assert.Equal(SimulatedBoard.BootHeldInReset, bench.Board.BootState);
                Assert.Equal(SimulatedBoard.ApplicationNotLoaded, bench.Board.ApplicationState);
            }
        }

        [Fact]
        public void StartHardwareCheckLoop_RestartsTheBoardAndResetsTheIO()
        {
            using (Bench bench = new Bench(b => { b.FlashApplication = "flash.x86"; b.BootState = SimulatedBoard.BootHeldInReset; }))
            {
                // Starting from BootHeldInReset with an application in flash, the loop brings the
                // board to BootReady with that application running. It also resets the first sub
                // item, the DS2302.
                Assert.True(bench.Mp.StartHardwareCheckLoop());
                Assert.Equal(SimulatedBoard.BootReady, bench.Board.BootState);
                Assert.Equal(SimulatedBoard.ApplicationRunning, bench.Board.ApplicationState);
                Assert.Equal(true, bench.Board.SubItems[0].GetProperty("ResetDSPs"));
            }
        }

        [Fact]
        public void WaitForHardwareCheckLoop_NeedsBootReadyAndAValidConfigSection()
        {
            using (Bench bench = new Bench(b => b.BootState = SimulatedBoard.BootHeldInReset))
            {
                // While the boot is held in reset, the wait fails after its 200 ms timeout.
                Assert.False(bench.Mp.WaitForHardwareCheckLoop(200));
                bench.Board.BootState = SimulatedBoard.BootReady;
                bench.Board.ConfigSectionValid = false;
                // BootReady alone is not enough; an invalid config section also makes the wait
                // fail.
                Assert.False(bench.Mp.WaitForHardwareCheckLoop(200));
            }
        }

        [Fact]
        public void IsMemberApplicationTerminated_OnlyForTerminatedOrNotLoaded()
        {
            using (Bench bench = new Bench())
            {
                // A board with no application loaded counts as terminated, while Stopped does not.
                Assert.True(bench.Mp.IsMemberApplicationTerminated());
                bench.Board.ApplicationState = SimulatedBoard.ApplicationStopped;
                Assert.False(bench.Mp.IsMemberApplicationTerminated());
                bench.Board.ApplicationState = SimulatedBoard.ApplicationTerminated;
                Assert.True(bench.Mp.IsMemberApplicationTerminated());
            }
        }

        [Fact]
        public void OptionalCPUArray_OnAnUnpluggedBoard_SubmitsClibErrors()
        {
            using (Bench bench = new Bench())
            {
                bench.Board.Unplug();
                bench.Mp.WriteOptionalCPUArray(new[] { 4711 });
                bench.Mp.ClearOptionalCPUArray();
                // Each of the two calls submits its own ClibError, and neither throws.
                Assert.Equal(new[] { "ClibError", "ClibError" }, bench.Messages);
                Assert.Empty(bench.Board.OptionalCPUs);
            }
        }

        [Fact]
        public void ResetIO_ResetsTheDs2301AndDs2302BoardsOnly()
        {
            using (Bench bench = new Bench(b => b.SubItems.Add(new ClibSubItem(10, "DS2301", "Other"))))
            {
                bench.Mp.ResetIO();
                // Order is DS2302, DS4302, DS2301: only the DS2301 and DS2302 boards get ResetDSPs
                // set to true.
                Assert.Equal(new object[] { true, null, true }, bench.Board.SubItems.Select(item => item.GetProperty("ResetDSPs")));
            }
        }
    }
}
