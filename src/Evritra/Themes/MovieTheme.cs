using System;

namespace Evritra.Themes
{
    /// <summary>
    /// Watches for user idle time on behalf of a movie theme and hands on the IdleTimer's events.
    /// </summary>
    internal class MovieTheme : IDisposable
    {
        private const int NumMillisecondsBetweenIdleChecks = 1000;
        private const int NumMillisecondsBeforeIdle = 2 * 60 * 1000;
        // While idle, input is checked less often.
        private const int NumMillisecondsBetweenIdleChecksWhenIdle = 2000;

        private readonly IdleTimer m_IdleTimer = new IdleTimer(NumMillisecondsBetweenIdleChecks, NumMillisecondsBeforeIdle, NumMillisecondsBetweenIdleChecksWhenIdle);

        // Raised on a thread-pool thread, as IdleTimer raises them.
        public event EventHandler IdleTimeElapsed
        {
            add { m_IdleTimer.IdleTimeElapsed += value; }
            remove { m_IdleTimer.IdleTimeElapsed -= value; }
        }

        public event EventHandler IdleTimeReset
        {
            add { m_IdleTimer.IdleTimeReset += value; }
            remove { m_IdleTimer.IdleTimeReset -= value; }
        }

        public void Dispose()
        {
            m_IdleTimer.Dispose();
        }
    }
}
