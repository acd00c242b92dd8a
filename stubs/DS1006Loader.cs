// Stand-in for the DS1006 application loader: reads the application file it is given, reports progress
// and puts the application on the simulated board, in RAM or in flash.
using System;
using System.IO;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;

namespace torneTec.PlatformManagement.Loader
{
    public class DS1006Loader : IPNGLoader, IPNGLoaderProgress
    {
        /// <summary>The bytes of the application file that make one progress step.</summary>
        private const int BlockSize = 256;

        private readonly int boardIndex;
        private ClibPlatformAccess access;

        public DS1006Loader(int boardIndex)
        {
            this.boardIndex = boardIndex;
        }

        public event EventHandler<PNGLoaderEventArgs> Progressed;

        /// <summary>Binds the loader to the clib access; fails without a driver or for another board.</summary>
        public bool InitLoader(IntPtr driverHandle, Func<IClibAccess> clibAccess)
        {
            access = driverHandle == IntPtr.Zero ? null : clibAccess() as ClibPlatformAccess;
            return access != null && access.Board.PortAddress == boardIndex;
        }

        public bool StartHardwareCheckLoop()
        {
            if (access == null)
                return false;
            access.WritableBoard.Run(null);
            return true;
        }

        /// <summary>Reads the file block by block (ShowProgress), then writes it to the board (BackgroundLoading).</summary>
        public bool LoadApplication(string applicationFullPath, bool toFlash)
        {
            if (access == null || !File.Exists(applicationFullPath))
                return false;
            byte[] image = File.ReadAllBytes(applicationFullPath);
            if (image.Length == 0)
                return false;
            int steps = (image.Length + BlockSize - 1) / BlockSize;
            Report(PNGLoaderProcessReason.ShowProgress, steps, "Reading " + Path.GetFileName(applicationFullPath));
            SimulatedBoard board = access.WritableBoard;
            Report(PNGLoaderProcessReason.BackgroundLoading, steps, toFlash ? "Programming the flash" : "Loading into RAM");
            board.Load(applicationFullPath, toFlash);
            return true;
        }

        public bool ClearFlash()
        {
            if (access == null)
                return false;
            access.WritableBoard.FlashApplication = null;
            return true;
        }

        private void Report(PNGLoaderProcessReason reason, int steps, string description)
        {
            for (int step = 1; step <= steps; step++)
            {
                EventHandler<PNGLoaderEventArgs> progressed = Progressed;
                if (progressed != null)
                    progressed(this, new PNGLoaderEventArgs(reason, step, steps, description));
            }
        }
    }
}
