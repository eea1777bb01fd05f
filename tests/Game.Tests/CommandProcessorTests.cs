/*
 * Registers a console command delegate, runs typed lines through the processor, and checks the
 * arguments the delegate receives and the result codes.
 */
using Xunit;

// The CSR console: typed commands reach the registered delegate with their arguments.
public class CommandProcessorTests
{
	[Fact]
	public void QuotedArgumentsReachTheDelegateWhole()
	{
		string[] got = null;
		CommandProcessor.RegisterCommand("Pan", a_args => { got = a_args; return new CommandResult { m_returnType = CommandReturnType.SUCCESS }; }, "pan NAME");
		CommandResult result = CommandProcessor.ProcessCommand("/PAN \"login 1234\" x");
		Assert.Equal(CommandReturnType.SUCCESS, result.m_returnType);
		// The delegate gets the command word as typed, then the quoted text as a single argument.
		Assert.Equal(new[] { "PAN", "login 1234", "x" }, got);
		// No command is registered for "nope", so the processor answers with an error.
		Assert.Equal(CommandReturnType.ERROR, CommandProcessor.ProcessCommand("nope").m_returnType);
	}
}
