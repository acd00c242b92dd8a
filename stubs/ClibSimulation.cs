// Stand-in for the board's access library (clib) and for the DS1006 board itself: a simulated board that
// is plugged in at a connection type and port address, and the clib accesses that reach it. The board's
// state follows what is done to it (load, restart, reset, hardware check loop, clear flash).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.PlatformManagement.Automation;

namespace torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess
{
    /// <summary>A simulated DS1006 processor board (one core of a multicore board).</summary>
    public class SimulatedBoard
    {
        public const int ApplicationRunning = 0;
        public const int ApplicationStopped = 1;
        public const int ApplicationTerminated = 2;
        public const int ApplicationNotLoaded = 3;
        public const uint BootReady = 10;
        public const uint BootHeldInReset = 0;

        private static readonly List<SimulatedBoard> s_plugged = new List<SimulatedBoard>();

        public SimulatedBoard()
        {
            Properties = new Dictionary<string, object>();
            SubItems = new List<ClibSubItem>();
            OptionalCPUs = new List<int>();
            ApplicationState = ApplicationNotLoaded;
            BootState = BootReady;
            ConfigSectionValid = true;
        }

        public InterfaceConnectionType ConnectionType { get; private set; }
        public int PortAddress { get; private set; }

        /// <summary>The values GetBoardProperty reads, such as ProcessorType or HasGigalinkModule.</summary>
        public Dictionary<string, object> Properties { get; private set; }
        public List<ClibSubItem> SubItems { get; private set; }
        public List<int> OptionalCPUs { get; private set; }

        /// <summary>Set for a core of a multicore board only.</summary>
        public ClibMcInformation McInformation { get; set; }
        public int ApplicationState { get; set; }
        public uint BootState { get; set; }
        public bool ConfigSectionValid { get; set; }
        public bool CheckLoopKeyword { get; set; }
        public string FlashApplication { get; set; }
        public string DspApp { get; set; }
        public string DspAppTag { get; set; }

        /// <summary>The access that holds the board lock, if any.</summary>
        internal ClibPlatformAccess LockOwner { get; set; }

        public bool IsPlugged
        {
            get { lock (s_plugged) return s_plugged.Contains(this); }
        }

        public void Plug(InterfaceConnectionType connectionType, int portAddress)
        {
            lock (s_plugged)
            {
                if (Find(connectionType, portAddress) != null)
                    throw new InvalidOperationException("A board is plugged in at that place already.");
                ConnectionType = connectionType;
                PortAddress = portAddress;
                s_plugged.Add(this);
            }
        }

        public void Unplug()
        {
            lock (s_plugged) s_plugged.Remove(this);
        }

        public static SimulatedBoard Find(InterfaceConnectionType connectionType, int portAddress)
        {
            lock (s_plugged)
                return s_plugged.FirstOrDefault(b => b.ConnectionType == connectionType && b.PortAddress == portAddress);
        }

        /// <summary>Starts the application, or with null leaves the board without one; the board is boot ready.</summary>
        internal void Run(string application)
        {
            ApplicationState = application == null ? ApplicationNotLoaded : ApplicationRunning;
            Properties["ApplicationName"] = application == null ? null : Path.GetFileNameWithoutExtension(application);
            Properties["ApplicationFullPath"] = application;
            BootState = BootReady;
        }

        /// <summary>A restart runs the hardware check loop once its keyword is written, else the flash application.</summary>
        internal void Restart()
        {
            Run(CheckLoopKeyword ? null : FlashApplication);
            CheckLoopKeyword = false;
        }

        internal void Reset(bool holdInReset)
        {
            if (!holdInReset)
            {
                Restart();
                return;
            }
            Run(null);
            BootState = BootHeldInReset;
        }

        internal void Load(string application, bool toFlash)
        {
            if (toFlash)
                FlashApplication = application;
            Run(application);
        }
    }

    /// <summary>A simulated I/O board behind the processor board.</summary>
    public class ClibSubItem : IClibSubItem
    {
        private readonly int typeCode;

        public ClibSubItem(int typeCode, string boardType, string alias)
        {
            this.typeCode = typeCode;
            Properties = new Dictionary<string, object>();
            Properties["BoardType"] = boardType;
            Properties["Alias"] = alias;
        }

        public Dictionary<string, object> Properties { get; private set; }

        public new int GetType()
        {
            return typeCode;
        }

        public object GetProperty(string name)
        {
            object value;
            Properties.TryGetValue(name, out value);
            return value;
        }

        public void SetProperty(string name, object value)
        {
            Properties[name] = value;
        }
    }

    public class ClibMcInformation : IClibMcInformation
    {
        public ClibMcInformation(int currentCoreNumber, int availableCoreNumber, int totalCoreNumber)
        {
            CurrentCoreNumber = currentCoreNumber;
            AvailableCoreNumber = availableCoreNumber;
            TotalCoreNumber = totalCoreNumber;
        }

