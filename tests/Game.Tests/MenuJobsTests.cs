using System;
using System.IO;
using System.Linq;
using L10N;
using Xunit;

// Main menu, options (and the saved settings on a second run), localisation,
// credits and the intro cinematic.
public class MenuJobsTests
{
	static string[] ToMenu(params string[] a_more)
	{
		return PlayerRun.TO_MAIN_MENU.Concat(a_more).Concat(new[] { "quit" }).ToArray();
	}

	static string After(string a_output, string a_command)
	{
		int at = a_output.IndexOf("> " + a_command, StringComparison.Ordinal);
		Assert.True(at >= 0, "no command " + a_command);
		return a_output.Substring(at);
	}

	[Fact]
	public void MainMenuShowsVersionAndSaveLabelAndPlayStartsTheFirstSectorWhileItIsNotCompleted()
	{
		string output = PlayerRun.Run(PlayerRun.NewDataFolder(), ToMenu("show", "click button_play", "frames 5"));
		Assert.Contains("MainMenu/label_version \"1.0.0 rev1\"", output);
		Assert.Contains("MainMenu/SaveData/label_save_data \"Your progress is saved on this device. Connect to keep it safe.\"", output);
		Assert.Contains("MainMenu/button_play/label_play \"Play\"", output);
		Assert.Contains("StartZone Sector_1_1", output);
		Assert.Contains("Loading level Sector_1_1", output);
	}

