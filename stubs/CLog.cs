// Stand-in for the maker's logging library: one line a call to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Evritra.TVT.Core.Logging
{
    public static class CLog
    {
        public static void writeError(string message, string method)
        {
            Trace.WriteLine(method + ": " + message);
        }

        public static void writeException(string message, string method, Exception exception)
        {
            Trace.WriteLine(method + ": " + message + ": " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}
