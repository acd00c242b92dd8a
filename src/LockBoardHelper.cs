using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// class to automatically lock and unlock a board with Using
    /// </summary>
    class LockBoardHelper : DisposableClass
    {
        private IClibPlatformAccess platformAccess;
        private bool isLocked;

        /// <summary>
        /// constructor
        /// </summary>
        public LockBoardHelper(IClibPlatformAccess platformAccess)
        {
            this.platformAccess = platformAccess;
        }

        /// <summary>
        /// Locks the board
        /// </summary>
        /// <param name="error">output for the error if failed or 0 if no error</param>
        /// <returns>true if locked</returns>
        public bool SafeLockBoard(out int error)
        {
            error = 0;
            // A second call on an already locked helper returns true without locking again. After
            // disposal, the method always returns the current state without trying to lock.
            if (!isLocked && !Disposed)
            {
                try
                {
                    platformAccess.ClibAccess.LockBoard();
                    isLocked = true;
                }
                catch (ClibAccessException errEx)
                {
                    // On failure isLocked stays false and the caller gets the board error code.
                    error = errEx.DspErrorCode;
                }
            }
            return isLocked;
        }

        /// <summary>
        /// disposes the board and unlocks it
        /// </summary>
        /// <param name="disposing">is true if dispose is called by disposing method</param>
        protected override void Dispose(bool disposing)
        {
            if (isLocked)
            {
                try
                {
                    // The board is unlocked only if this instance locked it, so disposing an
                    // unlocked helper does not touch the board.
                    platformAccess.ClibAccess.UnlockBoard();
                    isLocked = false;
                }
                catch (ClibAccessException)
                {
                    // If unlocking fails, the access reference is dropped and isLocked stays true.
                    platformAccess = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
