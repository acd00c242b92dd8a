/*
 * Checks the COM automation view of a DS1006 platform: board details and memory info read through
 * the platform's automation object, from both STA and MTA threads. Each test builds a Bench, which
 * plugs in a simulated board and creates and registers the platform. The values asserted are the
 * simulated board's properties, either scaled or passed through by the automation layer. The last
 * two tests cover a board that does not report its flash size and a platform that has been
 * disconnected.
 */
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Platforms.Automation;
using Xunit;

namespace DS1006PlatformTests
{
    /// <summary>The automation objects.</summary>
    public class AutomationTests
    {
        /// <summary>
        /// Adds the frequency, serial number, version and flash size properties to the Bench
        /// defaults, so every board-details and memory-info member has a value to report.
        /// </summary>
        private static Bench FullBench()
        {
            return new Bench(b =>
            {
                b.Properties["ProcessorFrequency"] = 2800.0;
                b.Properties["BusFrequency"] = 200.0;
                b.Properties["SerialNumber"] = 471108;
                b.Properties["BoardVersion"] = "DS1006-11";
                b.Properties["FlashEPROMSize"] = 16384;
            });
        }

        [Fact]
        public void Automation_OnAnStaThread_HandsOutBoardDetailsAndMemoryInfo()
        {
            using (Bench bench = FullBench())
            {
                // The automation object is cached: two reads return the same instance, so details
                // taken from it stay tied to this platform.
                Assert.Same(bench.Platform.AutomationObject, bench.Platform.AutomationObject);
                // The reads run on a new STA thread, and any failed assert is thrown again on the
                // test thread.
                Bench.On(ApartmentState.STA, () =>
                {
                    IPmDS1006BoardDetails details = bench.Automation.BoardDetails;
                    IPmDS1006MemoryInfo memory = bench.Automation.MemoryInfo;
                    Assert.Equal(45.5, details.ProcessorTemperature);
                    Assert.Equal(0x300, details.PortAddress);
                    Assert.Equal("AMD Opteron", details.ProcessorType);
                    Assert.Equal(ProcessorState.Functioning, details.ProcessorState);
                    Assert.Equal(2800.0, details.ProcessorFrequency);
                    Assert.Equal(471108, details.SerialNumber);
                    Assert.Equal("DS1006-11", details.BoardVersion);
                    Assert.Equal(200.0, details.BusFrequency);
                    // Cache and flash sizes are scaled by 1024 from the board's values (512
                    // becomes 524288, 16384 becomes 16777216), while GlobalRAMSize passes through
                    // unchanged as 1024.
                    Assert.Equal(512 * 1024, memory.L2CacheSize);
                    Assert.Equal(1024, memory.GlobalRAMSize);
                    Assert.Equal(16384 * 1024, memory.FlashEPROMSize);
                });
            }
        }

        [Fact]
        public void Automation_FromAnotherThread_HopsToAnStaThread()
        {
            using (Bench bench = FullBench())
            {
                Bench.On(ApartmentState.MTA, () =>
                {
                    // This confirms the thread really is MTA, so the reads below show that the
                    // automation calls still return board values from a non-STA thread.
                    Assert.Equal(ApartmentState.MTA, Thread.CurrentThread.GetApartmentState());
                    IPmDS1006BoardDetails details = bench.Automation.BoardDetails;
                    IPmDS1006MemoryInfo memory = bench.Automation.MemoryInfo;
                    Assert.Equal(45.5, details.ProcessorTemperature);
                    Assert.Equal(16384 * 1024, memory.FlashEPROMSize);
                    IPmDS1006RegisterInfo info = bench.Info;
                    info.ProcessorName = "Master";
                    Assert.Equal("Master", info.ProcessorName);
                    // Once registered, the info accepts a new ProcessorName, but a ConnectionType
                    // write fails with the PropertyNotAvailable resource text and leaves the value
                    // at Bus.
                    COMException refused = Assert.Throws<COMException>(() => info.ConnectionType = InterfaceConnectionType.Net);
                    Assert.Equal(torneTec.PlatformManagement.PlatformObjects.Properties.Resources.PropertyNotAvailable, refused.Message);
                    Assert.Equal(InterfaceConnectionType.Bus, info.ConnectionType);
                });
            }
        }

        [Fact]
        public void MemoryInfo_FlashEPROMSizeIsZeroWhenTheBoardDoesNotReportIt()
        {
            // The default Bench sets no FlashEPROMSize property, and the memory info reports 0
            // instead of failing.
            using (Bench bench = new Bench())
                Assert.Equal(0, ((IPmDS1006MemoryInfo)bench.Automation.MemoryInfo).FlashEPROMSize);
        }

        [Fact]
        public void Automation_RefusesADisconnectedPlatform()
        {
            using (Bench bench = new Bench())
            {
                IPmDS1006BoardDetails details = bench.Automation.BoardDetails;
                // The details object was fetched before the disconnect; its later reads, and new
                // memory-info reads, throw COMException.
                bench.Platform.Disconnect();
                Assert.Throws<COMException>(() => details.ProcessorTemperature);
                Assert.Throws<COMException>(() => ((IPmDS1006MemoryInfo)bench.Automation.MemoryInfo).L2CacheSize);
            }
        }
    }
}
