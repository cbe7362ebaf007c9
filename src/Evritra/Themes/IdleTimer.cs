/*
 * Watches how long the user has gone without keyboard or mouse input and raises events when the
 * machine turns idle and when input resumes. A System.Timers.Timer polls
 * GetLastInputTimeInMilliseconds, and timer_Elapsed compares the result against
 * NumMillisecondsBeforeIdle. A single flag records which state was last announced, so each event
 * fires once per transition. On each transition the polling interval switches between the normal
 * and the idle period. Dispose stops and releases the timer, after which pausing and restarting do
 * nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using Evritra.SimpleTapResources;
using Evritra.TVT.Core.Logging;

namespace Evritra.Themes
{
    internal class IdleTimer : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose, so PauseTimer, RestartTimer and SetInterval all check it before
        /// use.
        /// </summary>
        private Timer m_timer;
        public int NumMillisecondsBetweenIdleChecks { get; private set; }
        public int NumMillisecondsBeforeIdle { get; private set; }
        public int NumMillisecondsBetweenIdleChecksWhenIdle { get; private set; }

        private bool m_disposed;
        /// <summary>
        /// Records which state was last reported, so IdleTimeElapsed and IdleTimeReset each fire
        /// once per change instead of on every tick.
        /// </summary>
        private bool HasIdleTimeElapsed;

        // Event raised when idle time has elapsed
        public event EventHandler IdleTimeElapsed;
        // Event raised when idle time has been reset
        public event EventHandler IdleTimeReset;

        public IdleTimer(int iNumMillisecondsBetweenIdleChecks, int iNumMillisecondsBeforeIdle, int iNumMillisecondsBetweenIdleChecksWhenIdle)
        {
            NumMillisecondsBetweenIdleChecks = iNumMillisecondsBetweenIdleChecks;
            NumMillisecondsBeforeIdle = iNumMillisecondsBeforeIdle;
            NumMillisecondsBetweenIdleChecksWhenIdle = iNumMillisecondsBetweenIdleChecksWhenIdle;

            // With no SynchronizingObject, Elapsed runs on a thread-pool thread, so subscribers to
            // both events are called off the UI thread.
            m_timer = new System.Timers.Timer();
            m_timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);

            // The interval is set before Start. If the value is rejected, SetInterval logs it and
            // the timer keeps its default 100 ms interval.
            SetInterval(NumMillisecondsBetweenIdleChecks);

            try
            {
                // A failed start is only logged: the object is still built, but it never polls
                // until RestartTimer is called.
                m_timer.Start();
            }
            catch (ArgumentOutOfRangeException e)
            {
                CLog.writeException("ArgumentOutOfRangeException", TilesLogInfo.methodName(), e);
            }
        }

        // Pauses the timer
        public void PauseTimer()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
            }
        }

        // Restarts the timer if it was manually paused
        public void RestartTimer()
        {
            if (m_timer != null)
            {
                m_timer.Start();
            }
        }

        // Sets the timer's interval...
        private void SetInterval(int interval)
        {
            try
            {
                if (m_timer != null)
                {
                    m_timer.Interval = interval;
                }
                else
                {
                    CLog.writeError("timer is null", TilesLogInfo.methodName());
                }
            }
            catch (ArgumentException e)
            {
                // An interval of zero or less throws ArgumentException, which is logged here, and
                // the previous interval stays in force.
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), e);
            }
        }

        // Gets called continually, based on the interval specified
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                int timeIdleInMilliSeconds = GetLastInputTimeInMilliseconds();
                // Example with checks 1000, idle threshold 60000 and idle checks 5000: a reading
                // of 61000 sets the flag, raises IdleTimeElapsed and slows polling to 5000 ms. An
                // idle time of exactly 60000 still counts as active.
                if (!HasIdleTimeElapsed && timeIdleInMilliSeconds > NumMillisecondsBeforeIdle)
                {
                    HasIdleTimeElapsed = true;
                    OnIdleTimeElapsed(EventArgs.Empty);

                    // Setting interval to a less frequent check
                    SetInterval(NumMillisecondsBetweenIdleChecksWhenIdle);
                }
                else
                    if (HasIdleTimeElapsed && timeIdleInMilliSeconds <= NumMillisecondsBeforeIdle)
                    {
                        HasIdleTimeElapsed = false;
                        OnIdleTimeReset(EventArgs.Empty);

                        // Setting interval back to frequent check
                        SetInterval(NumMillisecondsBetweenIdleChecks);
                    }
            }
            catch (ArgumentException exception)
            {
                CLog.writeException("ArgumentException", TilesLogInfo.methodName(), exception);
            }
        }

        private void OnIdleTimeElapsed(EventArgs args)
        {
            if (IdleTimeElapsed != null)
            {
                IdleTimeElapsed(this, args);
            }
        }

        private void OnIdleTimeReset(EventArgs args)
        {
            if (IdleTimeReset != null)
            {
                IdleTimeReset(this, args);
            }
        }

        // Returns the time since the last input, in system ticks
        private int GetLastInputTimeInMilliseconds()
        {
            // Stays 0 when the query fails, which reads as "input just happened", so a failure
            // never marks the user idle and ends an idle state.
            int result = 0;

            try
            {
                NativeMethods.LASTINPUTINFO lastInputInfo = new NativeMethods.LASTINPUTINFO();
                // GetLastInputInfo requires cbSize to hold the structure size before the call.
                lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
                lastInputInfo.dwTime = 0;

                int envTicks = Environment.TickCount;
                if (NativeMethods.GetLastInputInfo(ref lastInputInfo))
                {
                    int lastInputTicks = (int)lastInputInfo.dwTime;
                    // Both values are milliseconds since system start. For example, a tick count
                    // of 500000 and a last input at 440000 give 60000 ms idle.
                    result = envTicks - lastInputTicks;
                }
                else
                {
                    CLog.writeError("GetLastInputInfo failed", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }

            return result;
        }

        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), e);
            }
        }

        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (!m_disposed)
                {
                    if (bDisposing)
                    {
                        if (m_timer != null)
                        {
                            m_timer.Stop();
                            m_timer.Dispose();
                            m_timer = null;
                        }
                    }
                }
                // Set even on the finalizer path, so a later Dispose call does nothing.
                m_disposed = true;
            }
            catch (Exception e)
            {
                CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), e);
            }
        }

        ~IdleTimer()
        {
            // Passes false, so the finalizer never touches the managed timer.
            Dispose(false);
        }
    }
}
