/*
 * Stops, restarts and reloads a real-time application on a DS1006 board through the Clib platform
 * access and the loader inherited from the base class. StopRtp soft-restarts a running program in
 * a fixed order: init the loader, unlock the program, write the current DSP application back,
 * restart the hardware check loop and then poll until the board is ready. After a successful
 * restart the matching IO sub-boards get a DSP reset flag. Most board calls run inside a
 * LockBoardHelper scope, which locks the board and unlocks it when disposed.
 * LoadRealTimeApplication stops the program, loads the new file under a board lock and turns
 * loader progress into 0–100 percent DownloadProgressed events.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.Misc;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using PlatformInterfaces = torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// Interface to downlod an application
    /// </summary>
    public sealed class DS1006DownloadManager : PhsDownloadManager
    {
        #region Private fields

        #endregion

        #region Constructor

        /// <summary>
        /// Passes every argument on to the base class; this class adds no state of its own.
        /// </summary>
        public DS1006DownloadManager(PlatformInterfaces.IPNGLoader source, IPlatformObject platform,
            torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper msgWrapper,
            EventHandler<RtaLoadProgressEventArgs> progressEventHandler,
            IClibPlatformAccess platformAccess, IntPtr driverHandle)
            : base(source, platform, msgWrapper, progressEventHandler, platformAccess, driverHandle)
        {

        }

        #endregion

        #region private members

        #endregion

        #region internal members

        #endregion

        #region protected members

        /// <summary>
        /// Stops the Rtp
        /// </summary>
        /// <param name="platformAccess">Clib platform access</param>
        /// <param name="driverHandle">driver handle</param>
        /// <returns>True if the process was (stopped properly)/(already stopped), false on error</returns>
        public override bool StopRtp(IClibPlatformAccess platformAccess, IntPtr driverHandle)
        {
            // Stays false unless the soft restart succeeds or nothing is running.
            bool retVal = false;
            // A program that is not running needs no restart, so the method returns true without
            // touching the board.
            if (IsRunning(platformAccess))
            {
                // The IO boards are reset only after a successful restart, so a failed restart
                // leaves their DSP state as it was.
                retVal = SoftRestartRtp(platformAccess, driverHandle);
                if (retVal)
                {
                    // Only the boolean from the soft restart decides the result; the IO reset
                    // returns nothing.
                    ResetIOBoards(platformAccess);
                }
            }
            else
            {
                // Nothing to stop counts as success.
                retVal = true;
            }
            return retVal;
        }

        private void ResetIOBoards(IClibPlatformAccess platformAccess)
        {
            //Workaround to reconfigure IO boards after application downoald. Target with I/O boards need this code to run properly. Without this code application can not run after first
            //run if the application is downloaded to target instead of been directly loaded.
            const int PHS_BT_DS2302 = 21;
            // The two constants are compared with the integer each sub-item returns from its own
            // GetType method, not the .NET runtime type.
            const int PHS_BT_DS2301 = 10;

            // A null platform access or a null SubItems list makes this a no-op.
            if (platformAccess != null && platformAccess.SubItems != null)
            {
                // Every sub-item whose type code equals either constant is selected; the others
                // are left alone.
                foreach (var item in platformAccess.SubItems.Where(x => x.GetType() == PHS_BT_DS2302 || x.GetType() == PHS_BT_DS2301))
                {
                    // Sets the "ResetDSPs" property to true on each selected sub-item.
                    item.SetProperty("ResetDSPs", true);
                }
            }

            //END Workaround
        }

        /// <summary>
        /// Runs the restart as separate steps and stops at the first failure, so a later step never
        /// runs on a board left in an unknown state.
        /// </summary>
        private bool SoftRestartRtp(IClibPlatformAccess platformAccess, IntPtr driverHandle)
        {
            bool ok = false;

            // The resetting notice is sent first, so it is reported even when InitLoader then
            // fails.
            MessageWrapper.Submit(new InfoResetting(OwnerPlatform.PoName).NewMessageWithModuleName(OwnerPlatform.PoName));
            // The loader gets the driver handle and a lambda that reads ClibAccess only when
            // called; a false result skips every later step.
            ok = Loader.InitLoader(driverHandle, () => platformAccess.ClibAccess);
            if (ok)
            {
                // The first lock scope only unlocks the program, and disposing the helper releases
                // the board before the next step locks it again.
                using (LockBoardHelper clibLock = new LockBoardHelper(platformAccess))
                {
                    int error;
                    // A lock failure with error 0 is not reported, but ok stays false and the
                    // method returns false below.
                    ok = clibLock.SafeLockBoard(out error);
                    if (ok)
                    {
                        try
                        {
                            // A ClibAccessException here sets ok to false and sends the DSP error
                            // code as a ClibError message.
                            platformAccess.ClibAccess.UnlockProgram();
                        }
                        catch (ClibAccessException errEx)
                        {
                            ok = false;
                            // Each error message is tagged with the platform's PoName as its
                            // module name.
                            MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                        }
                    }
                    else if (error != 0)
                    {
                        MessageWrapper.Submit(new ClibError(error).NewMessageWithModuleName(OwnerPlatform.PoName));
                    }
                }

                // Stops before writing the application back if the unlock or the lock failed.
                if (!ok)
                    return false;
                // A new helper and a new lock are used for writing the application back, separate
                // from the unlock step above.
                using (LockBoardHelper clibLock = new LockBoardHelper(platformAccess))
                {
                    int error;
                    ok = clibLock.SafeLockBoard(out error);
                    if (ok)
                    {
                        try
                        {
                            string applicationTag;
                            // Reads the name and tag of the current DSP application and writes the
                            // same pair straight back.
                            string applicationName = platformAccess.ClibAccess.GetDspApp(out applicationTag);
                            platformAccess.ClibAccess.SetDSPApp(applicationName, applicationTag);
                        }
                        catch (ClibAccessException errEx)
                        {
                            ok = false;
                            MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                        }
                    }
                    else if (error != 0)
                    {
                        MessageWrapper.Submit(new ClibError(error).NewMessageWithModuleName(OwnerPlatform.PoName));
                    }
                }

                // A failed write-back stops the restart before the check loop is started.
                if (!ok)
                    return false;

                // Passes the real loader, so the loader's own StartHardwareCheckLoop is used
                // instead of RestartDSP, followed by a boot-state wait of up to about 2000 ms.
                ok = StartHardwareCheckLoop(Loader, platformAccess, 2000);
                // Runs even when ok is false; only the result of the check loop start above is
                // returned.
                WaitForCfgSectionValid(platformAccess, 2000);
            }
            return ok;
        }

        /// <summary>
        /// Does the final reset 
        /// </summary>
        /// <returns>true in case of success</returns>
        public bool PullResetLine()
        {
            // With no PlatformAccess the method does nothing and still returns true.
            if (PlatformAccess != null)
            {
                using (LockBoardHelper clibLock = new LockBoardHelper(PlatformAccess))
                {
                    int error = 0;
                    // A failed lock is reported when it has an error code, but the method still
                    // returns true.
                    bool ok = clibLock.SafeLockBoard(out error);
                    if (ok)
                    {
                        try
                        {
                            // Only a ClibAccessException from this reset makes the method return
                            // false.
                            PlatformAccess.ResetDSP(true);
                        }
                        catch (ClibAccessException errEx)
                        {
                            MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                            return false;
                        }
                    }
                    else if (error != 0)
                    {
                        MessageWrapper.Submit(new ClibError(error).NewMessageWithModuleName(OwnerPlatform.PoName));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes HW Check Loop keyword
        /// </summary>
        /// <returns>true in case of success</returns>
        public bool WriteHWCheckLoopKeyword()
        {
            // Nothing is locked here; the keyword write goes straight to PlatformAccess.
            bool ok = true;
            try
            {
                PlatformAccess.WriteHWCheckLoopKeyword();
            }
            catch (ClibAccessException errEx)
            {
                // The DSP error code is reported and the method returns false.
                MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Starts the Hardware Check Loop
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <returns>true in case of success</returns>
        public bool StartHWCheckLoop(int timeout)
        {
            // Stays false when the helper has no platform access.
            bool ok = false;
            // Opens its own Clib connection from BoardIndex, ConnectionType and ObjectFactory
            // instead of using the PlatformAccess property, and disposing the helper closes it.
            using (ClibAccessHelper clibAccess = new ClibAccessHelper(BoardIndex, ConnectionType, ObjectFactory))
            {
                if (clibAccess.PlatformAccess != null)
                {
                    ok = StartHWCheckLoop(clibAccess.PlatformAccess, clibAccess.DriverHandle, timeout);
                }
            }
            return ok;
        }
        /// <summary>
        /// Follows the same order as the soft restart, but restarts the DSP directly instead of
        /// through the loader, and resets the IO boards once the restart succeeds.
        /// </summary>
        private bool StartHWCheckLoop(IClibPlatformAccess platformAccess, IntPtr driverHandle, int timeout)
        {
            bool ok = false;

            MessageWrapper.Submit(new InfoResetting(OwnerPlatform.PoName).NewMessageWithModuleName(OwnerPlatform.PoName));
            // A failed loader init returns false before any lock is taken.
            ok = Loader.InitLoader(driverHandle, () => platformAccess.ClibAccess);
            if (ok)
            {
                using (LockBoardHelper clibLock = new LockBoardHelper(platformAccess))
                {
                    int error;
                    // This lock is still held when the call below creates a second LockBoardHelper
                    // and locks the board again.
                    ok = clibLock.SafeLockBoard(out error);
                    if (ok)
                    {
                        try
                        {
                            // A null loader selects the RestartDSP path in StartHardwareCheckLoop,
                            // which gets the same timeout for the restart and for the boot-state
                            // wait.
                            ok = StartHardwareCheckLoop(null, platformAccess, timeout);
                            if(ok)
                            {
                                // The IO boards get their DSP reset flag only after the boot state
                                // was reached or the wait was skipped.
                                ResetIOBoards(platformAccess);
                            }
                        }
                        catch (ClibAccessException errEx)
                        {
                            ok = false;
                            MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                        }
                    }
                    else if (error != 0)
                    {
                        MessageWrapper.Submit(new ClibError(error).NewMessageWithModuleName(OwnerPlatform.PoName));
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// A non-null loader starts the check loop through the loader; a null one restarts the DSP
        /// through Clib. Both run under a board lock, which is released before the boot-state wait
        /// takes its own.
        /// </summary>
        private bool StartHardwareCheckLoop(PlatformInterfaces.IPNGLoader loader, IClibPlatformAccess platformAccess, int timeout)
        {
            bool ok = false;
            bool lockOk = true;
            using (LockBoardHelper clibLockHelper = new LockBoardHelper(platformAccess))
            {
                int error;
                // A failed lock leaves ok false, and the wait below is skipped.
                lockOk = clibLockHelper.SafeLockBoard(out error);
                if (!lockOk)
                {
                    if (error != 0)
                    {
                        MessageWrapper.Submit(new ClibError(error).NewMessageWithModuleName(OwnerPlatform.PoName));
                    }
                }
                else
                {
                    if (loader != null)
                    {
                        // Exceptions from the loader are not caught here.
                        ok = loader.StartHardwareCheckLoop();
                    }
                    else
                    {
                        try
                        {
                            // Only a ClibAccessException is caught; it is reported and ok stays
                            // false.
                            platformAccess.RestartDSP(timeout);
                            ok = true;
                        }
                        catch (ClibAccessException errEx)
                        {
                            MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                        }
                    }
                }
            }
            // The boot-state wait runs only after a successful loader start or restart. A timeout
            // of 0 or less skips the wait and returns that result directly.
            if (ok)
            {
                if (timeout > 0)
                {
                    ok = WaitForHardwareCheckLoop(platformAccess, timeout);
                }
            }
            return ok;
        }

        /// <summary>
        /// Waits until the hardware check loop has finished the initialization of the modular IO devices via C-Code 
        /// (no effect when there are no modular IO devices)
        /// </summary>
        /// <param name="timeout">timeout</param>
        public bool WaitForHardwareCheckLoop(int timeout)
        {
            // Polls the boot state first and the config section second, each with the full
            // timeout, so the call can take about twice the timeout.
            bool ok = WaitForHardwareCheckLoop(PlatformAccess, timeout);
            if (ok)
                ok = WaitForCfgSectionValid(PlatformAccess, timeout);
            return ok;
        }

        /// <summary>
        /// Returns false at once when the lock fails; otherwise returns the last
        /// IsConfigSectionValid result after polling.
        /// </summary>
        private bool WaitForCfgSectionValid(IClibPlatformAccess iClibPlatformAccess, int timeout)
        {
            bool ok = false;
            using (LockBoardHelper clibLock = new LockBoardHelper(iClibPlatformAccess))
            {
                int error;
                bool lockOk = clibLock.SafeLockBoard(out error);
                if (lockOk)
                {
                    bool isCfgSectionValid = false;
                    //Calc time of polling
                    int timeOutCounter = timeout / 100;
                    isCfgSectionValid = iClibPlatformAccess.IsConfigSectionValid();
                    // Stops as soon as the section is valid or the retry count reaches zero.
                    while (!isCfgSectionValid && (timeOutCounter > 0))
                    {
                        Thread.Sleep(100);
                        isCfgSectionValid = iClibPlatformAccess.IsConfigSectionValid();
                        --timeOutCounter;
                    }
                    // The result is the last value read, so a section that turns valid on the
                    // final check still counts.
                    ok = isCfgSectionValid;
                }
            }
            return ok;
        }

        /// <summary>
        /// Polls the boot state under a board lock until it equals the ready constant or the
        /// retries run out; a failed lock returns false.
        /// </summary>
        private bool WaitForHardwareCheckLoop(IClibPlatformAccess platformAccess, int timeout)
        {
            // Only this exact boot-state value counts as ready; every other value keeps the loop
            // polling.
            const UInt32 PHS_BS_BOOT_READY = 10;
            bool ok = false;
            using (LockBoardHelper clibLock = new LockBoardHelper(platformAccess))
            {
                int error;
                bool lockOk = clibLock.SafeLockBoard(out error);
                if (lockOk)
                {
                    UInt32 bootStateReady = 0;
                    //Calc time of polling
                    int timeOutCounter = timeout / 100;
                    bootStateReady = platformAccess.GetBootState();
                    while (!(bootStateReady == PHS_BS_BOOT_READY) && (timeOutCounter > 0))
                    {
                        Thread.Sleep(100);
                        bootStateReady = platformAccess.GetBootState();
                        --timeOutCounter;
                    }
                    // Exactly equal to the ready constant; a later state value is not accepted.
                    ok = (bootStateReady == PHS_BS_BOOT_READY);
                }
            }
            return ok;
        }

        /// <summary>
        /// Checks if an application is terminated
        /// </summary>
        /// <returns>True if application is in state Terminated or NotLoaded, false otherwise</returns>
        public bool IsMemberApplicationTerminated()
        {
            // Checks through the PlatformAccess property; a null value gives false.
            return IsMemberApplicationTerminated(PlatformAccess);
        }

        private bool IsMemberApplicationTerminated(IClibPlatformAccess platformAccess)
        {
            bool appTerminated = false;
            if (platformAccess != null)
            {
                try
                {
                    // Any state value above 1 counts as terminated; 0 and 1 do not.
                    int appState = platformAccess.GetLoadedApplicationState();
                    if (appState > 1)
                    {
                        appTerminated = true;
                    }
                    else
                    {
                        appTerminated = false;
                    }
                }
                catch (ClibAccessException)
                {
                    //Do nothing here - but no application terminated is the same result than no application. Should be enough for this method
                }
            }
            // Stays false on null access or a ClibAccessException.
            return appTerminated;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Event to signal loading progress
        /// </summary>
        public override event EventHandler<RtaLoadProgressEventArgs> DownloadProgressed;

        /// <summary>
        /// Raises a single Busy event at 0 percent with an empty message, but only when the event
        /// has subscribers.
        /// </summary>
        private void StartDownloadProgress(string application)
        {
            if (DownloadProgressed != null)
            {
                RtaLoadProgressEventArgs progEventArgs = new RtaLoadProgressEventArgs(0);
                progEventArgs.Application = application;
                progEventArgs.Message = "";
                progEventArgs.Status = PNGDownloadStatus.Busy;
                // An empty callback is passed for exceptions raised by the handlers.
                DynamicDelegateInvoker.InvokeEvent<RtaLoadProgressEventArgs, Exception>(DownloadProgressed, this, progEventArgs, (InvokeExceptionInfo<EventHandler<RtaLoadProgressEventArgs>> exInfo) =>
                {
                });
            }
        }

        /// <summary>
        /// Raises a Ready event at 100 percent; it is called from the finally block below, so it
        /// also fires after a failed load.
        /// </summary>
        private void StopDownloadProgress(string application)
        {
            if (DownloadProgressed != null)
            {
                RtaLoadProgressEventArgs progEventArgs = new RtaLoadProgressEventArgs(100);
                progEventArgs.Application = application;
                progEventArgs.Message = "";
                progEventArgs.Status = PNGDownloadStatus.Ready;
                DynamicDelegateInvoker.InvokeEvent<RtaLoadProgressEventArgs, Exception>(DownloadProgressed, this, progEventArgs, (InvokeExceptionInfo<EventHandler<RtaLoadProgressEventArgs>> exInfo) =>
                {
                });
            }
        }

        /// <summary>
        /// Loads a real-time application
        /// </summary>
        /// <param name="application">filename</param>
        /// <param name="steerer">steerer</param>
        public override PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer)
        {
            // Error is returned unless the loader, the platform access, the loader init and the
            // steerer step all succeed.
            PNGDownloadResult retVal = PNGDownloadResult.Error;
            using (ClibAccessHelper clibHelper = new ClibAccessHelper(BoardIndex, ConnectionType, ObjectFactory))
            {
                // The Clib connection is opened here and closed when the helper is disposed at the
                // end of the method.
                if (Loader != null && clibHelper.PlatformAccess != null)
                {
                    bool ok = Loader.InitLoader(clibHelper.DriverHandle, () => clibHelper.PlatformAccess.ClibAccess);
                    if (ok)
                    {
                        // The steerer step may set retVal itself; when it returns false, that
                        // value is returned as it is.
                        ok = GetLoadBehaviorFromSteerer(application, steerer, clibHelper, out retVal);
                        if (ok)
                        {
                            // A null result is not checked before the handler is attached below.
                            PlatformInterfaces.IPNGLoaderProgress progressInterface = Loader as PlatformInterfaces.IPNGLoaderProgress;
                            // Captured by the closure, so an event with any other reason repeats
                            // the last percentage.
                            int currentSteps = 0;
                            EventHandler<PNGLoaderEventArgs> handler = (sender, e) =>
                            {
                                if (DownloadProgressed != null)
                                {
                                    switch (e.Reason)
                                    {
                                        case PNGLoaderProcessReason.BackgroundLoading:
                                            // Background loading fills 50–100 percent: Progress 30
                                            // of TotalSteps 60 gives 3000/60 = 50, halved to 25,
                                            // plus 50 = 75.
                                            currentSteps = 50 + (e.Progress * 100) / e.TotalSteps / 2;
                                            break;
                                        case PNGLoaderProcessReason.ShowProgress:
                                            // Foreground progress fills 0–50 percent; the same 30
                                            // of 60 gives 25. Integer division truncates: 1 of 3
                                            // gives 100/3 = 33, then 16.
                                            currentSteps = (e.Progress * 100) / e.TotalSteps / 2;
                                            break;
                                    }
                                    RtaLoadProgressEventArgs progEventArgs = new RtaLoadProgressEventArgs(currentSteps);
                                    progEventArgs.Application = application;
                                    progEventArgs.Message = e.Description;
                                    progEventArgs.Status = PNGDownloadStatus.Busy;
                                    DynamicDelegateInvoker.InvokeEvent<RtaLoadProgressEventArgs, Exception>(DownloadProgressed, this, progEventArgs, (InvokeExceptionInfo<EventHandler<RtaLoadProgressEventArgs>> exInfo) =>
                                    {
                                    });
                                }
                            };
                            // Attached before the load starts and detached in the finally block,
                            // so the handler never stays on the shared loader after this call.
                            progressInterface.Progressed += handler;
                            StartDownloadProgress(application);
                            // Stops the running program before the board is locked for the load,
                            // because StopRtp takes and releases its own locks.
                            bool loadOk = StopRtp(clibHelper.PlatformAccess, clibHelper.DriverHandle);
                            try
                            {
                                //Use a wait cursor during application download
                                Cursor.Current = Cursors.WaitCursor;
                                //Lock clib
                                //Clib is no long allowing concurrent access
                                clibHelper.PlatformAccess.ClibAccess.LockBoard();
                                //------------Lock Area--------------
                                bool isTargetFlash = (bool)steerer.Query("ApplicationTargetFlash", new object[] { });
                                // The target-flash flag comes from the steerer query
                                // "ApplicationTargetFlash" and is cast to bool, so any other
                                // result type throws.
                                loadOk = Loader.LoadApplication(application, isTargetFlash);
                                // Success only when the loader reports true; a Clib exception
                                // leaves retVal at its earlier value.
                                retVal = loadOk ? PNGDownloadResult.Success : PNGDownloadResult.Error;
                            }
                            catch (ClibAccessException errEx)
                            {
                                // Other exception types pass through once the finally block has
                                // run.
                                MessageWrapper.Submit(new ClibError(errEx.DspErrorCode).NewMessageWithModuleName(OwnerPlatform.PoName));
                            }
                            finally
                            {
                                // This runs even when LockBoard threw, so UnlockBoard may be
                                // called on a board that was never locked here.
                                clibHelper.PlatformAccess.ClibAccess.UnlockBoard();
                                // Detaches the handler and sends the 100 percent Ready event
                                // whether the load worked or not.
                                progressInterface.Progressed -= handler;
                                StopDownloadProgress(application);
                                // Puts back the default cursor after the wait cursor used during
                                // the load.
                                Cursor.Current = Cursors.Default;
                            }
                            if (retVal == PNGDownloadResult.Success)
                            {
                                // Registers the application only after a successful load, outside
                                // the locked area.
                                SetDSPApp(application, clibHelper.PlatformAccess);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Opens its own Clib connection and resets the IO boards without stopping or restarting
        /// the program.
        /// </summary>
        internal void ResetIO()
        {
            using (ClibAccessHelper clibAccess = new ClibAccessHelper(BoardIndex, ConnectionType, ObjectFactory))
            {
                if (clibAccess.PlatformAccess != null)
                {
                    ResetIOBoards(clibAccess.PlatformAccess);
                }
            }

        }
        #endregion
    }
}
