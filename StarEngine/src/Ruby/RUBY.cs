/*
 * Binds the program to the Ruby interpreter in the msvcrt-ruby18 library through P/Invoke,
 * treating every Ruby VALUE, ID and class handle as a 32-bit int. Raw extern declarations sit
 * beside public wrappers that add what the C side expects: null-terminated byte strings built with
 * the settable Encoding, Fixnum tagging done in managed code for small integers, explicit argc
 * counts for the variadic rb_funcall, and argc values matching each callback delegate's arity.
 * Each delegate handed to a define-method wrapper is first stored in a static list so the native
 * side keeps a live function pointer. ruby_init has to run before the interpreter is used,
 * including the lazy rb_cObject lookup and the Symbol cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Ruby
{
    static partial class RUBY
    {
        /// <summary>
        /// Library name that every DllImport in this class resolves against; changing it retargets
        /// all native calls at once.
        /// </summary>
        public const string RubyDll = "msvcrt-ruby18";

        #region Constants

        /// <summary>
        /// Special VALUEs compared directly against returned ints, as ToBool does; their low bit is
        /// clear, so FIXNUM_P never mistakes them for integers.
        /// </summary>
        public const int Qfalse = 0;  // false value
        public const int Qtrue = 2;  // true value
        public const int Qnil = 4;  // nil value
        public const int Qundef = 6;  // undefined value

        /// <summary>
        /// Type codes as returned by TYPE and expected by Check_Type; every code fits within
        /// T_MASK.
        /// </summary>
        public const int T_NONE = 0x00;

        public const int T_NIL = 0x01;
        public const int T_OBJECT = 0x02;
        public const int T_CLASS = 0x03;
        public const int T_ICLASS = 0x04;
        public const int T_MODULE = 0x05;
        public const int T_FLOAT = 0x06;
        public const int T_STRING = 0x07;
        public const int T_REGEXP = 0x08;
        public const int T_ARRAY = 0x09;
        public const int T_FIXNUM = 0x0a;
        public const int T_HASH = 0x0b;
        public const int T_STRUCT = 0x0c;
        public const int T_BIGNUM = 0x0d;
        public const int T_FILE = 0x0e;

        public const int T_TRUE = 0x20;
        public const int T_FALSE = 0x21;
        public const int T_DATA = 0x22;
        public const int T_MATCH = 0x23;
        public const int T_SYMBOL = 0x24;

        public const int T_BLKTAG = 0x3b;
        public const int T_UNDEF = 0x3c;
        public const int T_VARMAP = 0x3d;
        public const int T_SCOPE = 0x3e;
        public const int T_NODE = 0x3f;

        public const int T_MASK = 0x3f;

        /// <summary>
        /// A VALUE with this low bit set is a Fixnum whose integer is stored in the upper 31 bits,
        /// so only integers from FIXNUM_MIN to FIXNUM_MAX can be tagged without leaving the int
        /// range; for example 0x3fffffff &lt;&lt; 1 | 1 is 0x7fffffff.
        /// </summary>
        public const int FIXNUM_FLAG = 0x01;
        public const int FIXNUM_MAX = 0x3fffffff;
        public const int FIXNUM_MIN = -0x40000000;

        const int FL_FREEZE = (1 << 10);

        #endregion

        #region Callback delegate types

        /// <summary>
        /// Managed bodies for Ruby methods: self is the receiver and each argN is a VALUE argument,
        /// with the returned int used as the method's result VALUE. The wrappers pair CallbackArgN
        /// with argc N, so the native side calls the delegate with exactly that many arguments.
        /// </summary>
        public delegate int CallbackArg0(int self);
        public delegate int CallbackArg1(int self, int arg1);
        public delegate int CallbackArg2(int self, int arg1, int arg2);
        public delegate int CallbackArg3(int self, int arg1, int arg2, int arg3);
        public delegate int CallbackArg4(int self, int arg1, int arg2, int arg3, int arg4);
        public delegate int CallbackArg5(int self, int arg1, int arg2, int arg3, int arg4, int arg5);
        public delegate int CallbackArg15(int self, int arg1, int arg2, int arg3, int arg4, int arg5,
                                          int arg6, int arg7, int arg8, int arg9, int arg10,
                                          int arg11, int arg12, int arg13, int arg14, int arg15);

        #endregion

        #region PInvokes

        /// <summary>
        /// Starts the interpreter; the wrappers below assume this has already run.
        /// </summary>
        [DllImport(RubyDll)]
        public static extern void ruby_init();

        /// <summary>
        /// Takes a null-terminated byte string; the string overload below builds it with ToCBytes.
        /// </summary>
        [DllImport(RubyDll)]
        public static extern int rb_eval_string(byte[] script_string);

        /// <summary>
        /// pstate receives the interpreter's status for the evaluation, which is left at zero when
        /// nothing was raised.
        /// </summary>
        [DllImport(RubyDll)]
        public static extern int rb_eval_string_protect(byte[] script, ref int pstate);

        [DllImport(RubyDll)]
        private static extern void rb_check_type(int val, int type);

        [DllImport(RubyDll)]
        private static extern int rb_type(int val);

        [DllImport(RubyDll)]
        private static extern int rb_int2inum(int i);

        [DllImport(RubyDll)]
        private static extern int rb_ll2inum(long i);

        [DllImport(RubyDll)]
        private static extern int rb_num2int(int val);

        [DllImport(RubyDll, EntryPoint = "rb_num2dbl")]
        public static extern double NUM2DBL(int val);

        [DllImport(RubyDll)]
        public static extern int rb_float_new(double dbl);

        [DllImport(RubyDll)]
        private static extern long rb_num2ll(int val);

        [DllImport(RubyDll)]
        private static extern int rb_str_new2(byte[] ptr);

        /// <summary>
        /// Takes v by reference, as the C function expects a pointer to the VALUE, and returns a
        /// pointer to that string's null-terminated bytes.
        /// </summary>
        [DllImport(RubyDll)]
        private static extern IntPtr rb_string_value_cstr(ref int v_ptr);

        /// <summary>
        /// Returns an ID, not a Symbol VALUE; Intern below produces the Symbol instead.
        /// </summary>
        [DllImport(RubyDll)]
        private static extern int rb_intern(byte[] name);

        [DllImport(RubyDll, EntryPoint = "rb_to_id")]
        private static extern int rb_to_id_(int symbol);

        /// <summary>
        /// String parameters in these declarations use the default P/Invoke string marshalling, not
        /// the Encoding property that ToCBytes applies.
        /// </summary>
        [DllImport(RubyDll)]
        public static extern void rb_define_const(int klass, string name, int val);

        [DllImport(RubyDll)]
        public static extern void rb_define_global_const(string name, int val);

        [DllImport(RubyDll)]
        public static extern int rb_const_get(int obj, int id);
        [DllImport(RubyDll)]
        public static extern int rb_define_class(string name, int super);

        [DllImport(RubyDll)]
        public static extern int rb_define_class_under(int module, string name, int super);

        [DllImport(RubyDll)]
        public static extern int rb_define_module(string name);

        [DllImport(RubyDll)]
        public static extern int rb_define_module_under(int module, string name);

        [DllImport(RubyDll)]
        public static extern void rb_include_module(int klass, int module);

        [DllImport(RubyDll)]
        public static extern void rb_extend_object(int obj, int module);

        /// <summary>
        /// The format string tells the native side how many required and optional arguments to
        /// unpack from argv into the out parameters; each overload supplies a fixed number of out
        /// slots.
        /// </summary>
        [DllImport(RubyDll)]
        public static extern int rb_scan_args(int argc, IntPtr argv, string format, out int arg1);

        [DllImport(RubyDll)]
        public static extern int rb_scan_args(int argc, IntPtr argv, string format, out int arg1, out int arg2);

        [DllImport(RubyDll)]
        public static extern int rb_scan_args(int argc, IntPtr argv, string format, out int arg1, out int arg2, out int arg3);

        [DllImport(RubyDll)]
        public static extern int rb_scan_args(int argc, IntPtr argv, string format, out int arg1, out int arg2, out int arg3, out int arg4);

        /// <summary>
        /// These overloads differ only in delegate type so the marshaller produces a function
        /// pointer of the matching arity; the public wrappers supply the argc.
        /// </summary>
        [DllImport(RubyDll)]
        private static extern void rb_define_method(int klass, string name, CallbackArg0 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_method(int klass, string name, CallbackArg1 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_method(int klass, string name, CallbackArg2 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_method(int klass, string name, CallbackArg3 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_method(int klass, string name, CallbackArg4 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_method(int klass, string name, CallbackArg5 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_private_method(int klass, string name, CallbackArg0 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_private_method(int klass, string name, CallbackArg1 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_private_method(int klass, string name, CallbackArg2 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_private_method(int klass, string name, CallbackArg3 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_private_method(int klass, string name, CallbackArg4 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_private_method(int klass, string name, CallbackArg15 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_module_function(int module, string name, CallbackArg0 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_module_function(int module, string name, CallbackArg1 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_module_function(int module, string name, CallbackArg2 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_module_function(int module, string name, CallbackArg3 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_singleton_method(int obj, string name, CallbackArg0 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_singleton_method(int obj, string name, CallbackArg1 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_singleton_method(int obj, string name, CallbackArg2 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_singleton_method(int obj, string name, CallbackArg3 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_singleton_method(int obj, string name, CallbackArg4 func, int argc);

        [DllImport(RubyDll)]
        private static extern void rb_define_singleton_method(int obj, string name, CallbackArg5 func, int argc);
        
        /// <summary>
        /// All overloads bind to the single variadic native function; argc tells it how many
        /// trailing ints to read, so argc must equal the number of arguments passed after it.
        /// </summary>
        [DllImport(RubyDll, EntryPoint = "rb_funcall")]
        private static extern int rb_funcall_(int recv, int mid, int argc);

        [DllImport(RubyDll, EntryPoint = "rb_funcall")]
        private static extern int rb_funcall_(int recv, int mid, int argc, int arg1);

        [DllImport(RubyDll, EntryPoint = "rb_funcall")]
        private static extern int rb_funcall_(int recv, int mid, int argc, int arg1, int arg2);

        [DllImport(RubyDll, EntryPoint = "rb_funcall")]
        private static extern int rb_funcall_(int recv, int mid, int argc, int arg1, int arg2, int arg3);

        [DllImport(RubyDll, EntryPoint = "rb_funcall")]
        private static extern int rb_funcall_(int recv, int mid, int argc, int arg1, int arg2, int arg3, int arg4);

        [DllImport(RubyDll, EntryPoint = "rb_funcall")]
        private static extern int rb_funcall_(int recv, int mid, int argc, int arg1, int arg2, int arg3, int arg4, int arg5);

        [DllImport(RubyDll, EntryPoint = "rb_call_super")]
        public static extern int rb_call_super2();

        [DllImport(RubyDll, EntryPoint = "rb_call_super")]
        private static extern int rb_call_super_(int argc);

        /// <summary>
        /// argv is marshalled as a pointer to the first element of the int array.
        /// </summary>
        [DllImport(RubyDll, EntryPoint = "rb_call_super")]
        private static extern int rb_call_super_(int argc, int[] argv);

        [DllImport(RubyDll)]
        public static extern int rb_ivar_get(int obj, int id);

        [DllImport(RubyDll)]
        public static extern int rb_ivar_set(int obj, int id, int val);

        [DllImport(RubyDll)]
        public static extern int rb_iv_get(int obj, string name);

        [DllImport(RubyDll)]
        public static extern int rb_iv_set(int obj, string name, int val);

        [DllImport(RubyDll)]
        public static extern void rb_define_variable(string name, ref int var);

        [DllImport(RubyDll)]
        public static extern int rb_ary_new();

        [DllImport(RubyDll)]
        public static extern void rb_ary_push(int ary, int val);

        [DllImport(RubyDll)]
        public static extern int rb_hash_new();

        [DllImport(RubyDll)]
        public static extern int rb_hash_aref(int self, int key);

        [DllImport(RubyDll)]
        public static extern int rb_hash_aset(int self, int key, int value);

        [DllImport(RubyDll)]
        private static extern void rb_raise(int exception, byte[] message);
        
        [DllImport(RubyDll)]
        public static extern int rb_inspect(int obj);

        [DllImport(RubyDll)]
        public static extern void rb_error_frozen(int obj);

        [DllImport(RubyDll)]
        public static extern int rb_obj_init_copy(int obj, int orig);

        [DllImport(RubyDll)]
        public static extern int rb_define_alias(int module, string newName, string oldName);

        #endregion

        #region Helper PInvokes
                
        /// <summary>
        /// Used by ToCBytes and StringValuePtr to convert between .NET strings and the byte strings
        /// the interpreter stores; setting it changes both directions for every later call.
        /// </summary>
        private static Encoding encoding = System.Text.Encoding.UTF8;
        public static Encoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        // Stores delegates passed between managed and unmanaged code so that the call gc don't collect the delegates.
        private static List<Delegate> MethodDelegates = new List<Delegate>();

        private static byte[] ToCBytes(string str)
        {
            // Appending '\0' before encoding gives the C side its terminator; without it native
            // code would read past the end of the array.
            return Encoding.GetBytes(str + '\0');
        }

        public static int rb_eval_string(string script_string)
        {
            return rb_eval_string(ToCBytes(script_string));
        }

        /// <summary>
        /// The type check is done natively, so a mismatch is reported by the interpreter rather
        /// than by a .NET exception.
        /// </summary>
        public static void Check_Type(int val, int type)
        {
            rb_check_type(val, type);
        }

        public static int TYPE(int val)
        {
            return rb_type(val);
        }

        public static bool FIXNUM_P(int val)
        {
            // Only the low bit is tested: INT2NUM(3) gives 7, which passes, while Qnil (4) and
            // Qtrue (2) do not.
            return (val & FIXNUM_FLAG) != 0;
        }

        public static int INT2NUM(int i)
        {
            // Small values are tagged locally without a native call; for example 5 becomes 5 << 1
            // | 1 = 11, and -1 becomes -2 | 1 = -1. Values outside the range go to rb_int2inum,
            // which can return a Bignum.
            if (FIXNUM_MIN <= i && i <= FIXNUM_MAX)
                return i << 1 | FIXNUM_FLAG;
            return rb_int2inum(i);
        }

        public static int LL2NUM(long i)
        {
            // The long is range-checked before the cast, so the (int) conversion cannot drop bits
            // here.
            if (FIXNUM_MIN <= i && i <= FIXNUM_MAX)
                return (int)i << 1 | FIXNUM_FLAG;
            return rb_ll2inum(i);
        }

        public static int NUM2INT(int val)
        {
            // Arithmetic right shift removes the tag while keeping the sign: 11 gives 5 and -1
            // gives -1. Values that are not Fixnums, such as Bignums or Floats, are converted by
            // the interpreter instead.
            if (FIXNUM_P(val))
                return val >> 1;
            return rb_num2int(val);
        }

        public static long NUM2LL(int val)
        {
            // Same untagging as NUM2INT; the shift is done in int and then widened, which is
            // enough because a Fixnum always fits in 31 bits.
            if (FIXNUM_P(val))
                return (long)(val >> 1);
            return rb_num2ll(val);
        }

        public static int rb_str_new2(string ptr)
        {
            return rb_str_new2(ToCBytes(ptr));
        }

        /// <summary>
        /// The pointer refers to the interpreter's own buffer, so the bytes are copied into managed
        /// memory before decoding rather than kept.
        /// </summary>
        public unsafe static string StringValuePtr(int/*VALUE*/ v)
        {
            Check_Type(v, T_STRING);
            int len = 0;
            // v is passed by reference because the native function may replace the VALUE it points
            // at; the local copy keeps the caller's argument unchanged.
            IntPtr ptr = rb_string_value_cstr(ref v);
            // Counts bytes up to the first zero to get the length, since the native call returns
            // only a pointer.
            for (byte* cur = (byte*)ptr; *cur != 0; cur += 1)
                len += 1;

            byte[] buf = new byte[len];
            System.Runtime.InteropServices.Marshal.Copy(ptr, buf, 0, len);
            return Encoding.GetString(buf);
        }

        static int rb_cObject_ = 0;
        public static int rb_cObject {
            get {
                // Zero stands for "not looked up yet"; the first access evaluates the constant
                // Object and caches the class VALUE for later reads.
                if (rb_cObject_ == 0)
                    rb_cObject_ = rb_eval_string("Object");
                return rb_cObject_;
            }
        }

        /// <summary>
        /// Converts the name to an ID with rb_intern before the lookup, so name is a constant name
        /// such as a class name.
        /// </summary>
        public static int rb_const_get(int obj, string name)
        {
            return rb_const_get(obj, rb_intern(name));
        }

        /// <summary>
        /// Defines a top-level class whose superclass is Object, which triggers the lazy rb_cObject
        /// lookup on first use.
        /// </summary>
        public static int rb_define_class(string name)
        {
            return rb_define_class(name, rb_cObject);
        }

        public static int rb_intern(string name)
        {
            return rb_intern(ToCBytes(name));
        }

        /// <summary>
        /// Rejects anything that is not a Symbol through the interpreter's type check before
        /// converting it to an ID.
        /// </summary>
        public static int rb_to_id(int symbol)
        {
            Check_Type(symbol, RUBY.T_SYMBOL);
            return rb_to_id_(symbol);
        }

        #endregion

        #region Special function wrappers

        /// <summary>
        /// Passes argc 0 because CallbackArg0 takes only self; the other wrappers pass the count of
        /// their delegate's arguments after self.
        /// </summary>
        public static void rb_define_method(int klass, string name, CallbackArg0 func)
        {
            // Must keep a link between the managed and unmanaged code to prevent any GC issues.
            MethodDelegates.Add(func);
            rb_define_method(klass, name, func, 0);
        }

        public static void rb_define_method(int klass, string name, CallbackArg1 func)
        {
            // The list only grows; no member removes entries, so each registered delegate stays
            // reachable for the life of the process.
            MethodDelegates.Add(func);
            rb_define_method(klass, name, func, 1);
        }

        public static void rb_define_method(int klass, string name, CallbackArg2 func)
        {
            MethodDelegates.Add(func);
            rb_define_method(klass, name, func, 2);
        }

        public static void rb_define_method(int klass, string name, CallbackArg3 func)
        {
            MethodDelegates.Add(func);
            rb_define_method(klass, name, func, 3);
        }

        public static void rb_define_method(int klass, string name, CallbackArg4 func)
        {
            MethodDelegates.Add(func);
            rb_define_method(klass, name, func, 4);
        }

        public static void rb_define_method(int klass, string name, CallbackArg5 func)
        {
            MethodDelegates.Add(func);
            rb_define_method(klass, name, func, 5);
        }

        public static void rb_define_private_method(int klass, string name, CallbackArg0 func)
        {
            MethodDelegates.Add(func);
            rb_define_private_method(klass, name, func, 0);
        }

        public static void rb_define_private_method(int klass, string name, CallbackArg1 func)
        {
            MethodDelegates.Add(func);
            rb_define_private_method(klass, name, func, 1);
        }

        public static void rb_define_private_method(int klass, string name, CallbackArg2 func)
        {
            MethodDelegates.Add(func);
            rb_define_private_method(klass, name, func, 2);
        }

        public static void rb_define_private_method(int klass, string name, CallbackArg3 func)
        {
            MethodDelegates.Add(func);
            rb_define_private_method(klass, name, func, 3);
        }

        public static void rb_define_private_method(int klass, string name, CallbackArg4 func)
        {
            MethodDelegates.Add(func);
            rb_define_private_method(klass, name, func, 4);
        }

        /// <summary>
        /// The 15-argument delegate is registered as a private method with argc 15, so Ruby callers
        /// must supply exactly fifteen arguments.
        /// </summary>
        public static void rb_define_private_method(int klass, string name, CallbackArg15 func)
        {
            MethodDelegates.Add(func);
            rb_define_private_method(klass, name, func, 15);
        }

        /// <summary>
        /// Module functions become both a private instance method and a singleton method of the
        /// module, both served by the same stored delegate.
        /// </summary>
        public static void rb_define_module_function(int module, string name, CallbackArg0 func)
        {
            MethodDelegates.Add(func);
            rb_define_module_function(module, name, func, 0);
        }

        public static void rb_define_module_function(int module, string name, CallbackArg1 func)
        {
            MethodDelegates.Add(func);
            rb_define_module_function(module, name, func, 1);
        }

        public static void rb_define_module_function(int module, string name, CallbackArg2 func)
        {
            MethodDelegates.Add(func);
            rb_define_module_function(module, name, func, 2);
        }

        public static void rb_define_module_function(int module, string name, CallbackArg3 func)
        {
            MethodDelegates.Add(func);
            rb_define_module_function(module, name, func, 3);
        }

        /// <summary>
        /// Attaches the method to obj's singleton class only, so obj may be a class or module to
        /// create a class-level method.
        /// </summary>
        public static void rb_define_singleton_method(int obj, string name, CallbackArg0 func)
        {
            MethodDelegates.Add(func);
            rb_define_singleton_method(obj, name, func, 0);
        }

        public static void rb_define_singleton_method(int obj, string name, CallbackArg1 func)
        {
            MethodDelegates.Add(func);
            rb_define_singleton_method(obj, name, func, 1);
        }

        public static void rb_define_singleton_method(int obj, string name, CallbackArg2 func)
        {
            MethodDelegates.Add(func);
            rb_define_singleton_method(obj, name, func, 2);
        }

        public static void rb_define_singleton_method(int obj, string name, CallbackArg3 func)
        {
            MethodDelegates.Add(func);
            rb_define_singleton_method(obj, name, func, 3);
        }

        public static void rb_define_singleton_method(int obj, string name, CallbackArg4 func)
        {
            MethodDelegates.Add(func);
            rb_define_singleton_method(obj, name, func, 4);
        }

        public static void rb_define_singleton_method(int obj, string name, CallbackArg5 func)
        {
            MethodDelegates.Add(func);
            rb_define_singleton_method(obj, name, func, 5);
        }

        #endregion

        #region rb_funcall

        /// <summary>
        /// mid is an ID from rb_intern, not a Symbol from Intern; Send below accepts a method name
        /// and performs that conversion itself.
        /// </summary>
        public static int rb_funcall(int recv, int mid)
        {
            return rb_funcall_(recv, mid, 0);
        }

        public static int rb_funcall(int recv, int mid, int arg1)
        {
            return rb_funcall_(recv, mid, 1, arg1);
        }

        public static int rb_funcall(int recv, int mid, int arg1, int arg2)
        {
            return rb_funcall_(recv, mid, 2, arg1, arg2);
        }

        public static int rb_funcall(int recv, int mid, int arg1, int arg2, int arg3)
        {
            return rb_funcall_(recv, mid, 3, arg1, arg2, arg3);
        }

        public static int rb_funcall(int recv, int mid, int arg1, int arg2, int arg3, int arg4)
        {
            return rb_funcall_(recv, mid, 4, arg1, arg2, arg3, arg4);
        }

        public static int rb_funcall(int recv, int mid, int arg1, int arg2, int arg3, int arg4, int arg5)
        {
            return rb_funcall_(recv, mid, 5, arg1, arg2, arg3, arg4, arg5);
        }
        #endregion

        #region Super

        /// <summary>
        /// Passes argc 0 with no array, so the superclass method receives no arguments.
        /// </summary>
        public static int rb_call_super()
        {
            return rb_call_super_(0);
        }

        public static int rb_call_super(int arg1)
        {
            // Arguments are packed into a fresh array because the native call takes argc plus a
            // pointer to contiguous VALUEs.
            return rb_call_super_(1, new int[] { arg1 });
        }

        public static int rb_call_super(int arg1, int arg2)
        {
            return rb_call_super_(2, new int[] { arg1, arg2 });
        }

        public static int rb_call_super(int arg1, int arg2, int arg3)
        {
            return rb_call_super_(3, new int[] { arg1, arg2, arg3 });
        }
        #endregion

        #region Misc macros

        public static void rb_raise(int exception, string message)
        {
            // The message goes through ToCBytes, so it is encoded with the current Encoding and
            // null-terminated.
            rb_raise(exception, ToCBytes(message));
        }

        #endregion

        #region Symbol cache

        /// <summary>
        /// Maps .NET strings to Symbol VALUEs; entries are never removed, so repeated calls with
        /// the same string reuse the first result.
        /// </summary>
        private static Dictionary<string, int> SymbolCache = new Dictionary<string, int>();
        public static int Intern(string str)
        {
            int symbol;
            if (SymbolCache.TryGetValue(str, out symbol))
                return symbol;
            // Builds a Ruby String and calls its intern method, which yields a Symbol VALUE usable
            // as a hash key, unlike rb_intern which yields an ID.
            return SymbolCache[str] = Send(rb_str_new2(str), "intern");
        }
        #endregion

        #region Helpful shortcuts

        public static int HashAref(int hash, string key)
        {
            // The key becomes a Symbol through Intern, so this finds only entries stored under
            // Symbol keys, not String keys.
            return rb_hash_aref(hash, Intern(key));
        }

        #endregion

        #region Various functions

        public static bool ToBool(int obj)
        {
            // Follows Ruby truthiness: only nil and false are false, so the integer 0, tagged as
            // 1, counts as true.
            return (obj != Qnil && obj != Qfalse);
        }

        public static int Send(int recv, string methodName)
        {
            // The method name is converted with rb_intern on every call rather than cached, then
            // dispatched through the matching rb_funcall overload.
            return rb_funcall(recv, rb_intern(methodName));
        }

        public static int Send(int recv, string methodName, int arg1)
        {
            return rb_funcall(recv, rb_intern(methodName), arg1);
        }

        public static int Send(int recv, string methodName, int arg1, int arg2)
        {
            return rb_funcall(recv, rb_intern(methodName), arg1, arg2);
        }

        public static int Send(int recv, string methodName, int arg1, int arg2, int arg3)
        {
            return rb_funcall(recv, rb_intern(methodName), arg1, arg2, arg3);
        }

        public static int Send(int recv, string methodName, int arg1, int arg2, int arg3, int arg4)
        {
            return rb_funcall(recv, rb_intern(methodName), arg1, arg2, arg3, arg4);
        }

        public static int Send(int recv, string methodName, int arg1, int arg2, int arg3, int arg4, int arg5)
        {
            return rb_funcall(recv, rb_intern(methodName), arg1, arg2, arg3, arg4, arg5);
        }

        #endregion
    }
}
