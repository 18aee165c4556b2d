// Stand-in for the tracing and diagnostics library Ixvera.Proglibs.Dus: traces and diagnostic messages go to standard error.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Ixvera.Proglibs.Dus
{
    /// <summary>
    /// Tracing, assertions and diagnostic messages.
    /// </summary>
    public static class Dus
    {
        /// <summary>
        /// Codes of the diagnostic messages.
        /// </summary>
        public enum SDSMsg
        {
            /// <summary>The install service's boot protection could not be switched off.</summary>
            EOSTUSDINSTALLSERVICEPROTECTIONOFF
        }

        /// <summary>
        /// Writes a level 1 trace line, by default the caller's name.
        /// </summary>
        public static void Trace1([CallerMemberName] string message = "")
        {
            Console.Error.WriteLine("Trace1: " + message);
        }

        /// <summary>
        /// Writes a level 2 trace line.
        /// </summary>
        public static void Trace2(string message)
        {
            Console.Error.WriteLine("Trace2: " + message);
        }

        /// <summary>
        /// Throws an exception with the message when the condition is false.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Reports the exception and throws it.
        /// </summary>
        public static void FatalException(Exception exception)
        {
            Console.Error.WriteLine("Fatal: " + exception);
            ExceptionDispatchInfo.Throw(exception);
        }

        /// <summary>
        /// Writes a diagnostic message with its code.
        /// </summary>
        public static void SDSMessage(string message, SDSMsg code)
        {
            Console.Error.WriteLine("SDS " + code + ": " + message);
        }
    }
}
