// Stand-in for the platform manager's foundation library: the automation flag and the disposable base class.
using System;

namespace torneTec.PlatformManagement.Foundation
{
    /// <summary>
    /// Marks the calls on this thread as coming from automation (or not) while it is alive; disposing it
    /// restores the mark that was there before.
    /// </summary>
    public sealed class AutomationFlag : IDisposable
    {
        [ThreadStatic]
        private static bool s_isAutomated;

        private readonly bool previous;

        public AutomationFlag(bool isAutomated)
        {
            previous = s_isAutomated;
            s_isAutomated = isAutomated;
        }

        /// <summary>True while an automation flag set to true is alive on this thread.</summary>
        public static bool IsAutomated
        {
            get { return s_isAutomated; }
        }

        public void Dispose()
        {
            s_isAutomated = previous;
        }
    }
}

namespace torneTec.PlatformManagement.Foundation.Utils
{
    /// <summary>Base class of the disposable helpers.</summary>
    public abstract class DisposableClass : IDisposable
    {
        public bool Disposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }
}