        public int CurrentCoreNumber { get; private set; }
        public int AvailableCoreNumber { get; private set; }
        public int TotalCoreNumber { get; private set; }
    }

    public class ClibPlatformInfo : IClibPlatformInfo
    {
        public ClibPlatformInfo(InterfaceConnectionType connectionType, int portAddress)
        {
            ConnectionType = connectionType;
            PortAddress = portAddress;
        }

        public InterfaceConnectionType ConnectionType { get; private set; }
        public int PortAddress { get; private set; }
    }

    /// <summary>Opens clib accesses to the plugged boards.</summary>
    public class ClibAccessManagement
    {
        /// <summary>The simulated driver's handle, set once an access was opened.</summary>
        public IntPtr DriverHandle { get; private set; }

        /// <summary>
        /// Opens an access to the board at the given place, or returns null where none is plugged in.
        /// Each access of the simulated clib is a separate one, so newAccess changes nothing.
        /// </summary>
        public IClibPlatformAccess CreatePlatformAccess(IClibPlatformInfo info, bool newAccess)
        {
            SimulatedBoard board = SimulatedBoard.Find(info.ConnectionType, info.PortAddress);
            if (board == null)
                return null;
            DriverHandle = new IntPtr(1);
            return new ClibPlatformAccess(board);
        }
    }

    /// <summary>
    /// One access to a simulated board. Its lock nests; while it holds the lock, other accesses can
    /// neither lock nor change the board. Every call fails once the board is unplugged or the access closed.
    /// </summary>
    public sealed class ClibPlatformAccess : IClibPlatformAccess, IClibAccess
    {
        public const int ErrorNoBoard = 0x101;
        public const int ErrorBoardLocked = 0x102;

        private readonly SimulatedBoard board;
        private int lockCount;
        private bool closed;

        public ClibPlatformAccess(SimulatedBoard board)
        {
            this.board = board;
        }

        internal SimulatedBoard Board
        {
            get
            {
                if (closed || !board.IsPlugged)
                    throw new ClibAccessException(ErrorNoBoard, "The board cannot be reached.");
                return board;
            }
        }

        /// <summary>The board, for a change that the lock of another access forbids.</summary>
        internal SimulatedBoard WritableBoard
        {
            get
            {
                SimulatedBoard target = Board;
                if (target.LockOwner != null && target.LockOwner != this)
                    throw new ClibAccessException(ErrorBoardLocked, "The board is locked by another access.");
                return target;
            }
        }

        public IClibAccess ClibAccess
        {
            get { return this; }
        }

        public IEnumerable<IClibSubItem> SubItems
        {
            get { return Board.SubItems; }
        }

        public IClibMcInformation McInformation
        {
            get { return Board.McInformation; }
        }

        public void ResetDSP(bool holdInReset)
        {
            WritableBoard.Reset(holdInReset);
        }

        public void RestartDSP(int timeout)
        {
            WritableBoard.Restart();
        }

        public void WriteHWCheckLoopKeyword()
        {
            WritableBoard.CheckLoopKeyword = true;
        }

        public bool IsConfigSectionValid()
        {
            return Board.ConfigSectionValid;
        }

        public uint GetBootState()
        {
            return Board.BootState;
        }

        public int GetLoadedApplicationState()
        {
            return Board.ApplicationState;
        }

        public object GetBoardProperty(string name)
        {
            object value;
            Board.Properties.TryGetValue(name, out value);
            return value;
        }

        public string GetBootFirmwareVersion()
        {
            return GetBoardProperty("BootFirmwareVersion") as string;
        }

        public object GetGigalinkNeighbors()
        {
            return GetBoardProperty("GigalinkNeighbors");
        }

        public void ClearOptionalCPUArray()
        {
            WritableBoard.OptionalCPUs.Clear();
        }

        public void WriteOptionalCPUArray(IList<int> serialNumbers)
        {
            SimulatedBoard target = WritableBoard;
            target.OptionalCPUs.Clear();
            target.OptionalCPUs.AddRange(serialNumbers);
        }

        public void LockBoard()
        {
            WritableBoard.LockOwner = this;
            lockCount++;
        }

        public void UnlockBoard()
        {
            if (lockCount > 0 && --lockCount == 0)
                board.LockOwner = null;
        }

        /// <summary>The simulated board keeps no program lock, so this only checks that it is there.</summary>
        public void UnlockProgram()
        {
            _ = WritableBoard;
        }

        public string GetDspApp(out string applicationTag)
        {
            applicationTag = Board.DspAppTag;
            return board.DspApp;
        }

        public void SetDSPApp(string applicationName, string applicationTag)
        {
            SimulatedBoard target = WritableBoard;
            target.DspApp = applicationName;
            target.DspAppTag = applicationTag;
        }

        /// <summary>Closes the access and releases its lock.</summary>
        public void Dispose()
        {
            if (lockCount > 0)
                board.LockOwner = null;
            lockCount = 0;
            closed = true;
        }
    }
}
