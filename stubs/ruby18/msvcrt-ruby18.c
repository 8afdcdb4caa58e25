/* Stand-in for the Ruby 1.8 runtime DLL (msvcrt-ruby18), handing every call on to Debian's Ruby 3.1.
 * libmsvcrt-ruby18.so: what the C# DllImport("msvcrt-ruby18") declarations bind to.
 * Mono opens P/Invoke libraries RTLD_GLOBAL, so exports named rb_intern, rb_raise, ... would take over
 * libruby's own calls. The exports carry the "A" suffix instead, which Mono tries after the plain name
 * (the Ansi CharSet of the DllImports), and this library does not link libruby: on first use it opens
 * librubyshim18.so from its own folder, RTLD_LOCAL, and forwards to its shim_ functions. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "shim18.h"

static void *impl(const char *name)
{
    static void *handle;
    if (!handle) {
        Dl_info info; char path[4096] = "librubyshim18.so"; const char *slash;
        if (dladdr((void *)impl, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/')))
            snprintf(path, sizeof path, "%.*s/librubyshim18.so", (int)(slash - info.dli_fname), info.dli_fname);
        if (!(handle = dlopen(path, RTLD_NOW | RTLD_LOCAL))) { fprintf(stderr, "msvcrt-ruby18: %s\n", dlerror()); abort(); }
    }
    void *f = dlsym(handle, name);
    if (!f) { fprintf(stderr, "msvcrt-ruby18: missing %s\n", name); abort(); }
    return f;
}
#define FWD(name) static __typeof__(&shim_##name) f; if (!f) f = (__typeof__(f))impl("shim_" #name); return f

void  ruby_initA(void)                                { FWD(ruby_init)(); }
int   rb_eval_stringA(const char *s)                  { FWD(rb_eval_string)(s); }
int   rb_eval_string_protectA(const char *s, int *st) { FWD(rb_eval_string_protect)(s, st); }
void  rb_check_typeA(int v, int t)                    { FWD(rb_check_type)(v, t); }
int   rb_int2inumA(int i)                             { FWD(rb_int2inum)(i); }
int   rb_num2intA(int v)                              { FWD(rb_num2int)(v); }
int   rb_float_newA(double d)                         { FWD(rb_float_new)(d); }
int   rb_str_new2A(const char *s)                     { FWD(rb_str_new2)(s); }
char *rb_string_value_cstrA(int *v)                   { FWD(rb_string_value_cstr)(v); }
int   rb_internA(const char *n)                       { FWD(rb_intern)(n); }
int   rb_define_moduleA(const char *n)                { FWD(rb_define_module)(n); }
void  rb_define_module_functionA(int m, const char *n, void *fn, int argc)  { FWD(rb_define_function)(0, m, n, fn, argc); }
void  rb_define_singleton_methodA(int o, const char *n, void *fn, int argc) { FWD(rb_define_function)(1, o, n, fn, argc); }
int   rb_ary_newA(void)                               { FWD(rb_ary_new)(); }
void  rb_ary_pushA(int a, int v)                      { FWD(rb_ary_push)(a, v); }
/* The message is taken as it is, not as a printf format. */
void  rb_raiseA(int klass, const char *msg, ...)      { FWD(rb_raise)(klass, msg); }
int   rb_funcallA(int recv, int mid, int argc, ...)
{
    int a[16]; va_list ap; va_start(ap, argc);
    for (int i = 0; i < argc && i < 16; i++) a[i] = va_arg(ap, int);
    va_end(ap);
    FWD(rb_funcall)(recv, mid, argc > 16 ? 16 : argc, a);
}
