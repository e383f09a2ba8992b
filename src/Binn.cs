/*
 * Declares P/Invoke entry points into the native binn-1.0.dll so managed code can build keyed
 * objects, set typed values under string keys, read them back and release them. Every call passes
 * the native object as an opaque IntPtr that comes from binn_object, binn_open or a nested getter.
 * The setters are private, so only this class can call them; the getters, binn_open and binn_load
 * are public. testBinn shows the lifecycle: create an object, set values on it, then release it
 * with binn_free.
 */
using System;
using System.Runtime.InteropServices;

namespace PQA_PC
{
    /// <summary>
    /// Static holder for the native declarations. It keeps no state of its own, so the only state
    /// between calls is the native handles that callers pass around.
    /// </summary>
    static class Binn
    {
        /// Return Type: void*
        [DllImport("binn-1.0.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr binn_object();

        /// <summary>
        /// Releases the native object behind the handle. The managed IntPtr is not cleared by this
        /// call, so callers must drop their copy once it returns.
        /// </summary>
        [DllImport("binn-1.0.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void binn_free(System.IntPtr item);

        /// <summary>
        /// From here on the declarations omit CallingConvention and use the DllImport default,
        /// Winapi, which is StdCall on Windows x86. Under the default Ansi char set, the char
        /// argument reaches native code as a single byte, so a number must be passed as a cast such
        /// as (char)65.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_int8(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, char value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_int16(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, short value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_int32(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, int value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_int64(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, long value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_uint8(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, byte value);


        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_uint16(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, ushort value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_uint32(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, uint value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_uint64(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, ulong value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_float(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, float value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_double(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, double value);

        /// <summary>
        /// Each setter's bool result is marshalled by default as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_bool(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, bool value);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_null(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_str(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, [MarshalAs(UnmanagedType.LPStr)]string str);

        /// <summary>
        /// The blob is passed as a raw pointer plus an int byte count. A managed byte[] cannot go
        /// here directly; it must first be pinned or copied into unmanaged memory.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_blob(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, IntPtr ptr, int size);

        /// <summary>
        /// The list, map and object setters attach another native container by its handle instead
        /// of by value.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_list(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, IntPtr list);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_map(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, IntPtr map);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_object(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, IntPtr obj2);

        [DllImport("binn-1.0.dll")]
        private static extern bool binn_object_set_value(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key, IntPtr value);

        /// <summary>
        /// The getters take the same handle and key and return the value directly as a C# type,
        /// with no separate found or not-found result.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        public static extern char binn_object_int8(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern short binn_object_int16(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern int binn_object_int32(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern ulong binn_object_int64(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern byte binn_object_uint8(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern ushort binn_object_uint16(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern uint binn_object_uint32(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern ulong binn_object_uint64(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern float binn_object_float(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern double binn_object_double(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)]string key);

        [DllImport("binn-1.0.dll")]
        public static extern bool binn_object_bool(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key);

        [DllImport("binn-1.0.dll")]
        public static extern bool binn_object_null(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key);

        /// <summary>
        /// Returns a raw pointer instead of a managed string, so the caller converts it, for
        /// example with Marshal.PtrToStringAnsi, which matches the LPStr marshalling used for keys.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        public static extern IntPtr binn_object_str(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key);

        /// <summary>
        /// The size argument is a raw IntPtr rather than an out int, so the caller supplies its own
        /// pointer for it.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        public static extern IntPtr binn_object_blob(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr psize);

        /// <summary>
        /// Nested lists, maps and objects come back as IntPtr handles that work with the same
        /// getter calls.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        public static extern IntPtr binn_object_list(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key);

        [DllImport("binn-1.0.dll")]
        public static extern IntPtr binn_object_map(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key);

        [DllImport("binn-1.0.dll")]
        public static extern IntPtr binn_object_object(IntPtr obj, [MarshalAs(UnmanagedType.LPStr)] string key);

        /// <summary>
        /// binn_open and binn_load take a raw data pointer, so serialized bytes must already sit in
        /// unmanaged or pinned memory before either is called.
        /// </summary>
        [DllImport("binn-1.0.dll")]
        public static extern IntPtr binn_open(IntPtr data);

        [DllImport("binn-1.0.dll")]
        public static extern bool binn_load(IntPtr data, IntPtr value);

        /// <summary>
        /// Builds a three-field object and releases it without reading anything back. Its only
        /// visible effect is whether the native calls go through: a missing DLL or entry point
        /// surfaces as a P/Invoke exception on the first call.
        /// </summary>
        public static void testBinn()
        {
            IntPtr p = Binn.binn_object();
            // The setters' results are ignored here, so a failed set goes unnoticed.
            binn_object_set_int32(p, "id", 123);
            binn_object_set_str(p, "name", "John");
            binn_object_set_double(p, "total", 2.55);
            // Called once, after the last use of p.
            binn_free(p);
        }
    }

}
