/*
 * Drives the menu scene through the example's text commands (click, key, slider, frames) and
 * checks the saved preferences, the menu's labels and canvases, and the calls recorded by the
 * audio and Application stubs. Each test begins with the menu freshly loaded on an empty save file
 * of its own. Progress writes values, saves them and restarts the game, so the menu reads them as
 * saved progress. Properties such as Menu look objects up again in whatever scene is current, so
 * they follow scene loads and restarts.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu scene: start, navigation, volumes, reset and the garage.
/// </summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// Reads the ints at prefix+0 up to prefix+(count-1). A key never written gives 0, so { 1, 0,
    /// 0, 0 } only shows that index 0 holds 1 and the rest hold 0 or nothing.
    /// </summary>
    private static int[] Saved(string prefix, int count) => Enumerable.Range(0, count).Select(i => PlayerPrefs.GetInt(prefix + i)).ToArray();

    [Fact]
    public void MenuStartWritesTheDefaultsAndOpensTheGarageOnceAfterARace()
    {
        Assert.Equal(0.5f, PlayerPrefs.GetFloat(Constants.Keys.MUSIC));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat(Constants.Keys.SOUND));
        // The three ints are summed, so a sum of 0 stands for level, car and coins all starting at
        // 0, as long as none is negative.
        Assert.Equal(0, PlayerPrefs.GetInt(Constants.Keys.LEVEL) + PlayerPrefs.GetInt(Constants.Keys.AUTO) + PlayerPrefs.GetInt(Constants.Keys.COINS));
        Assert.Equal(new[] { 1, 0, 0, 0 }, Saved(Constants.Keys.UNLOCK_LEVEL, 4));
        Assert.Equal(new[] { 1, 0 }, Saved(Constants.Keys.UNLOCK_AUTO, 2));
        // The sliders show the saved defaults, the menu music is playing and the garage is closed
        // on a first start.
        Assert.Equal(0.5f, Menu.slider_music.value);
        Assert.Equal(0.5f, Menu.slider_sound.value);
        Assert.True(Menu.manager_audio.audio.isPlaying);
        Assert.False(Shown(Menu.canvas_garage));

        // After a race, leaving through the pause menu brings the menu back with the garage open.
        // Loading the menu scene directly afterwards shows it closed, so the garage opens only on
        // the first menu load after a race.
        Race();
        Run("click OnClickGamePause", "click OnClickPauseExit", "frames 1");
        Assert.True(Shown(Menu.canvas_garage));
        game.Load(Constants.Names.SCENE_MENU);
        Assert.False(Shown(Menu.canvas_garage));

        // A saved music volume of 0 keeps the menu music from playing after the restart that
        // Progress does.
        Progress((Constants.Keys.MUSIC, 0.0f));
        Assert.False(Menu.manager_audio.audio.isPlaying);
    }

    [Fact]
    public void NavigationStepsThroughTheLayersAndPlaysTheButtonSound()
    {
        Run("click OnClickMainPlay");
        Assert.True(Shown(Menu.canvas_garage));
        // Escape, Home and Menu each close the layer opened last. Closing the credits goes back to
        // the settings, which stay shown.
        Run("key Escape", "frames 1");
        Assert.False(Shown(Menu.canvas_garage));
        Run("click OnClickMainExit", "click OnClickExitNo");
        Assert.False(Shown(Menu.canvas_exit));
        Run("click OnClickMainSettings", "click OnClickSettingsReset", "key Home", "frames 1");
        Assert.False(Shown(Menu.canvas_reset));
        Run("click OnClickSettingsCredits", "key Menu", "frames 1");
        Assert.False(Shown(Menu.canvas_credits));
        Assert.True(Shown(Menu.canvas_settings));
        Run("click OnClickSettingsClose", "click OnClickMainRate", "click OnClickMainVk", "click OnClickMainTwitter", "click OnClickMainFacebook");
        Assert.False(Shown(Menu.canvas_settings));
        Assert.Equal(new[] { Constants.Links.URL_RATE, Constants.Links.URL_VK, Constants.Links.URL_TWITTER, Constants.Links.URL_FACEBOOK }, Application.urls_opened);
        // There are only 11 one-shots for the 14 clicks and key presses above, so some of these
        // steps play no button sound. Each one-shot that does play uses the default sound volume
        // of 0.5.
        Assert.Equal(11, Menu.audio.count_one_shots);
        Assert.Equal(0.5f, Menu.audio.volume_one_shot);

        // With no layer open, Escape opens the exit dialog instead of closing something.
        Run("key Escape", "frames 1");
        Assert.True(Shown(Menu.canvas_exit));
        Run("click OnClickExitYes");
        Assert.True(Application.is_quit);
    }

    [Fact]
    public void VolumesAreSavedAndTheMusicPausesAtZero()
    {
        AudioSource music = Menu.manager_audio.audio;
        // Dropping the music slider to 0 pauses the music rather than stopping it. The stub sets
        // is_paused only when Pause is called on a source that is playing.
        Run("slider slider_music 0");
        Assert.Equal(0.0f, PlayerPrefs.GetFloat(Constants.Keys.MUSIC));
        Assert.True(music.is_paused);
        // Raising the slider again resumes the music at the new volume and saves that volume.
        Run("slider slider_music 0.8");
        Assert.True(music.isPlaying);
        Assert.Equal(0.8f, music.volume);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat(Constants.Keys.MUSIC));

        // Moving the sound slider saves the volume at once but plays nothing. The sample sound, at
        // the new volume, plays only on OnPointerUpSettings.
        Run("slider slider_sound 0.3");
        Assert.Equal(0.3f, PlayerPrefs.GetFloat(Constants.Keys.SOUND));
        Assert.Equal(0, Menu.audio.count_one_shots);
        Run("click OnPointerUpSettings");
        Assert.Equal(0.3f, Menu.audio.volume_one_shot);
    }

    [Fact]
    public void ResetWipesTheProgressAndRedrawsFromTheDefaults()
    {
        Progress((Constants.Keys.COINS, 500), (Constants.Keys.UNLOCK_LEVEL + 1, 1), (Constants.Keys.MUSIC, 0.2f));
        Assert.Equal("500", Menu.text_coins.text);
        // Declining the reset leaves the saved coins untouched.
        Run("click OnClickMainSettings", "click OnClickSettingsReset", "click OnClickResetNo");
        Assert.Equal(500, PlayerPrefs.GetInt(Constants.Keys.COINS));
        // After confirming, the coins, the music volume and the unlocks go back to the values a
        // fresh start writes, and the settings layer closes.
        Run("click OnClickSettingsReset", "click OnClickResetYes");
        Assert.Equal("0", Menu.text_coins.text);
        Assert.Equal(0.5f, Menu.slider_music.value);
        Assert.Equal(new[] { 1, 0, 0, 0 }, Saved(Constants.Keys.UNLOCK_LEVEL, 4));
        Assert.False(Shown(Menu.canvas_settings));
    }

    [Fact]
    public void GarageBrowsesWithinBoundsAndShowsEachTrackAndCar()
    {
        // Saved results for track index 0. With these values, the track shows stars a and b and
        // gem a only.
        Progress((Constants.Keys.CUP + 0, 1), (Constants.Keys.TIME + 0, 42.5f), (Constants.Keys.STARS + 0, 2), (Constants.Keys.GEM_C + 0, 120));
        // Pressing left on the first track stays on index 0 ("LEVEL 1"), so browsing never goes
        // below the first track.
        Run("click OnClickMainPlay", "click OnClickGarageLevelLeft");
        Assert.Equal("LEVEL 1", Menu.text_level.text);
        Assert.Equal("42.5", Menu.text_timer.text);
        Assert.Equal(new[] { true, true, false, true, false, false }, new[]
        {
            Menu.image_star_a, Menu.image_star_b, Menu.image_star_c, Menu.image_gem_a, Menu.image_gem_b, Menu.image_gem_c,
        }.Select(Shown));
        Assert.True(Menu.button_go.interactable);

        // Moving right saves LEVEL as 1 at once. Track 1 is locked, so its price of 100 shows, the
        // cup hides and Go is disabled.
        Run("click OnClickGarageLevelRight");
        Assert.Equal(1, PlayerPrefs.GetInt(Constants.Keys.LEVEL));
        Assert.True(Shown(Menu.text_unlock_level));
        Assert.Equal("100", Menu.text_unlock_level.text);
        Assert.False(Shown(Menu.image_cup));
        Assert.False(Menu.button_go.interactable);
        // The index goes 1 to 2 to 3 and then stays at 3, so the third press does nothing and the
        // last track is "LEVEL 4" with sprite 3.
        Run("click OnClickGarageLevelRight", "click OnClickGarageLevelRight", "click OnClickGarageLevelRight");
        Assert.Equal("LEVEL 4", Menu.text_level.text);
        Assert.Equal(Menu.sprites_level[3], Menu.image_level.overrideSprite);

        // Three lefts go back to index 0. Two rights on the car go 0 to 1 and then stay at 1, so
        // "MODEL B" shows with its price of 600 and Go is disabled. Two lefts go back to car 0,
        // which is unlocked.
        Run("click OnClickGarageLevelLeft", "click OnClickGarageLevelLeft", "click OnClickGarageLevelLeft", "click OnClickGarageAutoRight", "click OnClickGarageAutoRight");
        Assert.Equal("MODEL B", Menu.text_auto.text);
        Assert.Equal(1, PlayerPrefs.GetInt(Constants.Keys.AUTO));
        Assert.Equal("600", Menu.text_unlock_auto.text);
        Assert.False(Menu.button_go.interactable);
        Run("click OnClickGarageAutoLeft", "click OnClickGarageAutoLeft");
        Assert.Equal("MODEL A", Menu.text_auto.text);
        Assert.True(Menu.button_go.interactable);
    }

    [Fact]
    public void UnlockingBuysWithCoinsOrOpensTheUnlockDialog()
    {
        // Starting with 700 coins, unlocking track 1 costs 100, leaving 600. Unlocking car 1 then
        // costs 600, leaving 0. game.Click reports false for that car's unlock button once the car
        // is owned.
        Progress((Constants.Keys.COINS, 700));
        Run("click OnClickMainPlay", "click OnClickGarageLevelRight", "click OnClickGarageUnlockLevel");
        Assert.Equal(1, PlayerPrefs.GetInt(Constants.Keys.UNLOCK_LEVEL + 1));
        Assert.Equal("600", Menu.text_coins.text);
        Assert.True(Menu.button_go.interactable);
        Run("click OnClickGarageAutoRight", "click OnClickGarageUnlockAuto");
        Assert.Equal(1, PlayerPrefs.GetInt(Constants.Keys.UNLOCK_AUTO + 1));
        Assert.Equal(0, PlayerPrefs.GetInt(Constants.Keys.COINS));
        Assert.False(game.Click("OnClickGarageUnlockAuto"));

        // With 0 coins, trying to unlock track 2 opens the unlock dialog and unlocks nothing. OK
        // closes the dialog and returns to the garage.
        Run("click OnClickGarageLevelRight", "click OnClickGarageUnlockLevel");
        Assert.True(Shown(Menu.canvas_unlock));
        Assert.Equal(0, PlayerPrefs.GetInt(Constants.Keys.UNLOCK_LEVEL + 2));
        Run("click OnClickUnlockOk");
        Assert.False(Shown(Menu.canvas_unlock));
        Assert.True(Shown(Menu.canvas_garage));
    }

    [Fact]
    public void UpgradesArePricedFromTheTableUpToMax()
    {
        // The coins equal the sum of the upgrade table, and ten upgrades of C leave exactly 0.
        // After the first upgrade, "1/10" shows with a next price of 40, and the count is saved
        // under the key ending "0_2".
        Progress((Constants.Keys.COINS, Constants.Unlock.UPGRADE.Sum()));
        Run("click OnClickMainPlay", "click OnClickGarageUpgradeC");
        Assert.Equal("1/10", Menu.text_upgrade_c.text);
        Assert.Equal("40", Menu.text_unlock_upgrade_c.text);
        Assert.Equal(1, PlayerPrefs.GetInt(Constants.Keys.UPGRADE + "0_2"));
        for (int i = 1; i < 10; i++)
        {
            Run("click OnClickGarageUpgradeC");
        }
        // At 10/10 the price gives way to the max label, the coin icon hides and game.Click
        // reports false.
        Assert.Equal("10/10", Menu.text_upgrade_c.text);
        Assert.Equal("0", Menu.text_coins.text);
        Assert.True(Shown(Menu.text_max_c));
        Assert.False(Shown(Menu.image_coin_c));
        Assert.False(game.Click("OnClickGarageUpgradeC"));

        // Car 1 is not unlocked, so its upgrade C shows a price of 20, its button is disabled, the
        // locked image shows and an upgrade A click reports false.
        Run("click OnClickGarageAutoRight");
        Assert.Equal("20", Menu.text_unlock_upgrade_c.text);
        Assert.False(Menu.button_upgrade_c.interactable);
        Assert.True(Shown(Menu.image_update_locked_c));
        Assert.False(game.Click("OnClickGarageUpgradeA"));
    }

    [Fact]
    public void ShortOfCoinsAnUpgradeSpendsNothing()
    {
        // With 10 coins, an upgrade opens the unlock dialog, keeps all 10 coins and leaves the
        // level at 0/10.
        Progress((Constants.Keys.COINS, 10));
        Run("click OnClickMainPlay", "click OnClickGarageUpgradeA");
        Assert.True(Shown(Menu.canvas_unlock));
        Assert.Equal(10, PlayerPrefs.GetInt(Constants.Keys.COINS));
        Assert.Equal("0/10", Menu.text_upgrade_a.text);
    }

    [Fact]
    public void GoShowsTheLoadingScreenSavesAndLoadsTheTracksScene()
    {
        // Track 3 is unlocked and the saved level is 2, so one press right selects index 3. Go
        // shows the loading screen with background sprite 3 and writes "level\tint\t3", the line
        // format of PlayerPrefs.Save, to the file before the next frame loads SCENE_LEVEL_D.
        Progress((Constants.Keys.UNLOCK_LEVEL + 3, 1), (Constants.Keys.LEVEL, 2));
        Run("click OnClickMainPlay", "click OnClickGarageLevelRight", "click OnClickGarageGo");
        Assert.True(Shown(Menu.canvas_loading));
        Assert.Equal(Menu.sprites_background[3], Menu.image_background.overrideSprite);
        Assert.Contains("level\tint\t3", File.ReadAllText(path));
        Run("frames 1");
        Assert.Equal(Constants.Names.SCENE_LEVEL_D, Application.loadedLevelName);
    }

    [Theory]
    [InlineData(7, "7", -6)]
    [InlineData(42, "42", -12)]
    [InlineData(420, "420", -18)]
    [InlineData(4200, "4200", -24)]
    [InlineData(123456, "99999", -32)]
    public void CoinLabelCapsAtFiveDigitsAndMovesTheIcon(int coins, string text, float x)
    {
        // The label shows the count up to 99999, so 123456 shows as "99999". The icon's x goes -6,
        // -12, -18 and -24 for one to four digits and -32 for five.
        Progress((Constants.Keys.COINS, coins));
        Assert.Equal(text, Menu.text_coins.text);
        Assert.Equal(x, Menu.image_coin.rectTransform.anchoredPosition.x);
    }

    [Fact]
    public void SecondStartReadsBackWhatWasSaved()
    {
        // The sound volume, set in the menu before Go wrote the file, is read back as 0.2. The
        // music change made after leaving the menu is not read back, so the slider shows 0.5 after
        // the restart.
        Run("slider slider_sound 0.2", "click OnClickMainPlay", "click OnClickGarageGo");
        Run("slider slider_music 0.7");
        game = new Game(path);
        Assert.Equal(0.2f, Menu.slider_sound.value);
        Assert.Equal(0.5f, Menu.slider_music.value);
    }
}