	[Fact]
	public void OptionsApplyAndSaveSoundMusicAndPushAndShowThemAgainOnTheSecondRun()
	{
		string data = PlayerRun.NewDataFolder();
		string first = PlayerRun.Run(data, ToMenu("click button_options", "frames 5", "show",
			"tap 495 460", "tap 785 460", "tap 580 460", "tap 340 520", "tap 940 460", "frames 10",
			"tap 970 380", "tap 310 100", "frames 5", "show", "key Escape", "frames 10", "show"));
		string opened = After(first, "frames 5");
		Assert.Contains("UI_Options/label_title \"Options\"", opened);
		Assert.Contains("UI_Options/slider_sound [button] fill=1.00", opened);
		Assert.Contains("UI_Options/button_music [button] sprite=icon_music_on", opened);
		Assert.Contains("UI_Options/toggle_push/label_on \"On\"\n", opened);
		Assert.DoesNotContain("button_home", opened);
		// The borders of a slider read as 0 and 1, a point between them as its share of the track.
		string[] volumes = After(first, "tap 495 460").Split('\n').Where(l => l.Contains("Volumes:")).Select(l => l.Substring(l.IndexOf("Volumes:"))).ToArray();
		Assert.Equal(new[] { "Volumes: sound 0.00, music 1.00", "Volumes: sound 1.00, music 1.00", "Volumes: sound 0.29, music 1.00", "Volumes: sound 0.29, music 0.00" }, volumes);
		Assert.Contains("[Support] ticket opened for user", first);
		// Each control takes the taps at its own place: the music button, the push toggle, help, privacy.
		// The player opted in on this run, so the privacy button shows and opens the policy.
		string changed = After(first, "tap 310 100");
		Assert.Contains("UI_PrivacyPolicy(Clone)/label_title \"Privacy Policy\"", changed);
		Assert.Contains("UI_Options/toggle_push/label_off \"Off\"\n", changed);
		Assert.Contains("UI_Options/button_music [button] sprite=icon_music_off", changed);
		Assert.DoesNotContain("UI_Options/", After(first, "key Escape"));

		// With the help desk unavailable, Help says so.
		string settings = Path.GetTempFileName();
		File.WriteAllText(settings, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StandIns.txt")).Replace("support.available=true", "support.available=false"));
		string second = PlayerRun.RunWith(new[] { "--settings", settings }, data, "frames 150", "click button_options", "frames 5", "show", "click UI_Options/button_help", "frames 5", "show", "quit");
		Assert.Contains("UI_MessageBox/label_title \"Support Unavailable\"", After(second, "click UI_Options/button_help"));
		Assert.DoesNotContain("[Support] ticket opened", second);
		Assert.Contains("Volumes: sound 0.29, music 0.00", second);
		Assert.Contains("UI_Options/slider_sound [button] fill=0.29", second);
		Assert.Contains("UI_Options/slider_music [button] fill=1.00", second);
		Assert.Contains("UI_Options/button_music [button] sprite=icon_music_off", second);
		Assert.Contains("UI_Options/button_sound [button] sprite=icon_sound_on", second);
		Assert.Contains("UI_Options/toggle_push/label_off \"Off\"\n", second);
	}

	[Fact]
	public void ChoosingTheSecondLanguageRestartsTheZoneInItAndKeepsItOnTheSecondRun()
	{
		string data = PlayerRun.NewDataFolder();
		string first = PlayerRun.Run(data, ToMenu("click button_options", "frames 5", "tap 840 210", "frames 2", "show",
			"click UI_Options/button_close", "frames 31", "show", "click button_options", "frames 5", "click UI_Options/button_privacy", "frames 5", "show"));
		string switched = After(first, "frames 2");
		Assert.Contains("UI_Options/label_title \"Réglages\"", switched);
		Assert.Contains("UI_Options/button_credits/label_credits \"Générique\"", switched);
		Assert.Contains("StartZone MainMenu", After(first, "click UI_Options/button_close"));
		string menu = After(first, "frames 31");
		Assert.Contains("MainMenu/button_play/label_play \"Jouer\"", menu);
		Assert.Contains("UI_Options/button_close/label \"Fermer\"", After(first, "click UI_Options/button_privacy"));
		// The madlib parameters of the policy text are filled in the French string too.
		Assert.Matches(@"notre \[url=http://127\.0\.0\.1:\d+/privacy/fr_FR/policy\.html\]politique de confidentialité\[/url\]", After(first, "click UI_Options/button_privacy"));

		string second = PlayerRun.Run(data, new[] { "frames 150", "show", "click button_play", "frames 60" }.Concat(PlayerRun.START_DIALOG)
			.Concat(new[] { "tap 500 225", "frames 5", "show", "tap 640 157", "frames 5", "show", "quit" }).ToArray());
		Assert.Contains("MainMenu/button_play/label_play \"Jouer\"", second);
		// In the first sector's preview a tap on the house, then on the soldier, shows what each is in French.
		Assert.Contains("label_description \"Une maison de famille. Démolissez-la pour remplir votre jauge de combo.\"", After(second, "tap 500 225"));
		Assert.Contains("label_description \"Un soldat qui tire sur les monstres de loin.\"", After(second, "tap 640 157"));
	}

	[Fact]
	public void CreditsScrollAndReturnToTheMainMenuAlsoOnBack()
	{
		string output = PlayerRun.Run(PlayerRun.NewDataFolder(), ToMenu("click button_options", "frames 5", "click UI_Options/button_credits", "frames 40", "show",
			"frames 270", "click button_options", "frames 5", "click UI_Options/button_credits", "frames 41", "key Escape", "frames 5", "show"));
		Assert.Contains("Credits/panel_credits/table_credits/000UI_CreditsHeader \"Made By\"", output);
		Assert.Contains("Credits/panel_credits/table_credits/002UI_CreditsLine \"The development team\"", output);
		Assert.Contains("Credits/panel_credits/table_credits/004UI_CreditsLine \"Thanks for playing!\"", output);
		// The scroll ends and the main menu comes back by itself.
		Assert.Contains("Loading level MainMenu", After(output, "frames 270"));
		Assert.Contains("Loading level MainMenu", After(output, "key Escape"));
		Assert.Contains("MainMenu/button_play [button]", After(output, "key Escape"));
	}

	[Fact]
	public void TheIntroStepsWithNextReplaysAndEndsMutingAudioMeanwhile()
	{
		string output = PlayerRun.Run(PlayerRun.NewDataFolder(), ToMenu("click button_options", "frames 5", "click UI_Options/button_cinematic", "frames 1", "show",
			"frames 30", "show",
			"click UI_Cutscene_Intro01/button_next", "frames 30", "click UI_Cutscene_Intro01/button_next", "frames 30",
			"click UI_Cutscene_Intro01/button_next", "frames 30", "show",
			"click UI_Cutscene_Intro01/button_replay", "frames 12", "show", "frames 20", "show",
			"click UI_Cutscene_Intro01/button_next", "frames 30", "click UI_Cutscene_Intro01/button_next", "frames 30",
			"click UI_Cutscene_Intro01/button_next", "frames 30", "click UI_Cutscene_Intro01/button_next", "frames 30", "show",
			"click UI_Options/button_cinematic", "frames 2", "click UI_Cutscene_Intro01/button_skip", "frames 2", "show"));
		string[] shows = output.Split("> show").Skip(1).ToArray();
		Assert.Contains("Everything muted", output);
		// Opened: only skip shows; next fades in once the first scene is in.
		Assert.Contains("UI_Cutscene_Intro01/button_next [button] (hidden)", shows[0]);
		Assert.Contains("UI_Cutscene_Intro01/button_skip [button]\n", shows[0]);
		Assert.Contains("UI_Cutscene_Intro01/button_next [button]\n", shows[1]);
		Assert.Contains("UI_Cutscene_Intro01/button_replay [button] (hidden)", shows[1]);
		// After the third step the last scene offers replay as well.
		Assert.Contains("UI_Cutscene_Intro01/button_replay [button]\n", shows[2]);
		// Replay starts again from the first scene: both fade out, then next comes back alone.
		Assert.Contains("UI_Cutscene_Intro01/button_next [button] (hidden)", shows[3]);
		Assert.Contains("UI_Cutscene_Intro01/button_replay [button] (hidden)", shows[3]);
		Assert.Contains("UI_Cutscene_Intro01/button_next [button]\n", shows[4]);
		Assert.Contains("UI_Cutscene_Intro01/button_replay [button] (hidden)", shows[4]);
		// Four steps from the start end it and give the sound back; so does skip.
		Assert.Contains("Everything unmuted", shows[4]);
		Assert.DoesNotContain("UI_Cutscene_Intro01", shows[5].Split("> click")[0]);
		Assert.Contains("Everything unmuted", shows[5]);
		Assert.DoesNotContain("UI_Cutscene_Intro01", shows[6]);
	}

	[Fact]
	public void StringsShowTheChosenLocaleAndMarkWhatIsMissing()
	{
		UnityEngine.Host.Start(PlayerRun.ASSETS, PlayerRun.NewDataFolder());
		StringTable table = Singleton<StringTable>.Instance();
		LocalizationText title = new LocalizationText("Global", "OPTIONS_TITLE");
		LocalizationText missing = new LocalizationText("Global", "NO_SUCH_KEY");
		try
		{
			// Without the section the key's name shows; a key missing from a loaded section is starred.
			Assert.Equal("Global_OPTIONS_TITLE", title.Text);
			Assert.Equal(LocalizationText.NO_KEY, new LocalizationText().Text);
			bool loaded = false;
			table.LoadStringSection("Global", (a_section, a_ok) => loaded = a_ok);
			Assert.True(loaded);
			Assert.Equal("Options", title.Text);
			Assert.Equal("*Global_NO_SUCH_KEY", missing.Text);

			// The second locale replaces the loaded strings; a key it lacks is starred.
			Assert.True(AssetFactory.Instance().SetLocalePreference("fr-FR"));
			Assert.False(AssetFactory.Instance().SetLocalePreference("fr_FR"));
			MainMenuOptionsWindow.ReloadStringSections();
			Assert.Equal(new[] { "Global" }, table.GetLoadedStrings());
			Assert.Equal("Réglages", title.Text);
			Assert.Equal("*Global_NO_SUCH_KEY", missing.Text);
			Assert.False(AssetFactory.Instance().SetLocalePreference("xx-XX"));
		}
		finally
		{
			AssetFactory.Instance().SetLocalePreference("en-US");
			while (table.ReleaseStringSection("Global")) { }
		}
	}

	[Fact]
	public void MadlibArgumentsAreFormattedThroughTheGrammar()
	{
		StringTable table = Singleton<StringTable>.Instance();
		string coins = "You have #COUNT# {[s]coin|[p]coins}.";
		Assert.Equal("You have 1 coin.", table.FormatString(coins, new MadlibBlock().AddArg("COUNT", 1)));
		Assert.Equal("You have 0 coins.", table.FormatString(coins, new MadlibBlock().AddArg("COUNT", 0)));
		Assert.Equal("12,345", table.FormatString("%N0%#COUNT#", new MadlibBlock().AddArg("COUNT", 12345)));
		Assert.Equal("Gold: 2.50", table.FormatString("Gold: #GOLD#", new MadlibBlock().AddArg("GOLD", 2.5f)));
		Assert.Equal("Hi Ann!", table.FormatString("Hi #NAME#!", new MadlibBlock().AddArg("NAME", "Ann")));
		// A block's own token prefixes its names; arguments of an earlier call do not carry over.
		Assert.Equal("2 x #COUNT#", table.FormatString("#R_COUNT# x #COUNT#", new MadlibBlock("R").AddArg("COUNT", 2)));
		Assert.Equal("#NAME# left", table.FormatString("#NAME# left", (MadlibBlock)null));
		Assert.Equal("#COUNT#", table.FormatString("\\#COUNT\\#", new MadlibBlock().AddArg("COUNT", 3)));
		// An escaped newline becomes a line break with or without option blocks; an empty option leaves one space.
		Assert.Equal("Line one\nLine two", table.FormatString("Line one\\nLine two", new MadlibBlock()));
		Assert.Equal("A 1 dog", table.FormatString("A #COUNT# {[s]|[p]big} dog", new MadlibBlock().AddArg("COUNT", 1)));
	}
}
