/*
 * Declares sequential-layout structs for interop with a native stream record: four callback
 * pointers, an int tag and an overlapping union of per-source state, plus a separate record of two
 * pointers and a length.
 */
using System;
using System.Runtime.InteropServices;

namespace Sdl
{
	[StructLayout (LayoutKind.Sequential)]
	[CLSCompliant(true)]
    public struct SDL_RWops
    {
        /// <summary>
        /// Callbacks are held as raw IntPtr values, so they must be marshalled to delegates before
        /// they can be invoked.
        /// </summary>
        public IntPtr seek;
        public IntPtr read;
        public IntPtr write;
        public IntPtr close;

        public int type;
        public SDL_RWops_hidden hidden;
		[StructLayout (LayoutKind.Explicit)]
        public struct SDL_RWops_hidden
        {
			/// <summary>
			/// All three views share offset zero, so writing one overwrites the others.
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
            public IntPtr base_;
            public IntPtr here;
            public IntPtr stop;
        }

        [StructLayout (LayoutKind.Sequential)]
        public struct SDL_RWops_stdio
        {
            public int autoclose;
            public IntPtr fp;
        }

        [StructLayout (LayoutKind.Sequential)]
        public struct SDL_RWops_unknown
        {
            public IntPtr data1;
        }
    }

    [StructLayout (LayoutKind.Sequential)]
	[CLSCompliant(true)]
    public struct SDL_RWopsH
    {
        public IntPtr hMem;
        public IntPtr Handle;
        public int Length;
    }
}
