using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Raises, passes on and traces the library's exceptions.
	/// </summary>
	internal static class ExceptionHelp
	{
		/// <summary>
		/// Throws a GeneralException naming source and method that wraps the exception and keeps
		/// its HResult, so a wrapped controller error keeps its code.
		/// </summary>
		/// <param name="source">The object or file name that caught the exception</param>
		/// <param name="method">The method that caught it</param>
		/// <param name="exception">The exception caught</param>
		internal static void GenerateException(object source, string method, Exception exception)
		{
			throw new GeneralException(string.Format("{0}.{1}: {2}", SourceName(source), method, exception.Message), exception.HResult, exception);
		}

		/// <summary>
		/// Throws a GeneralException with the controller's return code and text. A code that is not
		/// among the expected ones is also written to the console.
		/// </summary>
		/// <param name="source">The object or file name that got the code</param>
		/// <param name="method">The method that got it</param>
		/// <param name="code">The controller's return code</param>
		/// <param name="expectedCodes">Codes the caller expects, or null</param>
		/// <param name="text">The controller's text for the code</param>
		internal static void GenerateException(object source, string method, ReturnCodeRobAPI code, ReturnCodeRobAPI[] expectedCodes, string text)
		{
			if (expectedCodes == null || Array.IndexOf(expectedCodes, code) < 0)
			{
				DclConsole.WriteLine("[Dcl] {0}.{1} failed 0x{2:X}: {3}", SourceName(source), method, (int)code, text);
			}
			throw new GeneralException(text, (int)code, null);
		}

		/// <summary>
		/// Throws the exception as it is.
		/// </summary>
		internal static void ReThrowException(object source, string method, Exception exception)
		{
			throw exception;
		}

		/// <summary>
		/// Traces an exception that the caller handles and does not pass on.
		/// </summary>
		internal static void HandleException(object source, string method, Exception exception)
		{
			Trace(source, method, "handled", exception);
		}

		/// <summary>
		/// Traces a system exception that the caller handles.
		/// </summary>
		internal static void TraceHandledSystemExceptions(object source, string method, Exception exception)
		{
			Trace(source, method, "handled", exception);
		}

		/// <summary>
		/// Traces a system exception that nothing handles but the caller goes on.
		/// </summary>
		internal static void TraceUnhandledSystemExceptions(object source, string method, Exception exception)
		{
			Trace(source, method, "unhandled", exception);
		}

		//
		// Private helpers
		//
		private static void Trace(object source, string method, string kind, Exception exception)
		{
			NetTrace.Write("[Dcl] {0}.{1} {2} {3}: {4}\n", SourceName(source), method, kind, exception.GetType().Name, exception.Message);
		}

		private static string SourceName(object source)
		{
			if (source is string)
				return (string)source;
			return (source == null) ? string.Empty : source.GetType().Name;
		}
	}

	/// <summary>
	/// Writes the library's messages to the console.
	/// </summary>
	internal static class DclConsole
	{
		internal static void WriteLine(string format, params object[] args)
		{
			Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
		}
	}

	/// <summary>
	/// Writes the library's trace.
	/// </summary>
	internal static class NetTrace
	{
		internal static void Write(string format, params object[] args)
		{
			System.Diagnostics.Trace.Write(args.Length == 0 ? format : string.Format(format, args));
		}
	}
}
