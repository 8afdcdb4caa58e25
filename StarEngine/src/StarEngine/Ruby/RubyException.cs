using System;
using Ruby;

namespace StarEngine.Ruby
{
	/// <summary>
	/// An exception which is raised when Ruby raises an exception.
	/// </summary>
	public class RubyException : Exception
	{

		private string scriptBacktrace;
		private string rubyClassName;

		internal RubyException() : this(null)
		{
		}
		
		/// <summary>
		/// The message, backtrace and class name are read from the interpreter's current error
		/// state ($! and $@), so this must run while that error is still current.
		/// </summary>
		internal RubyException(Exception innerException) : base(
			RUBY.StringValuePtr(RUBY.rb_eval_string("$!.to_s")), innerException)
		{
			ScriptBacktrace = RUBY.StringValuePtr(RUBY.rb_eval_string("$@.join('" + Environment.NewLine + "')"));
			// Mixed line endings from the script are normalized to CRLF, so the text always uses
			// CRLF, which matches Environment.NewLine only on Windows.
			ScriptBacktrace = new System.Text.RegularExpressions.Regex(@"\r\n|\r|\n").Replace(ScriptBacktrace, "\r\n");
			RubyClassName = RUBY.StringValuePtr(RUBY.rb_eval_string("$!.class.name"));
		}
		
		/// <summary>
		/// Gets the exception message, the class name, and the script backtrace concatenated.
		/// </summary>
		public string FullMessage
		{
			get
			{
				// Yields "message (ClassName)", a newline, then the backtrace.
				return string.Format("{1} ({2}){0}{3}",
					Environment.NewLine,
					Message, RubyClassName, ScriptBacktrace);
			}
		}

		/// <summary>
		/// Gets the Ruby backtrace for the exception.
		/// </summary>
		public string ScriptBacktrace
		{
			get { return scriptBacktrace; }
			private set { scriptBacktrace = value; }
		}

		/// <summary>
		/// Gets the Ruby class name of the exception.
		/// </summary>
		public string RubyClassName
		{
			get { return rubyClassName; }
			private set { rubyClassName = value; }
		}

	}
}
