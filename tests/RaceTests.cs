/*
 * Drives the race scene from outside through the GameTest helpers and checks what the player would
 * see. Each test calls Race, then feeds scripted commands to Run (clicks, moves, hits, pickups,
 * frame steps, keys) and asserts on the car, the menus, the camera and the values in PlayerPrefs.
 * Some tests first pass key/value pairs to Progress so the race opens on a chosen saved state.
 * Frame counts decide when each check is taken, so many checks are placed just before and just
 * after a delay, such as 299 and then 2 frames, to pin down the frame on which something happens.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The race scenes: start, driving, the timer, hits, pickups, obstacles, pause and the end screens.
/// </summary>
public class RaceTests : GameTest
{
    /// <summary>
    /// Z distance between the camera and the car. The tests expect 15 at the start, 0 after
    /// driving, and 2.5 on the finish screen.
    /// </summary>
    private static float CameraBehind => Find<ManagerCamera>().transform.position.z - Car.transform.position.z;

    [Fact]
    public void RaceStartSpawnsTheChosenCarWithItsUpgradesAndFillsTheGauges()
    {
        // Seeds car index 1 with its unlock, two upgrade entries, both volumes, one earned star, a
        // best distance of 250, a gem and 77 coins, so the checks below can be traced back to
        // these values.
        Progress((Constants.Keys.AUTO, 1), (Constants.Keys.UNLOCK_AUTO + 1, 1), (Constants.Keys.UPGRADE + "1_0", 3), (Constants.Keys.UPGRADE + "1_3", 1),
            (Constants.Keys.MUSIC, 0.3f), (Constants.Keys.SOUND, 0.4f), (Constants.Keys.STARS + 0, 1), (Constants.Keys.DISTANCE + 0, 250),
            (Constants.Keys.GEM_A + 0, 100), (Constants.Keys.COINS, 77));
        Race();
        Assert.Equal("model-b", Car.name);
        // Health starts at 110 here, while every other test shows 100, so the seeded upgrades
        // raise the starting health.
        Assert.Equal("110", Health);
        Assert.Equal(114, Needle);
        ManagerScene scene = Find<ManagerScene>();
        Assert.True(scene.audio_source_music.isPlaying);
        // Music takes the MUSIC value 0.3 and the engine idle takes the SOUND value 0.4, so the
        // two volumes are read separately.
        Assert.Equal(0.3f, scene.audio_source_music.volume);
        Assert.Equal(0.4f, Car.audio_source_engine_idle.volume);

        MenuTimer timer = Find<MenuTimer>();
        // The star thresholds show as 60, 55 and 45. With one star already saved, star a is hidden
        // and star c moves to -71, the same layout the star theory in RuleTests expects for one
        // star.
        Assert.Equal(new[] { "60", "55", "45" }, new[] { timer.text_star_a.text, timer.text_star_b.text, timer.text_star_c.text });
        Assert.False(Shown(timer.image_star_a));
        Assert.Equal(-71, timer.image_star_c.rectTransform.anchoredPosition.y);

        MenuMap map = Find<MenuMap>();
        // A best distance of 250 puts the marker at x 14. Gem a, saved at 100, sits at -87, the
        // same x the best marker takes after a best of 100 in the distance test.
        Assert.Equal(14, map.image_best.rectTransform.anchoredPosition.x);
        Assert.Equal(-87, map.image_gem_a.rectTransform.anchoredPosition.x);
        // Gem b was never seeded, so its marker stays hidden.
        Assert.False(Shown(map.image_gem_b));
        Assert.Equal("77", map.text_coin.text);

        Assert.Equal(15, CameraBehind, 2);
        // After 101 frames on the accelerator the camera has closed the 15 units to 0. Back motor
        // torque is 62, against 56 in the unupgraded driving test.
        Run("click OnDownGameAccelerator", "frames 101");
        Assert.Equal(62, Car.wheel_collider_back_left.motorTorque);
        Assert.Equal(0, CameraBehind, 2);
        Assert.Equal(Constants.Ads.PUBLISHER_ID, HeyzapAds.publisher_id);
    }

    [Fact]
    public void DrivingAcceleratesBrakesReversesTiltsAndRunsOutOfFuel()
    {
        Race();
        Run("click OnDownGameAccelerator", "move 1 20", "frames 1");
        // All four wheels drive at 56. The friction sound and a back wheel particle system start
        // together with the throttle.
        Assert.Equal(new[] { 56f, 56f, 56f, 56f }, Scenes.Wheels(Car).Select(w => w.motorTorque));
        Assert.True(Car.particle_system_back_left_a.isPlaying);
        Assert.True(Car.audio_source_auto_friction.isPlaying);
        float needle = Needle;
        // After the accelerator is released, the needle is lower one frame later.
        Run("click OnUpGameAccelerator", "frames 1");
        Assert.True(Needle < needle);
        // With the accelerator released, the motor gives 0, the front wheels brake at 20 and the
        // back wheels brake at 40.
        Assert.Equal(new[] { 0f, 20f, 40f }, new[] { Car.wheel_collider_back_left.motorTorque, Car.wheel_collider_front_left.brakeTorque, Car.wheel_collider_back_left.brakeTorque });

        // The brake button puts 80 on the back wheels, which is double the coasting value of 40.
        Run("click OnDownGameBrake", "frames 1");
        Assert.Equal(80, Car.wheel_collider_back_right.brakeTorque);
        // Moving with 0 as the second argument flips the motor to -56, the same size as forward
        // drive, so the car reverses.
        Run("move 1 0", "frames 2");
        Assert.Equal(-56, Car.wheel_collider_front_right.motorTorque);
        // Once the ground contact is removed, the body gets a positive x torque, which tilts the
        // car in the air.
        Run("ground off", "frames 1");
        Assert.True(Car.rigidbody.torque.x > 0);

        // 840 frames at full throttle empty the tank. The shutdown sound plays, the idle sound
        // stops and the motor gives 0, but the defeat screen only opens within the next 250
        // frames. RuleTests shows that a refuel 200 frames in cancels it.
        Run("click OnDownGameAccelerator", "frames 840");
        Assert.True(Car.audio_source_engine_shutdown.isPlaying);
        Assert.False(Car.audio_source_engine_idle.isPlaying);
        Assert.Equal(0, Car.wheel_collider_front_right.motorTorque);
        Assert.False(Shown(MenuGame.canvas_defeat));
        Run("frames 250");
        Assert.True(Shown(MenuGame.canvas_defeat));
    }

    [Fact]
    public void TimerStartsAtTheLineLosesStarsAndTheFinishIsSaved()
    {
        // Seeds a level-10 upgrade entry before the timer run.
        Progress((Constants.Keys.UPGRADE + "0_2", 10));
        Race();
        MenuTimer timer = Find<MenuTimer>();
        Run("frames 10");
        // Ten frames after the start the timer is still blank, so it only starts once the car
        // moves past the line.
        Assert.Equal("", timer.text_timer.text);
        Run("move 1 10", "frames 1000", "enter fuel");
        // Steps one frame at a time until the text is exactly "45.0", so the star checks fall on
        // that threshold. If the timer skipped that value, the loop would never end.
        while (timer.text_timer.text != "45.0")
        {
            Run("frames 1");
        }
        // At 45.0 star c is still shown. Five frames later it is gone and star b is shown, so
        // going past 45 s costs star c.
        Assert.True(Shown(timer.image_star_c));
        Run("frames 5");
        Assert.False(Shown(timer.image_star_c));
        Assert.True(Shown(timer.image_star_b));

        // Crossing at 501 saves cup 1, 2 stars and a time of about 45.1, which matches the frames
        // stepped since 45.0.
        Run("move 501 10", "frames 1");
        Assert.Equal(1, PlayerPrefs.GetInt(Constants.Keys.CUP + 0));
        Assert.Equal(2, PlayerPrefs.GetInt(Constants.Keys.STARS + 0));
        Assert.Equal(45.1f, PlayerPrefs.GetFloat(Constants.Keys.TIME + 0), 1);
        Assert.True(Shown(Find<MenuMap>().image_cup));
        Assert.True(Find<ManagerScene>().audio_source_finish.isPlaying);
        // 145 frames after the finish the back wheels brake at 200 and the finish screen is still
        // closed. It opens within the next 10 frames.
        Run("frames 145");
        Assert.Equal(200, Car.wheel_collider_back_left.brakeTorque);
        Assert.False(Shown(MenuGame.canvas_finish));
        Run("frames 10");
        Assert.True(Shown(MenuGame.canvas_finish));
        Assert.Equal(2.5f, CameraBehind, 2);
        Assert.Equal(timer.text_timer.text, MenuGame.text_timer.text);
        // The finish screen copies the timer text. It uses index 1 for the timer sprite and for
        // lost star c, and index 0 for kept star b.
        Assert.Equal(MenuGame.sprites_timer[1], MenuGame.image_timer.overrideSprite);
        Assert.Equal(MenuGame.sprites_star[1], MenuGame.image_star_c.overrideSprite);
        Assert.Equal(MenuGame.sprites_star[0], MenuGame.image_star_b.overrideSprite);
    }

    [Fact]
    public void TheFurthestDistanceIsSavedOnDefeatAndShownInTheNextRace()
    {
        Race();
        Run("move 100 10", "frames 1");
        // At 100 the car marker sits near -86.2.
        Assert.Equal(-86.2f, Find<MenuMap>().image_auto.rectTransform.anchoredPosition.x, 1);
        // The car moves back to 50 before the fatal racer hit, and the saved distance is still
        // 100. So the defeat keeps the furthest point reached, not the last one.
        Run("move 50 10", "hit ground 1 racer", "frames 201");
        Assert.True(Shown(MenuGame.canvas_defeat));
        Assert.Equal(100, PlayerPrefs.GetInt(Constants.Keys.DISTANCE + 0));
        Run("click OnClickDefeatRestart", "frames 1");
        Assert.Equal(-87, Find<MenuMap>().image_best.rectTransform.anchoredPosition.x);
    }

    [Fact]
    public void HitsTakeHealthUntilTheCarIsWreckedAndTheRaceLost()
    {
        Race();
        // A hit of 20 takes 10 and a hit of 80 takes 40 (90 to 50), so this car loses half the hit
        // value.
        Run("hit ground 20 body 2", "frames 30");
        Assert.Equal("90", Health);
        Assert.True(Car.audio_source_auto_hit.isPlaying);
        Run("hit ground 80", "frames 30");
        Assert.Equal("50", Health);
        // At 50 health, smoke emission is on, fire plays and at least four sparks exist.
        Assert.True(Car.particle_system_smoke.enableEmission);
        Assert.True(Car.particle_system_fire.isPlaying);
        Assert.True(Count<EffectSpark>() >= 4);

        // The 200 hit wrecks the car: explosion sound, engine off and smoke switched to material
        // b.
        Run("hit ground 200", "frames 1");
        Assert.True(Car.audio_source_auto_explosion.isPlaying);
        Assert.False(Car.audio_source_engine_idle.isPlaying);
        Assert.Equal(Car.material_effect_smoke_b, Car.particle_system_smoke.renderer.material);
        // The particle count equals 9 plus the number of wheels that were switched inactive, so
        // each wheel removed from the car adds one particle.
        Assert.Equal(Count<UnitParticle>(), 9 + Scenes.Wheels(Car).Count(w => !w.gameObject.activeSelf));
        // The defeat screen stays closed at 299 frames after the wreck and is open at 301. The
        // wreck earns 0 coins.
        Run("frames 299");
        Assert.False(Shown(MenuGame.canvas_defeat));
        Run("frames 2");
        Assert.True(Shown(MenuGame.canvas_defeat));
        Assert.Equal("0", MenuGame.text_coins_defeat.text);
    }

    [Fact]
    public void AHitOnTheRacerKillsHim()
    {
        Race();
        // A racer-part hit on barrier-a does not kill. The same part hitting the ground shows the
        // death image, plays the death sound and zeroes the hinge spring.
        Run("hit barrier-a 9 racer");
        Assert.False(Shown(Find<MenuHealth>().image_death));
        Run("hit ground 9 racer", "frames 1");
        Assert.True(Shown(Find<MenuHealth>().image_death));
        Assert.True(Car.racer.GetComponent<UnitRacer>().audio_source_death.isPlaying);
        Assert.Equal(0, Car.racer.GetComponent<HingeJoint>().spring.spring);
        Run("frames 200");
        Assert.True(Shown(MenuGame.canvas_defeat));
    }

    [Fact]
    public void PickupsWorkOnceAndLeaveTheirEffects()
    {
        Race();
        // Three coins and gem b. A second entry into coin-a returns false, so each pickup counts
        // once.
        Run("enter coin-a", "enter coin-b", "enter coin-c", "enter gem-b");
        Assert.False(game.Enter("coin-a"));
        Assert.Equal(58, PlayerPrefs.GetInt(Constants.Keys.COINS));
        Assert.Equal("58", Find<MenuMap>().text_coin.text);
        // Gem b saves 200 and shows its map marker. Each of the four pickups spawns one loot
        // effect and one coin effect.
        Assert.Equal(200, PlayerPrefs.GetInt(Constants.Keys.GEM_B + 0));
        Assert.True(Shown(Find<MenuMap>().image_gem_b));
        Assert.Equal(4, Count<EffectLoot>());
        Assert.Equal(4, Count<EffectCoin>());

        Run("click OnDownGameAccelerator", "frames 100");
        float needle = Needle;
        // Fuel raises the needle by more than 5 within 10 frames.
        Run("enter fuel", "frames 10");
        Assert.True(Needle > needle + 5);
        // A health pickup after a 20 hit brings the count back to 100.
        Run("hit ground 20", "enter health", "frames 60");
        Assert.Equal("100", Health);
        // The klaxon plays its own sound and leaves the 58 coins unchanged.
        Run("enter klaxon");
        Assert.True(GameObject.Find("klaxon").GetComponent<UnitLoot>().audio_source.isPlaying);
        Assert.Equal(58, PlayerPrefs.GetInt(Constants.Keys.COINS));
        // Fifty frames after pickup, the coin-a object has been destroyed.
        Run("frames 50");
        Assert.Null(GameObject.Find("coin-a"));
    }

    [Fact]
    public void ABarrierBreaksIntoFallingParts()
    {
        Race();
        UnitBarrier barrier = GameObject.Find("barrier-b").GetComponent<UnitBarrier>();
        // The first barrier hit, on a wheel, leaves the parts kinematic but takes 12 health. The
        // second hit frees the parts and moves them to the PARTICLE layer. After that, Hit returns
        // false.
        Run("hit barrier-b 20 wheel 2", "frames 5");
        Assert.True(barrier.part_left[0].rigidbody.isKinematic);
        Assert.Equal("88", Health);
        Run("hit barrier-b 20");
        Assert.False(barrier.part_right[2].rigidbody.isKinematic);
        Assert.Equal(Constants.Layers.PARTICLE, barrier.part_left[2].layer);
        Assert.False(game.Hit("barrier-b", 20));
        // Ten frames later a freed part is lower, so gravity now acts on it.
        float y = barrier.part_left[0].transform.position.y;
        Run("frames 10");
        Assert.True(barrier.part_left[0].transform.position.y < y);
    }

    [Fact]
    public void ATntBoxExplodesOnceAndTheDebrisBelowGroundIsRemoved()
    {
        Race();
        // One racer hit on the TNT spawns two explosions. A second Hit returns false, so the box
        // goes off only once.
        Run("hit box-tnt 1 racer", "frames 1");
        Assert.Equal(2, Count<EffectExplosion>());
        Assert.False(game.Hit("box-tnt", 1));
        Run("frames 30");
        // The blast leaves 0 health and at least 9 particles.
        Assert.Equal("0", Health);
        Assert.True(Count<UnitParticle>() >= 9);
        // 50 frames later no particles are left and the box object is gone.
        Run("frames 50");
        Assert.Equal(0, Count<UnitParticle>());
        Assert.Null(GameObject.Find("box-tnt"));
        // "clips" followed by one frame removes every remaining explosion and spark effect.
        Run("clips");
        Run("frames 1");
        Assert.Equal(0, Count<EffectExplosion>() + Count<EffectSpark>());
    }

    [Fact]
    public void PlatformsDropTheirPartsAndSwing()
    {
        Race();
        Transform swing = Find<UnitPlatformB>().transform;
        // Platform B reaches -35 degrees around z at 175 frames and is back at 0 at 350. Only the
        // quaternion z component is compared, to 2 places.
        Run("frames 175");
        Assert.Equal(Quaternion.Euler(0, 90, -35).z, swing.localRotation.z, 2);
        Run("frames 175");
        Assert.Equal(Quaternion.Euler(0, 90, 0).z, swing.localRotation.z, 2);

        UnitPlatformA platform = Find<UnitPlatformA>();
        // Entering platform A releases part 5 within 4 frames while part 6 is still held, so the
        // parts drop one after another. By 200 frames every part from index 5 on is free, the
        // first five stay fixed, and a second Enter returns false.
        Run("frames 8");
        Assert.True(platform.parts[5].rigidbody.isKinematic);
        Run("enter platform-a", "frames 4");
        Assert.False(platform.parts[5].rigidbody.isKinematic);
        Assert.True(platform.parts[6].rigidbody.isKinematic);
        Run("frames 200");
        Assert.True(platform.parts.Skip(5).All(p => !p.rigidbody.isKinematic));
        Assert.True(platform.parts.Take(5).All(p => p.rigidbody.isKinematic));
        Assert.False(game.Enter("platform-a"));
    }

    [Fact]
    public void EffectsRiseDriftAndGoAtTheirEnd()
    {
        Race();
        // The coin effect from gem a shows sprite 3, rises over 10 frames and is gone within 40.
        Run("enter gem-a", "frames 1");
        EffectCoin coin = Find<EffectCoin>();
        Assert.Equal(coin.sprites[3], coin.GetComponent<SpriteRenderer>().sprite);
        float y = coin.transform.position.y;
        Run("frames 10");
        Assert.True(coin.transform.position.y > y);
        Run("frames 30");
        Assert.Null(Find<EffectCoin>());

        // A spark moves from one frame to the next.
        Run("hit ground 20", "frames 1");
        EffectSpark spark = Find<EffectSpark>();
        Vector3 position = spark.transform.position;
        Run("frames 1");
        Assert.NotEqual(position, spark.transform.position);
        // After the racer dies and "clips" runs, the spark and loot effects are removed and the
        // death animator's Stop flag is set.
        Run("hit ground 1 racer", "frames 1", "clips", "frames 1");
        Assert.Null(Find<EffectSpark>());
        Assert.Null(Find<EffectLoot>());
        Assert.True(Find<EffectDeath>().GetComponent<Animator>().bools["Stop"]);
    }

    [Fact]
    public void TrackPartsFollowTheCar()
    {
        Race();
        GameObject[] part = Find<ManagerScene>().part;
        // At 30, the first five track parts are inactive, active, active, active, inactive. At 130
        // the same pattern starts two parts later, so 100 units of travel shift the active window
        // by two parts.
        Run("move 30 10", "frames 1");
        Assert.Equal(new[] { false, true, true, true, false }, part.Take(5).Select(p => p.activeSelf));
        Run("move 130 10", "frames 1");
        Assert.Equal(new[] { false, true, true, true, false }, part.Skip(2).Take(5).Select(p => p.activeSelf));
    }

    [Fact]
    public void PauseStopsTimeSavesTheDistanceAndResumesRestartsOrExits()
    {
        Race();
        // Pausing at 100 sets timeScale to 0, opens the pause canvas and saves the distance.
        // Time.time does not change over 10 frames, and resuming restores a scale of 1.
        Run("move 100 10", "frames 1", "click OnClickGamePause");
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown(MenuGame.canvas_pause));
        Assert.Equal(100, PlayerPrefs.GetInt(Constants.Keys.DISTANCE + 0));
        float time = Time.time;
        Run("frames 10", "click OnClickPauseResume");
        Assert.Equal(time, Time.time);
        Assert.False(Shown(MenuGame.canvas_pause));
        Assert.Equal(1, Time.timeScale);

        // Escape both pauses (saving 150) and unpauses.
        Run("move 150 10", "frames 1", "key Escape", "frames 1");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(150, PlayerPrefs.GetInt(Constants.Keys.DISTANCE + 0));
        Run("key Escape", "frames 1");
        Assert.False(Shown(MenuGame.canvas_pause));

        ManagerScene scene = Find<ManagerScene>();
        // A restart from pause builds a new ManagerScene with timeScale 1. Exit first shows the
        // loading canvas, then the garage one frame later, with timeScale back at 1.
        Run("click OnClickGamePause", "click OnClickPauseRestart", "frames 1");
        Assert.NotSame(scene, Find<ManagerScene>());
        Assert.Equal(1, Time.timeScale);
        Run("click OnClickGamePause", "click OnClickPauseExit");
        Assert.True(Shown(MenuGame.canvas_loading));
        Run("frames 1");
        Assert.Equal(1, Time.timeScale);
        Assert.True(Shown(Menu.canvas_garage));
    }

    [Fact]
    public void EndScreensRestartOrGoToTheGarageAndHintAnUpgrade()
    {
        Race();
        // The upgrade hint on the defeat screen is hidden until enough coins for upgrade 0 are
        // added and setUpgrade runs again. After that, both the defeat and the finish hints are
        // on.
        Run("hit ground 1 racer", "frames 201");
        Assert.False(Shown(MenuGame.image_upgrade_defeat));
        Find<ManagerPrefs>().AddCoins(Constants.Unlock.UPGRADE[0]);
        MenuGame.setUpgrade();
        Assert.True(Shown(MenuGame.image_upgrade_defeat) && MenuGame.image_upgrade_finish.gameObject.activeSelf);
        // Escape on the defeat screen does not open the pause canvas.
        Run("key Escape", "frames 1");
        Assert.False(Shown(MenuGame.canvas_pause));
        Run("click OnClickDefeatRestart", "frames 1");
        Assert.False(Shown(MenuGame.canvas_defeat));

        // Coin c plus gem a, then the finish, shows 55 on the finish screen. The remaining clicks
        // check each restart and garage button.
        Run("enter coin-c", "enter gem-a", "move 501 10", "frames 160");
        Assert.True(Shown(MenuGame.canvas_finish));
        Assert.Equal("55", MenuGame.text_coins_finish.text);
        Run("click OnClickFinishRestart", "frames 1");
        Assert.False(Shown(MenuGame.canvas_finish));
        Run("hit ground 1 racer", "frames 201", "click OnClickDefeatGarage", "frames 1");
        Assert.True(Shown(Menu.canvas_garage));
        Run("click OnClickGarageGo", "frames 1", "move 501 10", "frames 160", "click OnClickFinishGarage", "frames 1");
        Assert.True(Shown(Menu.canvas_garage));
    }
}
