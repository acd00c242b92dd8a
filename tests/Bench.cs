/*
 * Sets up the test fixture: a simulated board with default processor, memory, Gigalink and IO
 * sub-item properties, plugged in on a port, plus a DS1006 platform created with a fresh
 * FeatureManager and registered with its register info. Tests override board properties through
 * the setUp callback, which runs after the defaults and before plugging. The class also gives a
 * second clib access to the board, temp application files, a helper that runs code on a thread of
 * a chosen apartment, and the names of the messages submitted so far. Test parallelization is
 * switched off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.Platforms;
using torneTec.PlatformManagement.Platforms.Automation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DS1006PlatformTests
{
    /// <summary>A simulated board plugged in and a DS1006 platform created and registered on it, as the host does.</summary>
    internal sealed class Bench : IDisposable
    {
        public readonly SimulatedBoard Board = new SimulatedBoard();
        public readonly FeatureManager Features = new FeatureManager();
        public readonly DS1006RegisterInfo Info = new DS1006RegisterInfo();
        public readonly DS1006Platform Platform;
        public readonly bool Created;

        /// <summary>
        /// port defaults to 0x300; multicore tests give each core its own port, and plug: false
        /// leaves the board absent so that Create fails.
        /// </summary>
        public Bench(Action<SimulatedBoard> setUp = null, int port = 0x300, bool plug = true)
        {
            Board.Properties["ProcessorState"] = ProcessorState.Functioning;
            Board.Properties["ProcessorType"] = "AMD Opteron";
            Board.Properties["ProcessorTemperature"] = 45.5;
            Board.Properties["L2CacheSize"] = 512;
            Board.Properties["GlobalRAMSize"] = 1024;
            Board.Properties["HasGigalinkModule"] = true;
            Board.Properties["BootFirmwareVersion"] = "2.4.112";
            Board.Properties["GigalinkNeighbors"] = new[] { "0x310" };
            Board.SubItems.Add(new ClibSubItem(21, "DS2302", "EngineIO"));
            Board.SubItems.Add(new ClibSubItem(30, "DS4302", "CAN"));
            // setUp runs after the defaults are set, so it can overwrite them, for example to
            // change ProcessorState or add sub items.
            if (setUp != null)
                setUp(Board);
            // The board must be plugged before Create; otherwise Created is false and the board
            // state reads NoChance.
            if (plug)
                Board.Plug(InterfaceConnectionType.Bus, port);
            Info.PortAddress = port;
            Platform = new DS1006Platform(Info, "Bench");
            // Create's result is kept rather than asserted, so tests on an absent board can still
            // build a Bench. Register comes after it and makes the platform the Parent of Info.
            Created = Platform.Create(Features, null);
            Platform.Register(Info);
        }

        public IMultiprocessorMember Mp
        {
            get { return Platform; }
        }

        public DS1006PlatformAutomation Automation
        {
            get { return (DS1006PlatformAutomation)Platform.AutomationObject; }
        }

        public string[] Messages
        {
            // Gives the type names of the submitted messages, such as "ClibError", so tests can
            // compare them with plain string arrays.
            get { return Features.MessageWrapper.Messages.Select(m => m.GetType().Name).ToArray(); }
        }

        public object Get(PlatformInformation information)
        {
            return Platform.GetPlatformInformation(information);
        }

        /// <summary>A clib access of someone else's to the board.</summary>
        public IClibPlatformAccess OtherAccess()
        {
            // Opens a separate bus access on the same port; tests use it to lock the board against
            // the platform, or to show the platform released its lock.
            return new ClibAccessManagement().CreatePlatformAccess(new ClibPlatformInfo(InterfaceConnectionType.Bus, Info.PortAddress), true);
        }

        /// <summary>Writes an application file of the given size and returns its path.</summary>
        public static string Application(int size)
        {
            // The file name depends only on size (1024 gives bench1024.x86, loaded as
            // "bench1024"), so equal sizes reuse one temp file and its content is all zero bytes.
            string path = Path.Combine(Path.GetTempPath(), "bench" + size + ".x86");
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>Runs the action on a new thread of the given apartment and passes its exception on.</summary>
        public static void On(ApartmentState apartment, Action action)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // The exception is caught on the worker thread and stored, because an unhandled
                // exception there would not reach the test.
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(apartment);
            thread.Start();
            thread.Join();
            // Join has already waited for the worker, so error holds its final value before it is
            // thrown again here.
            if (error != null)
                throw error;
        }

        public void Dispose()
        {
            // The platform is disposed while the board is still plugged in; only then is the board
            // removed.
            Platform.Dispose();
            Board.Unplug();
        }
    }
}
