/*
 * Tests the DS1006 platform lifecycle: Create reads the board into the hardware tree and lists its
 * IO boards; Register becomes the parent of the register info and assigns aliases to DS230x
 * boards; Disconnect drops the IO board links and Connect rebuilds them. Also checks that the
 * register info accepts writes until it has a parent. After that, plain writes are ignored, while
 * writes made under an active AutomationFlag throw COMException.
 */
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.Platforms.Automation;
using Xunit;

namespace DS1006PlatformTests
{
    /// <summary>Create, register, disconnect and connect.</summary>
    public class PlatformTests
    {
        [Fact]
        public void Create_OnABoard_BuildsTheTreeReadsTheBoardAndListsTheIOBoards()
        {
            using (Bench bench = new Bench())
            {
                Assert.True(bench.Created);
                // The display name is the given name followed by the platform type in brackets.
                Assert.Equal("Bench [DS1006]", bench.Platform.DisplayName);
                Assert.Equal(1816, bench.Platform.SubModuleNumber);
                IHardwareNode node = bench.Platform.HardwareTree.FindNodes(n => n.HardwareType == "ProcessorBoard").Single();
                Assert.Equal("AMD Opteron", node.GetProperty("ProcessorType").Value);
                // IO boards follow the board's sub-item order.
                Assert.Equal(new[] { "DS2302", "DS4302" }, bench.Platform.IOBoards.Select(b => b.BoardType));
                // Without McInformation on the board, the platform is not a multicore device.
                Assert.False(bench.Platform.InstanceIsMCDevice());
            }
        }

        [Fact]
        public void Create_WithoutABoard_FailsWithBoardStateNoChance()
        {
            using (Bench bench = new Bench(plug: false))
            {
                Assert.False(bench.Created);
                Assert.Equal((int)BoardState.NoChance, bench.Get(PlatformInformation.BoardState));
                Assert.Empty(bench.Platform.IOBoards);
            }
        }

        [Fact]
        public void Register_BecomesTheParentAndGivesDs230xBoardsTheirAlias()
        {
            using (Bench bench = new Bench())
            {
                Assert.Same(bench.Platform, bench.Info.Parent);
                // Only the DS2302 gets its sub item's alias, EngineIO; the DS4302 has none.
                Assert.Equal(new[] { "EngineIO", null }, bench.Platform.IOBoards.Select(b => b.Alias));
            }
        }

        [Fact]
        public void RegisterInfo_OnceItHasAParent_RefusesAutomatedAndIgnoresPlainWrites()
        {
            DS1006RegisterInfo info = new DS1006RegisterInfo { ConnectionType = InterfaceConnectionType.Net, NetClient = "client" };
            Assert.Equal(InterfaceConnectionType.Net, info.ConnectionType);
            Assert.Equal("client", info.NetClient);
            Assert.Equal(PlatformType.DS1006, info.Type);
            using (Bench bench = new Bench())
                info.Parent = bench.Platform;
            info.ConnectionType = InterfaceConnectionType.Bus;
            info.NetClient = "other";
            using (new AutomationFlag(true))
            {
                // Inside the AutomationFlag scope, writes to a parented info throw instead of
                // being ignored.
                Assert.Throws<COMException>(() => info.ConnectionType = InterfaceConnectionType.Bus);
                Assert.Throws<COMException>(() => info.NetClient = "other");
            }
            // Neither the ignored writes nor the refused ones changed the values set before the
            // parent was assigned.
            Assert.Equal(InterfaceConnectionType.Net, info.ConnectionType);
            Assert.Equal("client", info.NetClient);
        }

        [Fact]
        public void DisconnectAndConnect_DropAndRebuildTheIOBoardLinks()
        {
            using (Bench bench = new Bench())
            {
                bench.Platform.Disconnect();
                Assert.Empty(bench.Platform.IOBoards);
                // After Disconnect the board state is NoChance, the same as for a platform created
                // with no board.
                Assert.Equal((int)BoardState.NoChance, bench.Get(PlatformInformation.BoardState));
                bench.Platform.Connect();
                // Connect restores the IO boards together with their aliases, and the board state
                // returns to Ok.
                Assert.Equal(new[] { "EngineIO", null }, bench.Platform.IOBoards.Select(b => b.Alias));
                Assert.Equal((int)BoardState.Ok, bench.Get(PlatformInformation.BoardState));
            }
        }
    }
}
