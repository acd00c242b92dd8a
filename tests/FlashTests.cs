/*
 * Tests the flash menu command (number 6) on the hardware tree root and the menu, option and
 * file-filter queries. Clearing the flash works only when a FlashManagementProvider feature is
 * registered; without one the command leaves the board's flash application alone. After clearing,
 * another access can still lock the board.
 */
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.PlatformObjects;
using Xunit;

namespace DS1006PlatformTests
{
    /// <summary>Clearing the flash and the menu commands.</summary>
    public class FlashTests
    {
        [Fact]
        public void MenuCommand6_ClearsTheFlashThroughTheProvider()
        {
            // The board starts with an application in flash, so a cleared flash is visible as
            // FlashApplication becoming null.
            using (Bench bench = new Bench(b => b.FlashApplication = "flash.x86"))
            {
                bench.Features.AddFeature("FlashManagementProvider", new FlashManagementProvider());
                Assert.Null(bench.Platform.InvokeMenuCommand(bench.Platform.HardwareTree.Root, 6));
                Assert.Null(bench.Board.FlashApplication);
                Assert.Equal(SimulatedBoard.ApplicationNotLoaded, bench.Board.ApplicationState);
                // Locking the board from a second access must succeed here, showing the platform
                // does not keep the board locked after clearing the flash.
                using (IClibPlatformAccess other = bench.OtherAccess())
                    other.ClibAccess.LockBoard();
            }
        }

        [Fact]
        public void MenuCommand6_WithoutAProvider_LeavesTheFlash()
        {
            using (Bench bench = new Bench(b => b.FlashApplication = "flash.x86"))
            {
                // With no FlashManagementProvider registered in the FeatureManager, the command
                // leaves the flash application on the board unchanged.
                bench.Platform.InvokeMenuCommand(bench.Platform.HardwareTree.Root, 6);
                Assert.Equal("flash.x86", bench.Board.FlashApplication);
            }
        }

        [Fact]
        public void MenuItemsOptionsAndFileFilter()
        {
            using (Bench bench = new Bench())
            {
                Assert.True(bench.Platform.GetMenuItemEnabled(bench.Platform.HardwareTree.Root, 2));
                // Any object that is not a tree node gets false rather than an exception.
                Assert.False(bench.Platform.GetMenuItemEnabled("not a node", 2));
                // Command 6 is disabled on a default Bench, whose board has no flash application
                // set, while command 2 is enabled.
                Assert.False(bench.Platform.GetMenuItemEnabled(bench.Platform.HardwareTree.Root, 6));
                Assert.Equal(FlashOption.Dialog | FlashOption.FreeMemoryCheck, bench.Platform.Options);
                Assert.Equal("DS1006 applications (*.x86)|*.x86", bench.Platform.ApplicationFileFilter);
            }
        }
    }
}
