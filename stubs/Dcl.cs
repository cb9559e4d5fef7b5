// Stand-in for the pendant SDK's DRAVEVIO.Robotics.Dcl part: the SDK's exception type, its
// exception helpers, its trace and the controller's return codes that src/ tests for.
using System;
using System.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>An exception whose HResult the thrower sets.</summary>
    public class GeneralException : Exception
    {
        public GeneralException(int hResult, string message, Exception inner) : base(message, inner)
        {
            HResult = hResult;
        }
    }

    /// <summary>The controller's return codes that src/ compares with an HResult.</summary>
    public enum ReturnCodeRobAPI
    {
        MsgBoxingOverwrite = unchecked((int)0xC004900B),
        DuplicatedSymbolNotAllowedInSimilarModules = unchecked((int)0xC004900B),
        OutOfMemory = unchecked((int)0xC0048417),
    }

    public static class NetTrace
    {
        public static void Write(string text)
        {
            Trace.Write(text);
        }
    }

    /// <summary>
    /// GenerateException wraps an error in a GeneralException and throws it, ReThrowException
    /// throws the GeneralException on, and the others only trace.
    /// </summary>
    public static class ExceptionHelp
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        public static void GenerateException(object source, string method, Exception e)
        {
            throw new GeneralException(E_FAIL, Describe(source, method, e.Message), e);
        }

        public static void ReThrowException(object source, string method, GeneralException ge)
        {
            ReThrowException(source, method, ge, ge.Message);
        }

        public static void ReThrowException(object source, string method, GeneralException ge, string text)
        {
            throw new GeneralException(ge.HResult, Describe(source, method, text), ge);
        }

        public static void HandleException(object source, string method, Exception e)
        {
            NetTrace.Write(Describe(source, method, e.ToString()) + "\n");
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception e)
        {
            HandleException(source, method, e);
        }

        public static void TraceUnhandledSystemExceptions(object source, string method, Exception e)
        {
            HandleException(source, method, e);
        }

        private static string Describe(object source, string method, string text)
        {
            string name = source as string ?? (source == null ? string.Empty : source.GetType().Name);
            return string.Format("{0}.{1}: {2}", name, method, text);
        }
    }
}
