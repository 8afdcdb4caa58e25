/*
 * Checks the RUBY bindings on the Ruby thread. Japanese text survives a string round trip, and
 * StringValuePtr of a non-string returns "" while leaving a TypeError in $!. Send passes negative
 * integers correctly, and RubyException reads the message and backtrace of the last error.
 */
using System.Text;
using Ruby;
using StarEngine.Ruby;
using Xunit;

public class RubyTests
{
	[Fact]
	public void StringsRoundTripThroughRuby()
	{
		RubyThread.Run(() =>
		{
			// ruby_init is called in every test, and all of them run on the same thread.
			RUBY.ruby_init();
			Assert.Equal("星のエンジン, star", RUBY.StringValuePtr(RUBY.rb_str_new2("星のエンジン, star")));
		});
	}

	[Fact]
	public void StringValuePtrOfANonStringLeavesTypeError()
	{
		RubyThread.Run(() =>
		{
			RUBY.ruby_init();
			Assert.Equal("", RUBY.StringValuePtr(RUBY.INT2NUM(5)));
			Assert.Equal("TypeError", RUBY.StringValuePtr(RUBY.rb_eval_string("$!.class.name")));
		});
	}

	[Fact]
	public void NegativeNumbersRoundTripThroughARubyCall()
	{
		RubyThread.Run(() =>
		{
			RUBY.ruby_init();
			// -@ is Ruby's unary minus, so 7 becomes -7 and -7 becomes 7.
			Assert.Equal(-7, RUBY.NUM2INT(RUBY.Send(RUBY.INT2NUM(7), "-@")));
			Assert.Equal(7, RUBY.NUM2INT(RUBY.Send(RUBY.INT2NUM(-7), "-@")));
		});
	}

	[Fact]
	public void RubyExceptionReadsTheErrorOfAFailedEvaluation()
	{
		RubyThread.Run(() =>
		{
			RUBY.ruby_init();
			int state = 0;
			// The trailing NUL ends the C string, and raising inside fail_here puts that method in
			// the backtrace checked below.
			int result = RUBY.rb_eval_string_protect(Encoding.UTF8.GetBytes("def fail_here\n  raise ArgumentError, 'bad value'\nend\nfail_here\0"), ref state);
			Assert.Equal(RUBY.Qundef, result);
			Assert.NotEqual(0, state);

			string message = new RubyException().FullMessage;
			Assert.StartsWith("bad value (ArgumentError)", message);
			Assert.Contains("in `fail_here'", message);
		});
	}
}
