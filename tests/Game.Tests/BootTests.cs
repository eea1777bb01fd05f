using System.Linq;
using Xunit;

// Boot and patching, privacy consent, anonymous login, the intro, the main menu.
public class BootTests
{
	[Fact]
	public void BootsThroughConsentAndLoginToTheMainMenuAndLoadsTheSaveAgain()
	{
		string data = PlayerRun.NewDataFolder();
		string first = PlayerRun.Run(data, PlayerRun.TO_MAIN_MENU.Concat(new[] { "show", "click nowhere/at/all", "show", "quit" }).ToArray());
		Assert.Contains("Client has opted in for region US version 1", first);
		Assert.Contains("LoginComplete: Result=LR_OK AuthProvider=AP_ANON", first);
		Assert.Contains("MainMenu/button_play [button]", first);
		Assert.Contains("error: no active object to click at nowhere/at/all", first);

		// Consent and the intro are not asked again: the second run goes straight to the main menu.
		string second = PlayerRun.Run(data, "frames 150", "show", "quit");
		Assert.DoesNotContain("UI_PrivacyPolicy", second);
		Assert.DoesNotContain("OnCinematicStart", second);
		Assert.Contains("MainMenu/button_play [button]", second);
	}
}
