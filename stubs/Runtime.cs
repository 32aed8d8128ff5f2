// Stand-in: the C runtime, the C++/CLI start-up (module state, initializers, exit work) and MFC's exceptions.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal class CMemoryException : Exception { public CMemoryException() : base("Out of memory.") { } }
internal class CInvalidArgException : Exception { public CInvalidArgException() : base("Invalid argument.") { } }
internal class CUserException : Exception { public CUserException() : base("The operation was stopped.") { } }
internal class CArchiveException : Exception
{
	public int Cause;
	public CArchiveException(int cause) : base("Archive error " + cause + ".") { Cause = cause; }
}
internal class COleException : Exception
{
	public int Code;
	public COleException(int code) : base("OLE error 0x" + code.ToString("X8") + ".") { Code = code; }
}
/// <summary>The C++ module failed to load; NestedException is a failure of the cleanup after it.</summary>
internal class ModuleLoadException : Exception
{
	public Exception NestedException;
	public ModuleLoadException(string message, Exception inner) : base(message, inner) { }
}

internal unsafe partial class Module1
{
	// Heap: zero-filled unmanaged blocks; null when the block cannot be had.
	private static void* RtAlloc(uint size)
	{
		if (size > int.MaxValue)
		{
			return null;
		}
		byte* p;
		try
		{
			p = (byte*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
		}
		catch (OutOfMemoryException)
		{
			return null;
		}
		RtZero(p, size);
		return p;
	}

	private static void RtZero(byte* p, uint n)
	{
		uint i = 0;
		for (; i + 8 <= n; i += 8)
		{
			*(ulong*)(p + i) = 0;
		}
		for (; i < n; i++)
		{
			p[i] = 0;
		}
	}

	/// <summary>Copies n bytes; overlapping ranges are handled like memmove (Mono's Buffer.MemoryCopy does not).</summary>
	private static void RtMove(byte* d, byte* s, uint n)
	{
		if (d < s)
		{
			for (uint i = 0; i < n; i++) d[i] = s[i];
		}
		else
		{
			for (uint i = n; i > 0; i--) d[i - 1] = s[i - 1];
		}
	}

	internal static void* @new(uint size)
	{
		void* p = RtAlloc(size);
		if (p == null)
		{
			AfxThrowMemoryException();
		}
		return p;
	}

	internal static void delete(void* p) => Marshal.FreeHGlobal((IntPtr)p);
	internal static void* malloc(uint size) => RtAlloc(size);
	internal static void free(void* p) => Marshal.FreeHGlobal((IntPtr)p);
	internal static void free(uint p) => free((void*)p);
	internal static void* AllocateBlock(uint size) => @new(size);
	internal static void FreeBlock(void* p) => delete(p);

	// memcpy_s/memmove_s: 0 when copied, 22 (EINVAL) for a null pointer or a too small destination
	// (which is then cleared, as the CRT does).
	internal static int memcpy_s(void* dest, uint destMax, void* src, uint count) => memmove_s(dest, destMax, src, count);

	internal static int memmove_s(void* dest, uint destMax, void* src, uint count)
	{
		if (count == 0)
		{
			return 0;
		}
		if (dest == null)
		{
			return 22;
		}
		if (src == null || destMax < count)
		{
			RtZero((byte*)dest, destMax);
			return 22;
		}
		RtMove((byte*)dest, (byte*)src, count);
		return 0;
	}

	// The CRT's generator: seed 1, 15-bit results.
	private static uint rtRandState = 1;

	internal static int rand()
	{
		rtRandState = unchecked(rtRandState * 214013u + 2531011u);
		return (int)((rtRandState >> 16) & 0x7FFF);
	}

	internal static long _time64(long* timer)
	{
		long now = (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000000L;
		if (timer != null)
		{
			*timer = now;
		}
		return now;
	}

	internal static double ceil(double x) => Math.Ceiling(x);

	// Exit functions registered with _atexit_m run once, last registered first, at _cexit or at the
	// application-domain exit, whichever comes first.
	private static readonly List<nint> rtAtExit = new List<nint>();

	internal static int _atexit_m(delegate*<void> function)
	{
		rtAtExit.Add((nint)function);
		return 0;
	}

	internal static void _cexit()
	{
		while (rtAtExit.Count > 0)
		{
			var function = (delegate*<void>)rtAtExit[rtAtExit.Count - 1];
			rtAtExit.RemoveAt(rtAtExit.Count - 1);
			function();
		}
	}

	internal static void _app_exit_callback() => _cexit();
	internal static void _exit_callback() { }

	internal static void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p) => dtor(p);

	// C++/CLI start-up state.
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;
	internal static int ModuleUninitialized, ModuleInitialized, AllDomainsCount;
	internal static CrtImplementationDetails.Progress.State InitializedPerAppDomain, InitializedNative, InitializedVtables, InitializedPerProcess;
	internal static bool IsDefaultDomain, DefaultDomainInitializedPerProcess, DefaultDomainInitializedNative, DefaultDomainInitializedNativeFromCctor;

	/// <summary>Has per-process (managed) initializers.</summary>
	internal static bool DefaultDomain_HasPerProcess() => ModuleInitializerList.Length != 0;
	/// <summary>Has native initializers: none here.</summary>
	internal static bool DefaultDomain_HasNative() => false;
	/// <summary>Default-domain initialization: nothing to do in a single domain.</summary>
	internal static void DefaultDomain_Initialize() { }
	/// <summary>Default-domain uninitialization.</summary>
	internal static void LanguageSupport_UninitializeDefaultDomain() => NativeExitCallback(null);

	/// <summary>LanguageSupport::_Initialize: the module's initializers, then the unload handler.</summary>
	internal static void LanguageSupport_InitializeCore(CrtImplementationDetails.LanguageSupport* support)
	{
		InitializedVtables = InitializedNative = InitializedPerProcess = InitializedPerAppDomain = CrtImplementationDetails.Progress.State.Started;
		LanguageSupport_InitializeDefaultAppDomain(support);
		IsDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
		GcRoot_Assign((GcRootString*)support, "The C++ module failed to load while running its initializers.\n");
		foreach (nint init in ModuleInitializerList)
		{
			((delegate*<void>)init)();
		}
		InitializedVtables = InitializedNative = InitializedPerProcess = InitializedPerAppDomain = CrtImplementationDetails.Progress.State.Finished;
		DefaultDomainInitializedPerProcess = true;
		ModuleInitialized = 1;
		LanguageSupport_InitializeUninitializer(support);
	}

	/// <summary>The message held in the GC root.</summary>
	internal static string GcRoot_GetTarget(GcRootString* root) => (string)GCHandle.FromIntPtr((IntPtr)(*(int*)root)).Target;

	internal static void ThrowModuleLoadException(string message, Exception inner) => throw new ModuleLoadException(message, inner);

	internal static void ThrowModuleLoadExceptionHandlerException(Exception inner, Exception nested) =>
		throw new ModuleLoadException("A nested exception occurred after the C++ module failed to load.\n", inner) { NestedException = nested };

	internal static void ModuleUninitializer_AddHandler(EventHandler handler) => AppDomain.CurrentDomain.DomainUnload += handler;

	// MFC module state: a zeroed 64-byte block, the current application at +4.
	private static void* rtModuleState;

	internal static void* AfxGetModuleState() => rtModuleState != null ? rtModuleState : (rtModuleState = @new(64));

	internal static void AfxThrowMemoryException() => throw new CMemoryException();
	internal static void AfxThrowInvalidArgException() => throw new CInvalidArgException();
	internal static void AfxThrowUserException() => throw new CUserException();
	internal static void AfxThrowOleException(int hr) => throw new COleException(hr);
	internal static void AfxThrowArchiveException(int cause, sbyte* fileName) => throw new CArchiveException(cause);
	internal static void AfxThrowArchiveException(int cause, int fileName) => AfxThrowArchiveException(cause, (sbyte*)fileName);
	/// <summary>Managed exceptions need no exception-link cleanup.</summary>
	internal static void AfxTryCleanup() { }

	// No DLLs exist.
	internal static HINSTANCE__* GetModuleHandleA(sbyte* name) => null;
	internal static HINSTANCE__* LoadLibraryA(sbyte* name) => null;

	/// <summary>The program's entry: module start, AfxWinMain, then the exit work.</summary>
	internal static int Main()
	{
		int block = 0;
		var support = (CrtImplementationDetails.LanguageSupport*)&block;
		LanguageSupport_Construct(support);
		LanguageSupport_Initialize(support);
		int code = AfxWinMain();
		_cexit();
		OnDomainUnload(null, EventArgs.Empty);
		LanguageSupport_Destruct(support);
		return code;
	}
}
