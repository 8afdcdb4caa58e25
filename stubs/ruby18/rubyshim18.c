/* Stand-in for the Ruby 1.8 runtime DLL (msvcrt-ruby18), handing every call on to Debian's Ruby 3.1.
 * librubyshim18.so: the calls of Ruby 1.8's C API that the project makes, with 32-bit int VALUEs, on
 * libruby-3.1 (64-bit VALUEs). 1.8's view of values: Qfalse 0, Qtrue 2, Qnil 4, Qundef 6, Fixnum
 * (i<<1)|1, Symbol (ID<<8)|0x0e, and any other object a handle 8*(k+1) into a GC-rooted table. Handles
 * are never freed, since the C# side keeps values where Ruby's GC cannot see them.
 * Errors never unwind into C#: each call runs under rb_protect, and one that raised returns Qundef (6)
 * and leaves the error in $!. Inside a callback the error is kept too, and raised into the script once
 * the callback has returned. So rb_raise and rb_check_type return as well. */
#include <ruby.h>
#include <ruby/encoding.h>
#include <signal.h>
#include <stdlib.h>
#include "shim18.h"

#define Q18_UNDEF 6
#define TAG_RAISE 6
static VALUE handles, handle_of, top_self, pending = Qnil;
static int pending_tag, depth;

static int to18(VALUE v)
{
    if (v == Qfalse) return 0;
    if (v == Qtrue) return 2;
    if (v == Qnil) return 4;
    if (v == Qundef) return 6;
    if (FIXNUM_P(v) && FIX2LONG(v) >= -(1L << 30) && FIX2LONG(v) < (1L << 30)) return (int)((FIX2LONG(v) << 1) | 1);
    if (SYMBOL_P(v) && rb_sym2id(v) < (1UL << 23)) return (int)((rb_sym2id(v) << 8) | 0x0e);
    VALUE k = rb_hash_lookup2(handle_of, v, Qnil);
    if (NIL_P(k)) {
        k = LONG2FIX(RARRAY_LEN(handles));
        if (FIX2LONG(k) >= (1L << 27)) rb_raise(rb_eRuntimeError, "ruby18: handle table full");
        rb_ary_push(handles, v);
        rb_hash_aset(handle_of, v, k);
    }
    return (int)(8 * (FIX2LONG(k) + 1));
}

static VALUE from18(int h)
{
    switch (h) { case 0: return Qfalse; case 2: return Qtrue; case 4: return Qnil; case 6: return Qundef; }
    if (h & 1) return LONG2FIX(h >> 1);
    if ((h & 0xff) == 0x0e) return ID2SYM((ID)((unsigned)h >> 8));
    if (h < 8 || (h & 7) || (h / 8 - 1) >= RARRAY_LEN(handles)) rb_raise(rb_eArgError, "ruby18: bad value %d", h);
    return RARRAY_AREF(handles, h / 8 - 1);
}

/* ---------- every call runs under rb_protect ---------- */
typedef struct { const char *s; int a, b, n; const int *v; void *fn; double d; int ret; int *pv; char *cs; } Args;

static int guard(VALUE (*body)(VALUE), Args *a, int *pstate)
{
    int st = 0;
    a->ret = Q18_UNDEF;
    rb_protect(body, (VALUE)a, &st);
    if (pstate) *pstate = st;
    if (!st) return a->ret;
    VALUE e = rb_errinfo();
    if (st == TAG_RAISE && !RB_TYPE_P(e, T_OBJECT)) e = rb_exc_new_cstr(rb_eRuntimeError, "ruby18: unknown error");
    if (st == TAG_RAISE) rb_set_errinfo(e);
    /* rb_eval_string_protect hands the error to its caller; any other call in a callback keeps it */
    if (!pstate && depth > 0) { pending = e; pending_tag = st; }
    return Q18_UNDEF;
}

/* ---------- callbacks: static trampolines, slot k = (managed function pointer, arity) ---------- */
#define NSLOTS 32
static struct { void *fn; int arity; } slots[NSLOTS];
static int nslots;

static VALUE tramp(int k, int argc, VALUE *argv, VALUE self)
{
    int ar = slots[k].arity, a[5], r = Q18_UNDEF;
    rb_check_arity(argc, ar, ar);
    a[0] = to18(self);
    for (int i = 0; i < argc; i++) a[i + 1] = to18(argv[i]);
    VALUE outer = pending; int outer_tag = pending_tag;
    pending = Qnil; depth++;
    void *fn = slots[k].fn;
    switch (ar) {
    case 0: r = ((int (*)(int))fn)(a[0]); break;
    case 1: r = ((int (*)(int, int))fn)(a[0], a[1]); break;
    case 2: r = ((int (*)(int, int, int))fn)(a[0], a[1], a[2]); break;
    case 3: r = ((int (*)(int, int, int, int))fn)(a[0], a[1], a[2], a[3]); break;
    case 4: r = ((int (*)(int, int, int, int, int))fn)(a[0], a[1], a[2], a[3], a[4]); break;
    }
    depth--;
    VALUE err = pending; int tag = pending_tag;
    pending = outer; pending_tag = outer_tag;
    if (!NIL_P(err)) {                /* the managed frames are gone: now it may unwind */
        if (tag == TAG_RAISE) rb_exc_raise(err);
        if (rb_errinfo() == err) rb_jump_tag(tag);
        rb_raise(rb_eRuntimeError, "ruby18: lost non-local exit (tag %d)", tag);
    }
    return r == Q18_UNDEF ? Qnil : from18(r);
}

