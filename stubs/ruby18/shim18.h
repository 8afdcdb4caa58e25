/* Stand-in for the Ruby 1.8 runtime DLL (msvcrt-ruby18), handing every call on to Debian's Ruby 3.1.
 * The calls between the facade (libmsvcrt-ruby18.so) and the implementation (librubyshim18.so).
 * Values are Ruby 1.8's 32-bit VALUEs as the C# side sees them. */
void  shim_ruby_init(void);
int   shim_rb_eval_string(const char *src);
int   shim_rb_eval_string_protect(const char *src, int *pstate);
void  shim_rb_check_type(int v, int t18);
int   shim_rb_int2inum(int i);
int   shim_rb_num2int(int v);
int   shim_rb_float_new(double d);
int   shim_rb_str_new2(const char *s);
char *shim_rb_string_value_cstr(int *v);
int   shim_rb_intern(const char *name);
int   shim_rb_define_module(const char *name);
void  shim_rb_define_function(int singleton, int mod, const char *name, void *fn, int argc);
int   shim_rb_funcall(int recv, int mid, int argc, const int *argv);
int   shim_rb_ary_new(void);
void  shim_rb_ary_push(int ary, int v);
void  shim_rb_raise(int klass, const char *msg);
