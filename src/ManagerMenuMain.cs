/*
 * Runs the main menu scene, where a private State value records which overlay canvas is open and
 * moves as button callbacks and the back keys fire. Saved values live in a ManagerPrefs component
 * on a copy spawned from a prefab in Start. initPrefs loads those values and redraws the garage
 * through setCoinState, setLevelState, setAutoState and setButtonState. Garage purchases take
 * coins through ManagerPrefs and then redraw the affected panels. setButtonState must run after
 * setLevelState and setAutoState, because it reads the lock flags those two write. The go button
 * saves prefs and loads the scene picked by the level index.
 */
using UnityEngine;
using UnityEngine.UI;
using static Constants;
using Text = UnityEngine.UI.Text;

public class ManagerMenuMain : MonoBehaviour
{
    /// <summary>
    /// Holds the prefab until Start replaces it with the spawned copy, so after Start it refers to
    /// the scene object, not the asset.
    /// </summary>
    public GameObject prefab_manager_prefs;
    /// <summary>
    /// Every handler reads and writes progress through this component, so no UI callback may run
    /// before Start has set it.
    /// </summary>
    public ManagerPrefs manager_prefs;

    /// <summary>
    /// Its audio component plays the menu music, and its volume follows slider_music.
    /// </summary>
    public GameObject manager_audio;

    public Canvas canvas_main;
    public Canvas canvas_exit;
    public Canvas canvas_settings;
    public Canvas canvas_reset;
    public Canvas canvas_credits;

    public Canvas canvas_garage;
    public Canvas canvas_unlock;

    public Canvas canvas_loading;


    public Slider slider_music;
    public Slider slider_sound;

    public Text text_level;
    public Text text_auto;
    public Text text_coins;
    public Text text_timer;

    public Text text_unlock_level;
    public Text text_unlock_auto;

    public Text text_upgrade_a;
    public Text text_upgrade_b;
    public Text text_upgrade_c;
    public Text text_upgrade_d;

    public Text text_unlock_upgrade_a;
    public Text text_unlock_upgrade_b;
    public Text text_unlock_upgrade_c;
    public Text text_unlock_upgrade_d;

    public Text text_max_a;
    public Text text_max_b;
    public Text text_max_c;
    public Text text_max_d;

    public Image image_background;
    public Image image_level;
    public Image image_auto;
    public Image image_cup;
    public Image image_timer;
    public Image image_star_a;
    public Image image_star_b;
    public Image image_star_c;
    public Image image_gem_a;
    public Image image_gem_b;
    public Image image_gem_c;
    public Image image_level_locked;
    public Image image_auto_locked;
    public Image image_update_locked_a;
    public Image image_update_locked_b;
    public Image image_update_locked_c;
    public Image image_update_locked_d;
    public Image image_coin_a;
    public Image image_coin_b;
    public Image image_coin_c;
    public Image image_coin_d;
    public Image image_coin;

    /// <summary>
    /// These arrays are indexed directly by manager_prefs.level or manager_prefs.auto, so each
    /// needs an entry for every index those values can reach.
    /// </summary>
    public Sprite[] sprites_background;
    public Sprite[] sprites_level;
    public Sprite[] sprites_auto;

    public Button button_level_left;
    public Button button_level_right;
    public Button button_level_locked;
    public Button button_auto_left;
    public Button button_auto_right;
    public Button button_auto_locked;
    public Button button_upgrade_a;
    public Button button_upgrade_b;
    public Button button_upgrade_c;
    public Button button_upgrade_d;
    public Button button_go;

    /// <summary>
    /// Scratch counter filled by setLevelState with the number of gem slots collected on the
    /// current level.
    /// </summary>
    private int _count_gems;

    /// <summary>
    /// Scratch flags shared by the star and gem displays in setLevelState; the gem pass overwrites
    /// them, so the star images are applied before that happens.
    /// </summary>
    private bool _is_item_a;
    private bool _is_item_b;
    private bool _is_item_c;

