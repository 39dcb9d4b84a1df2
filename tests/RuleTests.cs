/*
 * Checks single game rules, several of them by calling ManagerPrefs, MenuGame, MenuFuel and
 * MenuHealth directly rather than by driving, so each rule is tested apart from the physics. The
 * ads test loads its own scene; every other test calls Race first. The gauge tests switch the car
 * off, so only the values the test sets move the needle and the health count.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the game rests on: ads, records, stars, end screens, damage, pickups and the gauges.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void AnInterstitialIsShownInAboutAThirdOfStarts()
    {
        // 600 interstitial Ads objects run for one frame. A third would be 200, and the 140 to 260
        // range leaves room for chance.
        Scene.Load(Enumerable.Range(0, 600).Select(i => Scenes.Node("ads")).ToArray());
        foreach (GameObject ads in Scene.roots)
        {
            ads.AddComponent<Ads>().mode = Ads.Mode.INTERSTITIAL;
        }
        Run("frames 1");
        Assert.InRange(HZInterstitialAd.shown.Count, 140, 260);
    }

    [Fact]
    public void TheBestTimeIsKeptAndTheFirstTimeAlwaysCounts()
    {
        Race();
        ManagerPrefs prefs = Find<ManagerPrefs>();
        // After 50, the later 60 is returned but is not a best. Then 40 beats 50, so it is a best
        // and is stored.
        prefs.SetTime(50);
        prefs.SetTime(60);
        prefs.GetTime(out float time, out bool best);
        Assert.Equal((60f, false), (time, best));
        prefs.SetTime(40);
        prefs.GetTime(out time, out best);
        Assert.Equal((40f, true), (time, best));
        Assert.Equal(40f, PlayerPrefs.GetFloat(Constants.Keys.TIME + 0));
    }

    [Fact]
    public void TheDistanceKeepsTheFurthestCappedAtTheFinish()
    {
        Race();
        ManagerPrefs prefs = Find<ManagerPrefs>();
        // 300 then 200 keeps 300. 700 is stored as 500, so 500 is the cap.
        prefs.AddDistance(300);
        prefs.AddDistance(200);
        prefs.SetDistance();
        Assert.Equal(300, PlayerPrefs.GetInt(Constants.Keys.DISTANCE + 0));
        prefs.AddDistance(700);
        prefs.SetDistance();
        Assert.Equal(500, PlayerPrefs.GetInt(Constants.Keys.DISTANCE + 0));
    }

    [Fact]
    public void CoinsMoveTheRunsCountAndTheBalance()
    {
        Progress((Constants.Keys.COINS, 10));
        Race();
        ManagerPrefs prefs = Find<ManagerPrefs>();
        // Starting from 10, adding 5 and -2 gives GetCoins 3, the change during this race, while
        // the stored balance is 13.
        prefs.AddCoins(5);
        prefs.AddCoins(-2);
        Assert.Equal(3, prefs.GetCoins());
        Assert.Equal(13, PlayerPrefs.GetInt(Constants.Keys.COINS));
    }

    /// <summary>
    /// Stars hide in order a, b, c. The shown ones move up: with 1 star, b sits at -46 and c at
    /// -71; with 2, c sits at -46; with 0 or 3, both stay at 0.
    /// </summary>
    [Theory]
    [InlineData(0, "abc", 0, 0)]
    [InlineData(1, "bc", -46, -71)]
    [InlineData(2, "c", 0, -46)]
    [InlineData(3, "", 0, 0)]
    public void EarnedStarsStayHiddenAndTheRestMoveUp(int stars, string shown, float y_star_b, float y_star_c)
    {
        Progress((Constants.Keys.STARS + 0, stars));
        Race();
        MenuTimer timer = Find<MenuTimer>();
        // Pairs each image with its letter and joins the letters of the shown images, so "bc"
        // means a is hidden.
        Assert.Equal(shown, string.Concat(new[] { timer.image_star_a, timer.image_star_b, timer.image_star_c }.Zip("abc").Where(p => Shown(p.First)).Select(p => p.Second)));
        Assert.Equal((y_star_b, y_star_c), (timer.image_star_b.rectTransform.anchoredPosition.y, timer.image_star_c.rectTransform.anchoredPosition.y));
    }

    [Theory]
    [InlineData(1, 3)]
    [InlineData(3, 3)]
    public void StarsAreSavedOnlyWhenBetter(int saved, int after)
    {
        // A finish about 10 frames after the start earns 3 stars. That replaces a saved 1 and
        // leaves a saved 3 as it is.
        Progress((Constants.Keys.STARS + 0, saved));
        Race();
        Run("move 1 10", "frames 10", "move 501 10", "frames 1");
        Assert.Equal(after, PlayerPrefs.GetInt(Constants.Keys.STARS + 0));
    }

    [Fact]
    public void ADefeatNeverOpensTheFinishScreen()
    {
        Race();
        // The racer dies before crossing, so even 400 frames later no finish screen opens and no
        // cup is saved.
        Run("move 1 10", "hit ground 1 racer", "move 501 10", "frames 400");
        Assert.True(Shown(MenuGame.canvas_defeat));
        Assert.False(Shown(MenuGame.canvas_finish));
        Assert.Equal(0, PlayerPrefs.GetInt(Constants.Keys.CUP + 0));
    }

    [Fact]
    public void TheFirstEndScreenWinsAndNoneOpensWhilePaused()
    {
        Race();
        // While paused, neither end screen opens. After resume, the defeat opens first and the
        // later finish call is ignored.
        Run("click OnClickGamePause");
        MenuGame.OnGameDefeat();
        MenuGame.OnGameFinish();
        Assert.False(Shown(MenuGame.canvas_defeat) || Shown(MenuGame.canvas_finish));
        Run("click OnClickPauseResume");
        MenuGame.OnGameDefeat();
        MenuGame.OnGameFinish();
        Assert.True(Shown(MenuGame.canvas_defeat));
        Assert.False(Shown(MenuGame.canvas_finish));
    }

    [Fact]
    public void HitsAtTheThresholdChangeNothingAndTheDamageFactorIsTheCars()
    {
        Progress((Constants.Keys.AUTO, 1), (Constants.Keys.UNLOCK_AUTO + 1, 1));
        Race();
        // A hit of 0.2 changes nothing: no damage, no spark, no sound. A hit of 20 takes 12 from
        // car 1, against 10 for the default car in RaceTests.
        Run("hit ground 0.2", "frames 10");
        Assert.Equal("100", Health);
        Assert.Null(Find<EffectSpark>());
        Assert.False(Car.audio_source_auto_hit.isPlaying);
        Run("hit ground 20", "frames 10");
        Assert.Equal("88", Health);
    }

    [Fact]
    public void ARefuelDuringTheCountdownSavesTheRace()
    {
        Race();
        Run("click OnDownGameAccelerator", "frames 840");
        Assert.True(Car.audio_source_engine_shutdown.isPlaying);
        // Fuel taken 200 frames into the countdown restarts the idle sound and keeps the defeat
        // screen closed.
        Run("frames 200", "enter fuel", "frames 100");
        Assert.True(Car.audio_source_engine_idle.isPlaying);
        Assert.False(Shown(MenuGame.canvas_defeat));
    }

    [Fact]
    public void PickupsDoNothingAfterTheWreck()
    {
        Race();
        // After a wreck, health stays 0 and fuel cannot raise the needle.
        Run("hit ground 300", "frames 30");
        float needle = Needle;
        Run("enter health", "enter fuel", "frames 30");
        Assert.Equal("0", Health);
        Assert.True(Needle <= needle);
    }

    /// <summary>
    /// The sprites an image shows, frame by frame.
    /// </summary>
    private string[] Frames(UnityEngine.UI.Image image, int count) => Enumerable.Range(0, count).Select(i =>
    {
        // Each sample steps one frame and reads the override sprite name, or null. Distinct and
        // OrderBy give a sorted set, so a blinking image yields two names and a steady one yields
        // a single name.
        Run("frames 1");
        return image.overrideSprite?.name;
    }).Distinct().OrderBy(n => n).ToArray();

    [Fact]
    public void TheFuelGaugeSlidesBlinksInDangerAndGoesOutAtEmpty()
    {
        Race();
        Car.enabled = false;
        MenuFuel fuel = Find<MenuFuel>();
        // The needle follows 86 * fuel / 90 + 28: 90 gives 114, 45 gives 43 + 28 = 71, and 0 gives
        // 28.
        fuel.SetPrev(90);
        Assert.Equal(114, Needle);
        fuel.SetNext(45);
        Run("frames 90");
        Assert.Equal(86 * 45 / 90 + 28, Needle, 3);
        // At 45 the lamp stays on sprite 0, at 20 it blinks between sprites 0 and 1, and at 0 it
        // stays on sprite 1.
        Assert.Equal(new[] { "sprites_lamp[0]" }, Frames(fuel.image_lamp, 22));
        fuel.SetNext(20);
        Run("frames 50");
        Assert.Equal(new[] { "sprites_lamp[0]", "sprites_lamp[1]" }, Frames(fuel.image_lamp, 22));
        fuel.SetNext(0);
        Run("frames 60");
        Assert.Equal(28, Needle);
        Assert.Equal(new[] { "sprites_lamp[1]" }, Frames(fuel.image_lamp, 22));
    }

    [Fact]
    public void TheHealthCountFallsFastRisesSlowAndTheHeartBlinksInDanger()
    {
        Race();
        Car.enabled = false;
        MenuHealth health = Find<MenuHealth>();
        // The count falls 4 per frame (100 to 80 in 5 frames) and rises 1 per frame (60 to 65 in 5
        // frames).
        health.SetNext(60);
        Run("frames 5");
        Assert.Equal("80", Health);
        Run("frames 5");
        health.SetNext(70);
        Run("frames 5");
        Assert.Equal("65", Health);
        // At 65 the heart has no override. At 40 it blinks, and at 0 it stays on sprite 1.
        Assert.Equal(new string[] { null }, Frames(health.image_heart, 22));
        health.SetNext(40);
        Run("frames 10");
        Assert.Equal("40", Health);
        Assert.Equal(new[] { "sprites_heart[0]", "sprites_heart[1]" }, Frames(health.image_heart, 22));
        health.SetNext(0);
        Run("frames 20");
        Assert.Equal(new[] { "sprites_heart[1]" }, Frames(health.image_heart, 22));
    }
}
