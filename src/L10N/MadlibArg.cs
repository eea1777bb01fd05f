namespace L10N
{

    /// <summary>
    /// Defines the calls needed to transform an argument to a string
    /// using the given format options
    /// </summary>
    public interface MadlibArg
    {
        /// <summary>
        /// Returns the token string.
        /// </summary>
        string Token { get; }

        /// <summary>
        /// Returns the argument, formatted as a string,
        /// using the given format flags.
        /// </summary>
        string Format(string a_flags, int a_width = -1, int a_precision = 2);

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        MadlibArg Clone();

        /// <summary>
        /// Gives the option block text for this argument.
        /// </summary>
        string GetOptionBlock();
    }
}