#define T1(k) static VALUE t##k(int c, VALUE *v, VALUE s) { return tramp(0x##k, c, v, s); }
#define T16(k) T1(k##0) T1(k##1) T1(k##2) T1(k##3) T1(k##4) T1(k##5) T1(k##6) T1(k##7) \
               T1(k##8) T1(k##9) T1(k##a) T1(k##b) T1(k##c) T1(k##d) T1(k##e) T1(k##f)
#define P1(k) t##k,
#define P16(k) P1(k##0) P1(k##1) P1(k##2) P1(k##3) P1(k##4) P1(k##5) P1(k##6) P1(k##7) \
               P1(k##8) P1(k##9) P1(k##a) P1(k##b) P1(k##c) P1(k##d) P1(k##e) P1(k##f)
T16(0) T16(1)
static VALUE (*const tramps[NSLOTS])(int, VALUE *, VALUE) = { P16(0) P16(1) };

/* ---------- start: once a process, like 1.8's ruby_init ---------- */
void shim_ruby_init(void)
{
    static int inited;
    static struct sigaction saved[NSIG];
    static int argc = 1; static char *argv0[] = { "ruby", NULL }; char **argv = argv0;
    char *opts[] = { "ruby", "--disable-gems", "-e", "", NULL };
    stack_t ss;
    if (inited++) return;
    for (int i = 1; i < NSIG; i++) if (sigaction(i, NULL, &saved[i])) saved[i].sa_handler = SIG_DFL;
    sigaltstack(NULL, &ss);

    ruby_sysinit(&argc, &argv);
    {
        RUBY_INIT_STACK;
        if (ruby_setup()) { fprintf(stderr, "ruby18: ruby_setup failed\n"); abort(); }
        int st; ruby_executable_node(ruby_options(4, opts), &st); /* load path and encodings */
    }
    rb_enc_set_default_external(rb_enc_from_encoding(rb_utf8_encoding()));
    /* 1.8 wrote through C stdio, flushed at exit; Ruby is never finalized here, so $stdout writes at once */
    rb_funcall(rb_stdout, rb_intern("sync="), 1, Qtrue);
    handles = rb_ary_new();     rb_gc_register_mark_object(handles);
    handle_of = rb_funcall(rb_hash_new(), rb_intern("compare_by_identity"), 0); rb_gc_register_mark_object(handle_of);
    top_self = rb_eval_string("self");  rb_gc_register_mark_object(top_self);
    rb_gc_register_address(&pending);

    /* Mono's own handlers (SEGV, BUS, ILL, ...) come back; Ruby keeps those where Mono had none */
    for (int i = 1; i < NSIG; i++) {
        struct sigaction now;
        if (saved[i].sa_handler == SIG_DFL || sigaction(i, NULL, &now) || now.sa_handler == saved[i].sa_handler) continue;
        sigaction(i, &saved[i], NULL);
    }
    sigaltstack(&ss, NULL);
}

/* ---------- the calls ---------- */
static VALUE b_eval(VALUE p)
{   /* Kernel#eval, so that the source is UTF-8 rather than binary */
    Args *a = (Args *)p;
    VALUE args[] = { rb_utf8_str_new_cstr(a->s), rb_const_get(rb_cObject, rb_intern("TOPLEVEL_BINDING")),
                     rb_str_new_cstr("(eval)"), INT2FIX(1) };
    a->ret = to18(rb_funcallv(top_self, rb_intern("eval"), 4, args));
    return Qnil;
}
int shim_rb_eval_string(const char *s) { Args a = { .s = s }; return guard(b_eval, &a, NULL); }
int shim_rb_eval_string_protect(const char *s, int *st) { Args a = { .s = s }; return guard(b_eval, &a, st); }

static VALUE b_check(VALUE p)
{   /* 1.8's type tags to 3.1's */
    static const unsigned char map[0x25] = { [0x01] = T_NIL, [0x02] = T_OBJECT, [0x03] = T_CLASS, [0x05] = T_MODULE,
        [0x06] = T_FLOAT, [0x07] = T_STRING, [0x08] = T_REGEXP, [0x09] = T_ARRAY, [0x0a] = T_FIXNUM, [0x0b] = T_HASH,
        [0x0c] = T_STRUCT, [0x0d] = T_BIGNUM, [0x0e] = T_FILE, [0x20] = T_TRUE, [0x21] = T_FALSE, [0x22] = T_DATA,
        [0x23] = T_MATCH, [0x24] = T_SYMBOL };
    Args *a = (Args *)p;
    if (a->b < 0 || a->b > 0x24 || !map[a->b]) rb_raise(rb_eArgError, "ruby18: unknown type tag 0x%x", a->b);
    rb_check_type(from18(a->a), map[a->b]);
    return Qnil;
}
void shim_rb_check_type(int v, int t) { Args a = { .a = v, .b = t }; guard(b_check, &a, NULL); }

static VALUE b_int2inum(VALUE p) { Args *a = (Args *)p; a->ret = to18(INT2NUM(a->a)); return Qnil; }
int shim_rb_int2inum(int i) { Args a = { .a = i }; return guard(b_int2inum, &a, NULL); }

static VALUE b_num2int(VALUE p) { Args *a = (Args *)p; a->ret = NUM2INT(from18(a->a)); return Qnil; }
int shim_rb_num2int(int v) { Args a = { .a = v }; return guard(b_num2int, &a, NULL); }

static VALUE b_float_new(VALUE p) { Args *a = (Args *)p; a->ret = to18(DBL2NUM(a->d)); return Qnil; }
int shim_rb_float_new(double d) { Args a = { .d = d }; return guard(b_float_new, &a, NULL); }

static VALUE b_str_new2(VALUE p) { Args *a = (Args *)p; a->ret = to18(rb_utf8_str_new_cstr(a->s)); return Qnil; }
int shim_rb_str_new2(const char *s) { Args a = { .s = s }; return guard(b_str_new2, &a, NULL); }

static VALUE b_cstr(VALUE p)
{
    Args *a = (Args *)p; VALUE v = from18(*a->pv);
    a->cs = rb_string_value_cstr(&v);
    *a->pv = to18(v);  /* to_str may have made a new string */
    return Qnil;
}
char *shim_rb_string_value_cstr(int *v) { Args a = { .pv = v, .cs = "" }; guard(b_cstr, &a, NULL); return a.cs; }

static VALUE b_intern(VALUE p) { Args *a = (Args *)p; a->ret = (int)rb_intern(a->s); return Qnil; }
int shim_rb_intern(const char *n) { Args a = { .s = n }; return guard(b_intern, &a, NULL); }

static VALUE b_defmod(VALUE p) { Args *a = (Args *)p; a->ret = to18(rb_define_module(a->s)); return Qnil; }
int shim_rb_define_module(const char *n) { Args a = { .s = n }; return guard(b_defmod, &a, NULL); }

static VALUE b_define(VALUE p)
{
    Args *a = (Args *)p;
    if (nslots >= NSLOTS) rb_raise(rb_eRuntimeError, "ruby18: out of callback slots");
    if (a->n < 0 || a->n > 4) rb_raise(rb_eArgError, "ruby18: unsupported arity %d", a->n);
    slots[nslots].fn = a->fn; slots[nslots].arity = a->n;
    if (a->b) rb_define_singleton_method(from18(a->a), a->s, tramps[nslots++], -1);
    else rb_define_module_function(from18(a->a), a->s, tramps[nslots++], -1);
    return Qnil;
}
void shim_rb_define_function(int singleton, int m, const char *n, void *fn, int argc)
{ Args a = { .s = n, .a = m, .b = singleton, .fn = fn, .n = argc }; guard(b_define, &a, NULL); }

static VALUE b_funcall(VALUE p)
{
    Args *a = (Args *)p; VALUE argv[16];
    for (int i = 0; i < a->n; i++) argv[i] = from18(a->v[i]);
    a->ret = to18(rb_funcallv(from18(a->a), (ID)(unsigned)a->b, a->n, argv));
    return Qnil;
}
int shim_rb_funcall(int recv, int mid, int argc, const int *argv)
{ Args a = { .a = recv, .b = mid, .n = argc, .v = argv }; return guard(b_funcall, &a, NULL); }

static VALUE b_ary_new(VALUE p) { ((Args *)p)->ret = to18(rb_ary_new()); return Qnil; }
int shim_rb_ary_new(void) { Args a = { 0 }; return guard(b_ary_new, &a, NULL); }

static VALUE b_ary_push(VALUE p) { Args *a = (Args *)p; rb_ary_push(from18(a->a), from18(a->b)); return Qnil; }
void shim_rb_ary_push(int ary, int v) { Args a = { .a = ary, .b = v }; guard(b_ary_push, &a, NULL); }

static VALUE b_raise(VALUE p)
{
    Args *a = (Args *)p;
    rb_exc_raise(rb_exc_new_str(from18(a->a), rb_utf8_str_new_cstr(a->s)));
    return Qnil;
}
void shim_rb_raise(int klass, const char *msg) { Args a = { .a = klass, .s = msg }; guard(b_raise, &a, NULL); }
