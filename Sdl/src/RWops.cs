using System;
using System.Runtime.InteropServices;
using nint = System.IntPtr;

namespace Sdl
{
	/// <summary>
	/// Field order and sizes must match the native SDL_RWops layout, since the struct is marshalled
	/// by value across P/Invoke.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	[CLSCompliant(true)]
    public struct SDL_RWops
    {
        /// <summary>
        /// Native function pointers for the stream callbacks, kept as raw addresses.
        /// </summary>
        public nint seek;
        public nint read;
        public nint write;
        public nint close;

        public int type;
        public SDL_RWops_hidden hidden;
		[StructLayout (LayoutKind.Explicit)]
        public struct SDL_RWops_hidden
        {
			/// <summary>
			/// All three views start at offset 0 and share storage; only the one matching type
			/// holds meaningful data.
			/// </summary>
			[FieldOffset (0)]
			public SDL_RWops_stdio stdio;

			[FieldOffset (0)]
			public SDL_RWops_mem mem;

			[FieldOffset (0)]
			public SDL_RWops_unknown unknown;
		}
		
        [StructLayout (LayoutKind.Sequential)]
        public struct SDL_RWops_mem
        {
            /// <summary>
            /// Trailing underscore avoids the C# keyword base.
            /// </summary>
            public nint base_;
            public nint here;
            public nint stop;
        }

        [StructLayout (LayoutKind.Sequential)]
        public struct SDL_RWops_stdio
        {
            public int autoclose;
            public nint fp;
        }

        [StructLayout (LayoutKind.Sequential)]
        public struct SDL_RWops_unknown
        {
            public nint data1;
        }
    }

    [StructLayout (LayoutKind.Sequential)]
	[CLSCompliant(true)]
    public struct SDL_RWopsH
    {
        public nint hMem;
        public nint Handle;
        public int Length;
    }
}
