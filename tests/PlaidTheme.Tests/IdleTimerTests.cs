/*
 * Tests IdleTimer against real input. Each test instance joins the Trace listeners on construction
 * and leaves them on dispose, so CLog lines land in m_lines. Tests drive input through
 * MovePointer, wait with WaitFor, and count events with Interlocked because handlers may run on
 * other threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Evritra.Themes
{
    // Runs under Xvfb: the user32 stand-in reads the X server's idle time, and xdotool gives input.
    public class IdleTimerTests : TraceListener
    {
        /// <summary>
        /// Static, so the alternation in MovePointer carries on across test instances.
        /// </summary>
        private static int s_pointerMoves;
        private readonly List<string> m_lines = new List<string>();

        public IdleTimerTests()
        {
            Trace.Listeners.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }

        [Fact]
        public void RaisesIdleTimeElapsedOnceWhenIdleAndIdleTimeResetOnInput()
        {
            int elapsed = 0, reset = 0;
            // Input comes first, so the 800 ms idle span counts from here.
            MovePointer();
            using (IdleTimer timer = new IdleTimer(50, 800, 100))
            {
                timer.IdleTimeElapsed += delegate { Interlocked.Increment(ref elapsed); };
                timer.IdleTimeReset += delegate { Interlocked.Increment(ref reset); };

                // The test is still inside the idle span, so nothing may have fired yet.
                Thread.Sleep(300);
                Assert.Equal(0, elapsed);
                Assert.True(WaitFor(() => elapsed == 1));
                // Staying idle must not raise a second IdleTimeElapsed.
                Thread.Sleep(400);
                Assert.Equal(1, elapsed);
                Assert.Equal(0, reset);

                MovePointer();
                Assert.True(WaitFor(() => reset == 1));
                Assert.Equal(1, elapsed);
                Assert.Empty(m_lines);
            }
        }

        [Fact]
        public void DisposeStopsIdleWatching()
        {
            int elapsed = 0, reset = 0;
            IdleTimer timer = new IdleTimer(50, 100, 50);
            timer.IdleTimeElapsed += delegate { Interlocked.Increment(ref elapsed); };
            timer.IdleTimeReset += delegate { Interlocked.Increment(ref reset); };
            // Once elapsed has fired, the timer is idle, so later input would raise IdleTimeReset.
            Assert.True(WaitFor(() => elapsed == 1));

            timer.Dispose();
            // A second Dispose must not throw.
            timer.Dispose();
            MovePointer();
            Thread.Sleep(500);
            Assert.Equal(0, reset);
        }

        [Fact]
        public void LogsABadIntervalWithTheMethodName()
        {
            using (new IdleTimer(0, 1000, 1000))
            {
            }
            // CLog.writeException puts the method name first, then the message and the exception
            // type.
            Assert.Contains(m_lines, line => line.StartsWith("SetInterval: unhandled exception: ArgumentException"));
        }

        private static void MovePointer()
        {
            // The offset alternates between 20 and 10, so each call moves the pointer away from
            // where it last was.
            int offset = 10 + (Interlocked.Increment(ref s_pointerMoves) % 2) * 10;
            using (Process xdotool = Process.Start("xdotool", "mousemove " + offset + " " + offset))
            {
                xdotool.WaitForExit();
                Assert.Equal(0, xdotool.ExitCode);
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The loop polls every 20 ms for up to 5 s. The final check still passes a condition
            // met at the deadline.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        public override void Write(string message)
        {
            // Trace may call the listener from any thread, so adds are locked.
            lock (m_lines)
            {
                m_lines.Add(message);
            }
        }

        public override void WriteLine(string message)
        {
            Write(message);
        }
    }
}