    public AudioClip sound_button;

    /// <summary>
    /// Tells Update which canvas the back keys should close; every handler sets it together with
    /// the matching SetActive call so the two stay in step.
    /// </summary>
    private State state;

    /// <summary>
    /// Written by setLevelState and setAutoState and read only by setButtonState to decide whether
    /// the go button is usable.
    /// </summary>
    private bool _is_level_unlocked;
    private bool _is_auto_unlocked;

    private void Start()
    {
        // Get Manager Prefs
        prefab_manager_prefs = (GameObject)Instantiate(prefab_manager_prefs);
        // The ManagerPrefs component is looked up by its type name on the spawned copy; initPrefs
        // on the next line needs it already assigned.
        manager_prefs = (ManagerPrefs)prefab_manager_prefs.GetComponent("ManagerPrefs");

        // initPrefs has to run before the music check at the end of Start, because it copies the
        // saved music volume into slider_music.
        initPrefs();

        canvas_main.gameObject.SetActive(true);
        canvas_exit.gameObject.SetActive(false);
        canvas_settings.gameObject.SetActive(false);
        canvas_reset.gameObject.SetActive(false);
        canvas_credits.gameObject.SetActive(false);
       
        // A nonzero is_garage makes the menu open straight on the garage, and the stored flag is
        // cleared at once so the next start lands on main. For example, is_garage 1 gives
        // STATE_GARAGE, shows the garage canvas and saves 0.
        if (manager_prefs.is_garage == 0)
        {
            state = State.STATE_MAIN;
            canvas_garage.gameObject.SetActive(false);
        }
        else
        {
            state = State.STATE_GARAGE;
            manager_prefs.SetIsGarage(0);
            canvas_garage.gameObject.SetActive(true);
        }
        canvas_unlock.gameObject.SetActive(false);

        canvas_loading.gameObject.SetActive(false);

        // Music starts only when the saved volume is above zero, so a saved 0 keeps it silent
        // until the slider is raised.
        if (slider_music.value > 0)
        {
            manager_audio.audio.Play();
            manager_audio.audio.volume = slider_music.value;
        }
    }

