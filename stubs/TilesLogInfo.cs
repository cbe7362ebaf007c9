// Stand-in for the maker's resources library: the caller's method name for log lines.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Evritra.SimpleTapResources
{
    public static class TilesLogInfo
    {
        // Not inlined, so frame 1 is the method that called this one.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string methodName()
        {
            return new StackFrame(1).GetMethod().Name;
        }
    }
}
