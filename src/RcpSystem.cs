/*
 * Process-wide services for the native library: P/Invoke wrappers for logging setup and shutdown,
 * plus a registry that turns managed callbacks into pointer-sized keys that native code can hold.
 * pushCallback creates a key, popCallback resolves it and frees one-shot entries, and freeCallback
 * frees kept ones.
 */
namespace Britetec.RcpPlus {
	using System;
	using System.Runtime.InteropServices;
	using Britetec.RcpPlus;
	using Britetec.RcpPlus.Detail;

	public class RcpSystem
	{
		// set the directory for the message log files
		[DllImport("rcppnet.dll")]
		private static extern int rcpSystemSetLoggingDirectory(IntPtr path);
    
		// set the log file retention time in days
		[DllImport("rcppnet.dll")]
		private static extern int rcpSystemSetLoggingRetentionTime(int days);

		// set the new logging filter
		[DllImport("rcppnet.dll")]
		private static extern int rcpSystemSetLoggingFilter(IntPtr path);

		// free all resources allocated by the rcp+ net dll
		[DllImport("rcppnet.dll")]
		private static extern void rcpSystemTerminate();

		public static int setLoggingDirectory(String path)
		{
			// The path is passed as a zero-terminated ANSI copy, which is freed after the native
			// call returns. setLoggingFilter works the same way.
			IntPtr param = Marshal.StringToHGlobalAnsi(path);
			int ret = rcpSystemSetLoggingDirectory(param);
	
			Marshal.FreeHGlobal(param);
	
			return ret;
		}

		/// <summary>
		/// Returns the native result code.
		/// </summary>
		public static int setLoggingRetentionTime(int days)
		{
			return rcpSystemSetLoggingRetentionTime(days);
		}
    
		public static int setLoggingFilter(String path)
		{
			IntPtr param = Marshal.StringToHGlobalAnsi(path);
			int ret = rcpSystemSetLoggingFilter(param);

			Marshal.FreeHGlobal(param);

			return ret;
		}

		public static void terminate()
		{
			rcpSystemTerminate();
		}

		public static IntPtr pushCallback(RcpCallback cb, Object @object, bool keep)
		{
			CallbackListEntry entry = new CallbackListEntry(cb,
									@object,
									keep);
			// A normal GCHandle keeps entry reachable while only native code holds the key, and
			// the IntPtr form is the value that native code stores.
			GCHandle handle = GCHandle.Alloc(entry);
			return (IntPtr) handle;
		}

		public static void popCallback(IntPtr key, ref RcpCallback cb, ref Object @object)
		{
			GCHandle handle = (GCHandle) key;
			CallbackListEntry entry = (CallbackListEntry) handle.Target;

			// With keep false, the handle is freed on the first lookup, so that key must not be
			// popped again. With keep true, it lives until freeCallback. A null target leaves cb
			// and object as the caller passed them.
			if (entry != null) {
				cb = entry.callback;
				@object = entry.@object;
				if (!entry.keep) {
					handle.Free();
				}
			}
		}

		public static void freeCallback(IntPtr key)
		{
			GCHandle handle = (GCHandle) key;
			handle.Free();
		}
	};

}
