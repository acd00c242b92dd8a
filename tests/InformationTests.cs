/*
 * Tests what GetPlatformInformation returns for a DS1006: board and processor state, platform
 * type, system number, processor name and multicore (MC) information. Extension is a stub
 * IPlatformObject whose returned string can override the processor state. MC information returns
 * the Gigalink neighbor list when the check passes. Otherwise it either throws after submitting a
 * message or returns a message object, depending on the case. For multicore boards, the cores of
 * one board share a system number that differs from another board's and stays the same after one
 * core is disposed.
 */
using System;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.Platforms;
using torneTec.PlatformManagement.Platforms.Messages1006.Messages;
using Xunit;

namespace DS1006PlatformTests
{
    /// <summary>Platform information and multicore information.</summary>
    public class InformationTests
    {
        /// <summary>
        /// Returns the same string for every information request, so the tests can set the
        /// extension's processor state directly.
        /// </summary>
        private class Extension : IPlatformObject
        {
            private readonly string state;

            public Extension(string state)
            {
                this.state = state;
            }

            public string PoName
            {
                get { return "Extension"; }
            }

            public object GetPlatformInformation(PlatformInformation poInformation)
            {
                return state;
            }
        }

        [Fact]
        public void PlatformInformation_OfASingleCoreBoardWithGigalinkModule()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal((int)BoardState.Ok, bench.Get(PlatformInformation.BoardState));
                Assert.Equal((int)PHSProcessorState.Functioning, bench.Get(PlatformInformation.ProcessorState));
                Assert.Equal("DS1006", bench.Get(PlatformInformation.PlatformType));
                // A single-core board with no McInformation reports system number -1.
                Assert.Equal(-1, bench.Get(PlatformInformation.SystemNumber));
                Assert.Equal("", bench.Get(PlatformInformation.ProcessorName));
                // MC information on a single-core board with a Gigalink module is the board's
                // GigalinkNeighbors list.
                Assert.Equal(new[] { "0x310" }, bench.Get(PlatformInformation.MCInformation));
                Assert.All(Enum.GetValues(typeof(PlatformInformation)).Cast<PlatformInformation>(),
                    information => Assert.True(bench.Platform.HasPlatformInformation(information)));
                // A passing query submits no message at all.
                Assert.Empty(bench.Messages);
            }
        }

        [Fact]
        public void ProcessorState_MapsTheBoardsStateUnlessTheExtensionGivesAStringOtherThanBlank()
        {
            using (Bench bench = new Bench(b => b.Properties["ProcessorState"] = ProcessorState.ErrorNoResponse))
            {
                // The board's ErrorNoResponse maps to PHSProcessorState.Error.
                Assert.Equal((int)PHSProcessorState.Error, bench.Get(PlatformInformation.ProcessorState));
                bench.Platform.AssociatedExtension = new Extension("Running");
                // An extension string replaces the mapped value, except for "BLANK", which makes
                // the platform fall back to the board's mapped state.
                Assert.Equal("Running", bench.Get(PlatformInformation.ProcessorState));
                bench.Platform.AssociatedExtension = new Extension("BLANK");
                Assert.Equal((int)PHSProcessorState.Error, bench.Get(PlatformInformation.ProcessorState));
            }
        }

        [Fact]
        public void MCInformation_WithoutGigalinkModuleOnASingleCore_IsSubmittedAndThrown()
        {
            using (Bench bench = new Bench(b => b.Properties["HasGigalinkModule"] = false))
            {
                // Without a Gigalink module, the failure is both submitted as a message and
                // thrown; the message text carries the platform name "Bench".
                PlatformMessageException ex = Assert.Throws<PlatformMessageException>(() => bench.Get(PlatformInformation.MCInformation));
                Assert.Contains("NoGigalinkModule: Bench", ex.Message);
                Assert.Equal(new[] { "NoGigalinkModule" }, bench.Messages);
            }
        }

        [Fact]
        public void MCInformation_OfAMulticoreCore_ChecksOccupiedCoresAndBootFirmware()
        {
            using (Bench occupied = new Bench(b => b.McInformation = new ClibMcInformation(0, 1, 2)))
            {
                // With one of two cores available (ClibMcInformation(0, 1, 2)), MCCoreOccupied is
                // returned as the result and nothing is submitted.
                Assert.IsType<MCCoreOccupied>(occupied.Get(PlatformInformation.MCInformation));
                Assert.Empty(occupied.Messages);
            }
            using (Bench old = new Bench(b => { b.McInformation = new ClibMcInformation(0, 2, 2); b.Properties["BootFirmwareVersion"] = "2.3.105"; }))
            {
                // With all cores available but boot firmware 2.3.105, MCOldFirmware is returned
                // and also submitted. Its parameters are the platform name, the required "2.4" and
                // the board's version; the default 2.4.112 passes.
                MCOldFirmware message = Assert.IsType<MCOldFirmware>(old.Get(PlatformInformation.MCInformation));
                Assert.Equal(new object[] { "Bench", "2.4", "2.3.105" }, message.Parameters);
                Assert.Equal(new[] { "MCOldFirmware" }, old.Messages);
            }
            using (Bench current = new Bench(b => b.McInformation = new ClibMcInformation(0, 2, 2)))
                Assert.Equal(new[] { "0x310" }, current.Get(PlatformInformation.MCInformation));
        }

        [Fact]
        public void MulticoreBoards_CoresOfOneBoardShareASystemNumberThatOutlivesADisposedCore()
        {
            // Builds three cores of one board on ports 0x300, 0x310 and 0x320, each told its own
            // core number out of 3 available and 3 total.
            Bench[] boardA = Enumerable.Range(0, 3).Select(core => new Bench(b => b.McInformation = new ClibMcInformation(core, 3, 3), 0x300 + 16 * core)).ToArray();
            Bench boardB = new Bench(b => b.McInformation = new ClibMcInformation(0, 2, 2), 0x400);
            try
            {
                DS1006Platform core1 = boardA[1].Platform;
                Assert.True(core1.InstanceIsMCDevice());
                // The ClibMcInformation arguments come back as current core 1, 3 available and 3
                // total.
                Assert.Equal(new long[] { 1, 3, 3 }, new[] { core1.GetCurrentCoreNumber(), core1.GetNumberOfAvailableCores(), core1.GetTotalNumberOfCores() });
                object system = boardA[0].Get(PlatformInformation.SystemNumber);
                Assert.All(boardA, core => Assert.Equal(system, core.Get(PlatformInformation.SystemNumber)));
                Assert.NotEqual(system, boardB.Get(PlatformInformation.SystemNumber));
                // After core 0 is disposed, a new platform created on core 1's register info must
                // still get the shared system number.
                boardA[0].Platform.Dispose();
                using (DS1006Platform again = new DS1006Platform(boardA[1].Info, "Again"))
                {
                    again.Create(new FeatureManager(), null);
                    Assert.Equal(system, again.GetPlatformInformation(PlatformInformation.SystemNumber));
                }
            }
            finally
            {
                foreach (Bench bench in boardA.Concat(new[] { boardB }))
                    bench.Dispose();
            }
        }
    }
}
