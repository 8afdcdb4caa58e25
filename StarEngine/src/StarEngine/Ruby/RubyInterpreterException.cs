using System;

namespace StarEngine.Ruby
{
    public class RubyInterpreterException : Exception
    {
        /// <summary>
        /// Internal, so only this assembly can throw it; other code can only catch it.
        /// </summary>
        internal RubyInterpreterException(string message) : base(message)
        {
        }
    }
}