    private void Update()
    {
        // Menu, Escape and Home all act as back, and each press moves up exactly one level.
        if (Input.GetKeyDown(KeyCode.Menu) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home))
        {
            // Reset and credits return to settings, unlock returns to garage, main opens the exit
            // dialog and the exit dialog closes. STATE_LOADING reaches the default case, so the
            // back keys do nothing while a scene loads.
            switch (state)
            {
                case State.STATE_MAIN:
                    state = State.STATE_EXIT;
                    canvas_exit.gameObject.SetActive(true);
                    break;

                case State.STATE_EXIT:
                    state = State.STATE_MAIN;
                    canvas_exit.gameObject.SetActive(false);
                    break;

                case State.STATE_SETTINGS:
                    state = State.STATE_MAIN;
                    canvas_settings.gameObject.SetActive(false);
                    break;

                case State.STATE_RESET:
                    state = State.STATE_SETTINGS;
                    canvas_reset.gameObject.SetActive(false);
                    break;

                case State.STATE_CREDITS:
                    state = State.STATE_SETTINGS;
                    canvas_credits.gameObject.SetActive(false);
                    break;

                case State.STATE_GARAGE:
                    state = State.STATE_MAIN;
                    canvas_garage.gameObject.SetActive(false);
                    break;

                case State.STATE_UNLOCK:
                    state = State.STATE_GARAGE;
                    canvas_unlock.gameObject.SetActive(false);
                    break;

                default: break;
            }
        }
    }

    /// <summary>
    /// The garage canvas is laid over the main canvas, which stays active underneath.
    /// </summary>
    public void OnClickMainPlay()
    {
        state = State.STATE_GARAGE;
        canvas_garage.gameObject.SetActive(true);
        // Clicks play sound_button through this object's audio component at the stored sound
        // volume, so the effects slider takes effect on the next click.
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickMainExit()
    {
        state = State.STATE_EXIT;
        canvas_exit.gameObject.SetActive(true);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickMainSettings()
    {
        state = State.STATE_SETTINGS;
        canvas_settings.gameObject.SetActive(true);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Opens an external page whose address comes from the Links constants; the menu state does not
    /// change.
    /// </summary>
    public void OnClickMainRate()
    {
        Application.OpenURL(Links.URL_RATE);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickMainVk()
    {
        Application.OpenURL(Links.URL_VK);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickMainTwitter()
    {
        Application.OpenURL(Links.URL_TWITTER);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickMainFacebook()
    {
        Application.OpenURL(Links.URL_FACEBOOK);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickExitNo()
    {
        state = State.STATE_MAIN;
        canvas_exit.gameObject.SetActive(false);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickExitYes()
    {
        Application.Quit();
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Fires on every slider change and saves the new value at once. Above zero it starts playback
    /// only if nothing is playing, so dragging does not restart the track. At zero it pauses
    /// playback.
    /// </summary>
    public void OnValueChangedSettingsMusic()
    {
        manager_prefs.SetMusic(slider_music.value);
        if (slider_music.value > 0)
        {
            if (!(manager_audio.audio.isPlaying))
            {
                manager_audio.audio.Play();
            }
        }
        else
        {
            manager_audio.audio.Pause();
        }
        // Volume is set in both branches, so a zero value also mutes the source.
        manager_audio.audio.volume = slider_music.value;
    }

    /// <summary>
    /// Only saves the value; the new volume is heard on the next PlayOneShot, because each of those
    /// calls reads manager_prefs.sound.
    /// </summary>
    public void OnValueChangedSettingsSound()
    {
        manager_prefs.SetSound(slider_sound.value);
    }

    /// <summary>
    /// Plays the click once when a slider is released instead of on every value change, using the
    /// volume just saved by OnValueChangedSettingsSound.
    /// </summary>
    public void OnPointerUpSettings()
    {
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickSettingsReset()
    {
        state = State.STATE_RESET;
        canvas_reset.gameObject.SetActive(true);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickSettingsCredits()
    {
        state = State.STATE_CREDITS;
        canvas_credits.gameObject.SetActive(true);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickSettingsClose()
    {
        state = State.STATE_MAIN;
        canvas_settings.gameObject.SetActive(false);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    public void OnClickResetNo()
    {
        state = State.STATE_SETTINGS;
        canvas_reset.gameObject.SetActive(false);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// The click plays before anything is wiped. DeleteAll removes every PlayerPrefs key. Both
    /// settings and reset canvases close, landing on main, and initPrefs rereads whatever
    /// ManagerPrefs now loads and redraws the sliders and garage from it.
    /// </summary>
    public void OnClickResetYes()
    {
        audio.PlayOneShot(sound_button, manager_prefs.sound);
        PlayerPrefs.DeleteAll();
        state = State.STATE_MAIN;
        canvas_settings.gameObject.SetActive(false);
        canvas_reset.gameObject.SetActive(false);
        initPrefs();
    }

    public void OnClickCreditsClose()
    {
        state = State.STATE_SETTINGS;
        canvas_credits.gameObject.SetActive(false);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Stops at index 0 without wrapping. The field is decremented first and then saved through
    /// SetLevel, and the level panel and go button are redrawn. At level 0 nothing changes, but the
    /// click still plays.
    /// </summary>
    public void OnClickGarageLevelLeft()
    {    
        if (manager_prefs.level > 0)
        {
            manager_prefs.level--;
            manager_prefs.SetLevel(manager_prefs.level);
            setLevelState();

            setButtonState();            
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Stops at Init.COUNT_LEVELS - 1 without wrapping; otherwise it mirrors the left arrow.
    /// </summary>
    public void OnClickGarageLevelRight()
    {
        if (manager_prefs.level < Init.COUNT_LEVELS - 1)
        {
            manager_prefs.level++;
            manager_prefs.SetLevel(manager_prefs.level);
            setLevelState();

            setButtonState();
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Same pattern as the level arrows, but applied to the auto index and the auto panel.
    /// </summary>
    public void OnClickGarageAutoLeft()
    {      
        if (manager_prefs.auto > 0)
        {
            manager_prefs.auto--;
            manager_prefs.SetAuto(manager_prefs.auto);
            setAutoState();

            setButtonState();            
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Upper bound is Init.COUNT_AUTOS - 1, with no wrap.
    /// </summary>
    public void OnClickGarageAutoRight()
    {
        if (manager_prefs.auto < Init.COUNT_AUTOS - 1)
        {
            manager_prefs.auto++;
            manager_prefs.SetAuto(manager_prefs.auto);
            setAutoState();

            setButtonState();
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// The price is Unlock.LEVEL at the current level, the same value setLevelState shows on the
    /// locked badge. If coins cover it, AddCoins is given the negated price, the level is marked
    /// unlocked, and coins, level panel and go button are redrawn in that order. For example, 500
    /// coins against a price of 300 leaves 200. With too few coins, the unlock canvas opens and its
    /// state is set so the back keys close it.
    /// </summary>
    public void OnClickGarageUnlockLevel()
    {       
        if (manager_prefs.coins >= Unlock.LEVEL[manager_prefs.level])
        {
            manager_prefs.AddCoins(-Unlock.LEVEL[manager_prefs.level]);
            manager_prefs.UnlockLevel(manager_prefs.level);
            setCoinState();
            setLevelState();

            setButtonState();            
        }
        else
        {
            state = State.STATE_UNLOCK;
            canvas_unlock.gameObject.SetActive(true);
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Same purchase flow as the level unlock, priced from Unlock.AUTO at the current auto index.
    /// </summary>
    public void OnClickGarageUnlockAuto()
    {       
        if (manager_prefs.coins >= Unlock.AUTO[manager_prefs.auto])
        {
            manager_prefs.AddCoins(-Unlock.AUTO[manager_prefs.auto]);
            manager_prefs.UnlockAuto(manager_prefs.auto);
            setCoinState();
            setAutoState();

            setButtonState();
        }
        else
        {
            state = State.STATE_UNLOCK;
            canvas_unlock.gameObject.SetActive(true);
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// The price is Unlock.UPGRADE indexed by how many steps slot 0 of the current auto already
    /// has, so each step reads the next table entry. For example, with upgrade[auto, 0] at 2, both
    /// the check and the charge use Unlock.UPGRADE[2]. setAutoState then redraws the count, the
    /// next price, or the max label.
    /// </summary>
    public void OnClickGarageUpgradeA()
    {
        if (manager_prefs.coins >= Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 0]])
        {
            manager_prefs.AddCoins(-Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 0]]);
            manager_prefs.AddUpgrade(manager_prefs.auto, 0);
            setCoinState();
            setAutoState();

            setButtonState();
        }
        else
        {
            state = State.STATE_UNLOCK;
            canvas_unlock.gameObject.SetActive(true);
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Same as upgrade A but for slot 1 of the current auto.
    /// </summary>
    public void OnClickGarageUpgradeB()
    {
        if (manager_prefs.coins >= Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 1]])
        {
            manager_prefs.AddCoins(-Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 1]]);
            manager_prefs.AddUpgrade(manager_prefs.auto, 1);
            setCoinState();
            setAutoState();

            setButtonState();
        }
        else
        {
            state = State.STATE_UNLOCK;
            canvas_unlock.gameObject.SetActive(true);
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Same as upgrade A but for slot 2 of the current auto.
    /// </summary>
    public void OnClickGarageUpgradeC()
    {
        if (manager_prefs.coins >= Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 2]])
        {
            manager_prefs.AddCoins(-Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 2]]);
            manager_prefs.AddUpgrade(manager_prefs.auto, 2);
            setCoinState();
            setAutoState();

            setButtonState();
        }
        else
        {
            state = State.STATE_UNLOCK;
            canvas_unlock.gameObject.SetActive(true);
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Same as upgrade A but for slot 3 of the current auto.
    /// </summary>
    public void OnClickGarageUpgradeD()
    {
        if (manager_prefs.coins >= Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 3]])
        {
            manager_prefs.AddCoins(-Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 3]]);
            manager_prefs.AddUpgrade(manager_prefs.auto, 3);
            setCoinState();
            setAutoState();

            setButtonState();
        }
        else
        {
            state = State.STATE_UNLOCK;
            canvas_unlock.gameObject.SetActive(true);
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Closes the garage overlay and returns the back keys to main behaviour.
    /// </summary>
    public void OnClickGarageClose()
    {
        state = State.STATE_MAIN;
        canvas_garage.gameObject.SetActive(false);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Puts the menu into STATE_LOADING so the back keys are ignored, hides the menu canvases and
    /// shows the loading canvas before the scene switch.
    /// </summary>
    public void OnClickGarageGo()
    {
        state = State.STATE_LOADING;
        // The loading background comes from sprites_background at the chosen level index.
        image_background.overrideSprite = sprites_background[manager_prefs.level];

        canvas_main.gameObject.SetActive(false);
        canvas_garage.gameObject.SetActive(false);
        canvas_loading.gameObject.SetActive(true);
        // Progress is saved before LoadLevel so it is written before the scene changes.
        manager_prefs.Save();

        // Level indices 0 to 3 each map to one scene name in Names. Any other index reaches the
        // default case and loads no scene.
        switch (manager_prefs.level)
        {
            case 0:

                Application.LoadLevel(Names.SCENE_LEVEL_A);

                break;

            case 1:

                Application.LoadLevel(Names.SCENE_LEVEL_B);

                break;

            case 2:

                Application.LoadLevel(Names.SCENE_LEVEL_C);

                break;

            case 3:

                Application.LoadLevel(Names.SCENE_LEVEL_D);

                break;

            default: break;
        }
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }

    /// <summary>
    /// Closes the not-enough-coins dialog and hands the back keys back to the garage.
    /// </summary>
    public void OnClickUnlockOk()
    {
        state = State.STATE_GARAGE;
        canvas_unlock.gameObject.SetActive(false);
        audio.PlayOneShot(sound_button, manager_prefs.sound);
    }


    /// <summary>
    /// Called from Start and after a reset. It loads settings and then game values, copies both
    /// volumes into the sliders, and rebuilds every garage panel from the loaded data.
    /// </summary>
    private void initPrefs()
    {
        // Init Prefs
        manager_prefs.InitPrefsSettings();
        manager_prefs.InitPrefsGame();

        slider_music.value = manager_prefs.music;
        slider_sound.value = manager_prefs.sound;

        text_level.text = Constants.Text.LEVEL[manager_prefs.level];
        text_auto.text = Constants.Text.AUTO[manager_prefs.auto];

        // Garage
        setCoinState();

        image_level.overrideSprite = sprites_level[manager_prefs.level];
        image_auto.overrideSprite = sprites_auto[manager_prefs.auto];

        // The level and auto panels must be redrawn before setButtonState, because that method
        // reads the lock flags they set.
        setLevelState();
        setAutoState();

        setButtonState();
    }

    /// <summary>
    /// Refreshes the track panel. A locked track shows its price and hides the cup, time, stars and
    /// gems. _is_level_unlocked records the lock, and the go button depends on it.
    /// </summary>
    private void setLevelState()
    {
        // The name text and sprite tables are both indexed by level, so they need an entry for
        // every index up to Init.COUNT_LEVELS - 1.
        text_level.text = Constants.Text.LEVEL[manager_prefs.level];
        image_level.overrideSprite = sprites_level[manager_prefs.level];

        // An unlock_level entry of 0 means locked; any other value counts as unlocked.
        if (manager_prefs.unlock_level[manager_prefs.level] == 0)
        {
            image_level_locked.gameObject.SetActive(true);
            button_level_locked.gameObject.SetActive(true);
            // Shows the same Unlock.LEVEL entry that OnClickGarageUnlockLevel charges.
            text_unlock_level.text = Unlock.LEVEL[manager_prefs.level].ToString();
            image_cup.gameObject.SetActive(false);
            image_timer.gameObject.SetActive(false);
            image_star_a.gameObject.SetActive(false);
            image_star_b.gameObject.SetActive(false);
            image_star_c.gameObject.SetActive(false);
            image_gem_a.gameObject.SetActive(false);
            image_gem_b.gameObject.SetActive(false);
            image_gem_c.gameObject.SetActive(false);

            _is_level_unlocked = false;
        }
        else
        {
            image_level_locked.gameObject.SetActive(false);
            button_level_locked.gameObject.SetActive(false);

            // A cup entry of 0 hides the cup, the time and the stars. Gems are still counted below
            // in either case.
            if (manager_prefs.cup[manager_prefs.level] == 0)
            {
                image_cup.gameObject.SetActive(false);
                image_timer.gameObject.SetActive(false);
                image_star_a.gameObject.SetActive(false);
                image_star_b.gameObject.SetActive(false);
                image_star_c.gameObject.SetActive(false);
            }
            else
            {
                image_cup.gameObject.SetActive(true);
                image_timer.gameObject.SetActive(true);
                // The stored time is shown with one decimal place, for example 42.37 becomes
                // "42.4".
                text_timer.text = manager_prefs.time[manager_prefs.level].ToString("F1");

                // The star count lights the first N star images. For example, 2 turns on stars a
                // and b and leaves c off.
                switch (manager_prefs.stars[manager_prefs.level])
                {
                    case 0:

                        _is_item_a = false;
                        _is_item_b = false;
                        _is_item_c = false;

                        break;

                    case 1:

                        _is_item_a = true;
                        _is_item_b = false;
                        _is_item_c = false;

                        break;

                    case 2:

                        _is_item_a = true;
                        _is_item_b = true;
                        _is_item_c = false;

                        break;

                    case 3:

                        _is_item_a = true;
                        _is_item_b = true;
                        _is_item_c = true;

                        break;

                    default: break;
                }

                image_star_a.gameObject.SetActive(_is_item_a);
                image_star_b.gameObject.SetActive(_is_item_b);
                image_star_c.gameObject.SetActive(_is_item_c);
            }

            // Counts the gem slots with a value above zero, regardless of which slots they are.
            _count_gems = 0;

            if (manager_prefs.gem_a[manager_prefs.level] > 0)
            {
                _count_gems++;
            }
            if (manager_prefs.gem_b[manager_prefs.level] > 0)
            {
                _count_gems++;
            }
            if (manager_prefs.gem_c[manager_prefs.level] > 0)
            {
                _count_gems++;
            }

            // The gem images fill from the left by count. For example, gem_a 0, gem_b 1 and gem_c
            // 1 give 2, which shows images a and b, so the images show how many gems were
            // collected, not which ones.
            switch (_count_gems)
            {
                case 0:

                    _is_item_a = false;
                    _is_item_b = false;
                    _is_item_c = false;

                    break;

                case 1:

                    _is_item_a = true;
                    _is_item_b = false;
                    _is_item_c = false;

                    break;

                case 2:

                    _is_item_a = true;
                    _is_item_b = true;
                    _is_item_c = false;

                    break;

                case 3:

                    _is_item_a = true;
                    _is_item_b = true;
                    _is_item_c = true;

                    break;

                default: break;
            }

            // These lines run whether or not the level has a cup, so gems show even when time and
            // stars are hidden.
            image_gem_a.gameObject.SetActive(_is_item_a);
            image_gem_b.gameObject.SetActive(_is_item_b);
            image_gem_c.gameObject.SetActive(_is_item_c);

            _is_level_unlocked = true;
        }
    }

    /// <summary>
    /// Refreshes the car panel. A locked car shows its price and disables all four upgrade buttons
    /// while still listing their prices. _is_auto_unlocked records the lock.
    /// </summary>
    private void setAutoState()
    {
        text_auto.text = Constants.Text.AUTO[manager_prefs.auto];
        image_auto.overrideSprite = sprites_auto[manager_prefs.auto];

        // An unlock_auto entry of 0 means locked. The upgrade buttons are greyed out with
        // interactable false while their prices stay visible.
        if (manager_prefs.unlock_auto[manager_prefs.auto] == 0)
        {
            image_auto_locked.gameObject.SetActive(true);
            button_auto_locked.gameObject.SetActive(true);
            text_unlock_auto.text = Unlock.AUTO[manager_prefs.auto].ToString();

            image_update_locked_a.gameObject.SetActive(true);
            image_update_locked_b.gameObject.SetActive(true);
            image_update_locked_c.gameObject.SetActive(true);
            image_update_locked_d.gameObject.SetActive(true);
            button_upgrade_a.interactable = false;
            button_upgrade_b.interactable = false;
            button_upgrade_c.interactable = false;
            button_upgrade_d.interactable = false;
            // enabled is set back to true here because the unlocked branch turns it off for maxed
            // slots. Without this, a maxed slot from a previously viewed auto would keep its
            // Button component off.
            button_upgrade_a.enabled = true;
            button_upgrade_b.enabled = true;
            button_upgrade_c.enabled = true;
            button_upgrade_d.enabled = true;
            image_coin_a.gameObject.SetActive(true);
            image_coin_b.gameObject.SetActive(true);
            image_coin_c.gameObject.SetActive(true);
            image_coin_d.gameObject.SetActive(true);
            text_max_a.gameObject.SetActive(false);
            text_max_b.gameObject.SetActive(false);
            text_max_c.gameObject.SetActive(false);
            text_max_d.gameObject.SetActive(false);

            // Prices are shown even for a locked auto, taken from each slot's current upgrade
            // count.
            text_unlock_upgrade_a.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 0]].ToString();
            text_unlock_upgrade_b.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 1]].ToString();
            text_unlock_upgrade_c.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 2]].ToString();
            text_unlock_upgrade_d.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 3]].ToString();

            _is_auto_unlocked = false;
        }
        else
        {
            image_auto_locked.gameObject.SetActive(false);
            button_auto_locked.gameObject.SetActive(false);

            image_update_locked_a.gameObject.SetActive(false);
            image_update_locked_b.gameObject.SetActive(false);
            image_update_locked_c.gameObject.SetActive(false);
            image_update_locked_d.gameObject.SetActive(false);
            button_upgrade_a.interactable = true;
            button_upgrade_b.interactable = true;
            button_upgrade_c.interactable = true;
            button_upgrade_d.interactable = true;

            // A count below 10 means another step can be bought, and the next price is shown. At
            // 10 or more, the Button component is switched off, the coin icon is hidden and the
            // max label appears, and the price text is left untouched. For example, 9 shows
            // Unlock.UPGRADE[9], while 10 shows max.
            if (manager_prefs.upgrade[manager_prefs.auto, 0] < 10)
            {
                button_upgrade_a.enabled = true;
                image_coin_a.gameObject.SetActive(true);
                text_max_a.gameObject.SetActive(false);

                text_unlock_upgrade_a.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 0]].ToString();
            }
            else
            {
                button_upgrade_a.enabled = false;
                image_coin_a.gameObject.SetActive(false);
                text_max_a.gameObject.SetActive(true);
            }
            if (manager_prefs.upgrade[manager_prefs.auto, 1] < 10)
            {
                button_upgrade_b.enabled = true;
                image_coin_b.gameObject.SetActive(true);
                text_max_b.gameObject.SetActive(false);

                text_unlock_upgrade_b.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 1]].ToString();
            }
            else
            {
                button_upgrade_b.enabled = false;
                image_coin_b.gameObject.SetActive(false);
                text_max_b.gameObject.SetActive(true);
            }
            if (manager_prefs.upgrade[manager_prefs.auto, 2] < 10)
            {
                button_upgrade_c.enabled = true;
                image_coin_c.gameObject.SetActive(true);
                text_max_c.gameObject.SetActive(false);

                text_unlock_upgrade_c.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 2]].ToString();
            }
            else
            {
                button_upgrade_c.enabled = false;
                image_coin_c.gameObject.SetActive(false);
                text_max_c.gameObject.SetActive(true);
            }
            if (manager_prefs.upgrade[manager_prefs.auto, 3] < 10)
            {
                button_upgrade_d.enabled = true;
                image_coin_d.gameObject.SetActive(true);
                text_max_d.gameObject.SetActive(false);

                text_unlock_upgrade_d.text = Unlock.UPGRADE[manager_prefs.upgrade[manager_prefs.auto, 3]].ToString();
            }
            else
            {
                button_upgrade_d.enabled = false;
                image_coin_d.gameObject.SetActive(false);
                text_max_d.gameObject.SetActive(true);
            }

            _is_auto_unlocked = true;
        }

        // Counts show in both branches as N/10, for example 3 gives "3/10".
        text_upgrade_a.text = manager_prefs.upgrade[manager_prefs.auto, 0] + "/10";
        text_upgrade_b.text = manager_prefs.upgrade[manager_prefs.auto, 1] + "/10";
        text_upgrade_c.text = manager_prefs.upgrade[manager_prefs.auto, 2] + "/10";
        text_upgrade_d.text = manager_prefs.upgrade[manager_prefs.auto, 3] + "/10";
    }

    /// <summary>
    /// The go button is usable only when both the current level and the current auto are unlocked.
    /// For example, an unlocked level paired with a locked auto leaves it disabled.
    /// </summary>
    private void setButtonState()
    {
        if (_is_level_unlocked && _is_auto_unlocked)
        {
            button_go.interactable = true;
        }
        else
        {
            button_go.interactable = false;
        }
    }

    private void setCoinState()
    {
        string _text;
        // Any balance at or above 99999 displays as "99999".
        if (manager_prefs.coins >= 99999)
        {
            _text = "99999";
        }
        else
        {
            _text = manager_prefs.coins.ToString();
        }

        // The coin icon moves further left as the balance gains digits. For example, 7 coins gives
        // -6 and 250 coins gives -18, and 10000 or more gives -32.
        float _x;
        if (manager_prefs.coins < 10)
        {
            _x = -6;
        }
        else if (manager_prefs.coins < 100)
        {
            _x = -12;
        }
        else if (manager_prefs.coins < 1000)
        {
            _x = -18;
        }
        else if (manager_prefs.coins < 10000)
        {
            _x = -24;
        }
        else if (manager_prefs.coins < 100000)
        {
            _x = -32;
        }
        else
        {
            _x = -32;
        }        
        // The Vector3 is converted implicitly to the Vector2 that anchoredPosition takes, so only
        // x and -5 are used.
        image_coin.rectTransform.anchoredPosition = new Vector3(_x, -5);

        text_coins.text = _text;
    }

    /// <summary>
    /// One value for each canvas the back keys can close, plus STATE_LOADING, during which they do
    /// nothing.
    /// </summary>
    private enum State
    {
        STATE_MAIN,
        STATE_EXIT,
        STATE_SETTINGS,
        STATE_RESET,
        STATE_CREDITS,
        STATE_GARAGE,
        STATE_UNLOCK,
        STATE_LOADING
    }
}
