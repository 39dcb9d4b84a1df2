/*
 * Drives the in-race UI as a small state machine: GAME shows the controls, PAUSE freezes time
 * through Time.timeScale, DEFEAT and FINISH show result screens, and LOADING covers the exit to
 * the menu scene. Control buttons forward brake and accelerator presses to a UnitAuto, and each of
 * the six restart and exit handlers saves through ManagerPrefs before loading a scene.
 * OnGameDefeat and OnGameFinish act only from GAME, so whichever comes first wins. The result
 * screens read coins, time, stars and gems for the current level from ManagerPrefs, and they show
 * an upgrade badge when any upgrade is affordable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManagerMenuGame : MonoBehaviour {

    private enum State { STATE_GAME, STATE_PAUSE, STATE_DEFEAT, STATE_FINISH, STATE_LOADING };

    /// <summary>
    /// Start replaces both of these with scene lookups, so values set in the inspector are not
    /// kept.
    /// </summary>
    public ManagerPrefs manager_prefs;
    public UnitAuto     unit_auto;

    public Canvas canvas_game;
    public Canvas canvas_pause;
    public Canvas canvas_defeat;
    public Canvas canvas_finish;
    public Canvas canvas_loading;

    public Text text_coins_defeat;
    public Text text_coins_finish;
    public Text text_timer;

    public Image image_background;
    public Image image_timer;
    public Image image_star_a;
    public Image image_star_b;
    public Image image_star_c;
    public Image image_gem_a;
    public Image image_gem_b;
    public Image image_gem_c;
    public Image image_upgrade_defeat;
    public Image image_upgrade_finish;
    
    public Sprite[] sprites_background;
    public Sprite[] sprites_timer;
    public Sprite[] sprites_star;
    public Sprite[] sprites_gem;

    private State state;

    private Shadow _shadow_star_a;
    private Shadow _shadow_star_b;
    private Shadow _shadow_star_c;

    private Shadow _shadow_gem_a;
    private Shadow _shadow_gem_b;
    private Shadow _shadow_gem_c;

    private bool _is_star_a;
    private bool _is_star_b;
    private bool _is_star_c;

    public ManagerMenuGame() {
    }

    void Start() {
        this.manager_prefs  = FindObjectOfType(typeof(ManagerPrefs)) as ManagerPrefs;
        // Needs an object named manager-scene that carries a ManagerScene, and takes the UnitAuto
        // from its prefab_unit_auto field.
        this.unit_auto      = (GameObject.Find("manager-scene").GetComponent<ManagerScene>().prefab_unit_auto).GetComponent<UnitAuto>();
        this.state          = State.STATE_GAME;
        // The defeat and finish canvases are not switched here, so the scene must start them
        // inactive.
        this.canvas_game.gameObject.SetActive(true);
        this.canvas_pause.gameObject.SetActive(false);
        this.canvas_loading.gameObject.SetActive(false);
        this._shadow_star_a = image_star_a.GetComponent<Shadow>();
        this._shadow_star_b = image_star_b.GetComponent<Shadow>();
        this._shadow_star_c = image_star_c.GetComponent<Shadow>();
        this._shadow_gem_a  = image_gem_a.GetComponent<Shadow>();
        this._shadow_gem_b  = image_gem_b.GetComponent<Shadow>();
        this._shadow_gem_c  = image_gem_c.GetComponent<Shadow>();
    }

    void Update() {
        // Home, Escape and Menu toggle between GAME and PAUSE; in DEFEAT, FINISH or LOADING these
        // keys are ignored.
        if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Menu)) {
            switch (this.state) {
                case State.STATE_GAME:
                    // With timeScale at 0, physics and time-scaled motion stop, but Update still
                    // runs, so the same key can unpause.
                    Time.timeScale = 0;
                    this.state = State.STATE_PAUSE;
                    this.canvas_pause.gameObject.SetActive(true);
                    this.manager_prefs.SetDistance();
                    break;
                case State.STATE_PAUSE:
                    Time.timeScale = 1;
                    this.state = State.STATE_GAME;
                    this.canvas_pause.gameObject.SetActive(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Same steps as the key path but with no state check, so it pauses from any state.
    /// </summary>
    public void OnClickGamePause() {
        Time.timeScale = 0;
        this.state = State.STATE_PAUSE;
        this.canvas_pause.gameObject.SetActive(true);
        this.manager_prefs.SetDistance();
    }

    public void OnDownGameBrake() {
        this.unit_auto.SetDownBrake();
    }

    public void OnUpGameBrake() {
        this.unit_auto.SetUpBrake();
    }

    public void OnDownGameAccelerator() {
        this.unit_auto.SetDownAccelerator();
    }

    public void OnUpGameAccelerator() {
        this.unit_auto.SetUpAccelerator();
    }

    public void OnClickPauseResume() {
        Time.timeScale = 1;
        this.state = State.STATE_GAME;
        this.canvas_pause.gameObject.SetActive(false);
    }

    /// <summary>
    /// timeScale is global and survives scene loads, so it is reset to 1 before the reload;
    /// otherwise the new race would start frozen.
    /// </summary>
    public void OnClickPauseRestart() {
        Time.timeScale = 1;
        this.manager_prefs.Save();
        Application.LoadLevel(Application.loadedLevel);
    }

    /// <summary>
    /// Sets the garage flag, then shows the loading canvas with the current level's background
    /// before the menu scene loads; sprites_background needs one entry per level index.
    /// </summary>
    public void OnClickPauseExit() {
        this.manager_prefs.SetIsGarage(1);
        Time.timeScale = 1;
        this.state     = State.STATE_LOADING;
        this.image_background.overrideSprite = this.sprites_background[this.manager_prefs.level];
        this.canvas_game.gameObject.SetActive(false);
        this.canvas_pause.gameObject.SetActive(false);
        this.canvas_loading.gameObject.SetActive(true);
        this.manager_prefs.Save();
        Application.LoadLevel(Constants.Names.SCENE_MENU);
    }

    public void OnClickDefeatRestart() {
        this.manager_prefs.Save();
        Application.LoadLevel(Application.loadedLevel);
    }

    public void OnClickDefeatGarage() {
        this.manager_prefs.SetIsGarage(1);
        this.state     = State.STATE_LOADING;
        this.image_background.overrideSprite = this.sprites_background[this.manager_prefs.level];
        this.canvas_game.gameObject.SetActive(false);
        this.canvas_defeat.gameObject.SetActive(false);
        this.canvas_loading.gameObject.SetActive(true);
        this.manager_prefs.Save();
        Application.LoadLevel(Constants.Names.SCENE_MENU);
    }

    public void OnClickFinishRestart() {
        this.manager_prefs.Save();
        Application.LoadLevel(Application.loadedLevel);
    }

    public void OnClickFinishGarage() {
        this.manager_prefs.SetIsGarage(1);
        this.state     = State.STATE_LOADING;
        this.image_background.overrideSprite = this.sprites_background[this.manager_prefs.level];
        this.canvas_game.gameObject.SetActive(false);
        this.canvas_finish.gameObject.SetActive(false);
        this.canvas_loading.gameObject.SetActive(true);
        this.manager_prefs.Save();
        Application.LoadLevel(Constants.Names.SCENE_MENU);
    }

    /// <summary>
    /// The GAME guard stops a later finish, or a repeated defeat call, from replacing the screen
    /// already shown.
    /// </summary>
    public void OnGameDefeat() {
        if (this.state == State.STATE_GAME) {
            this.state = State.STATE_DEFEAT;
            this.canvas_defeat.gameObject.SetActive(true);
            this.text_coins_defeat.text = this.manager_prefs.GetCoins().ToString();
            // setUpgrade toggles the badges on both result canvases at once.
            this.setUpgrade();
            this.manager_prefs.SetDistance();
        }
    }

    public void OnGameFinish() {
        if (this.state == State.STATE_GAME) {
            this.state = State.STATE_FINISH;
            this.canvas_finish.gameObject.SetActive(true);
            this.text_coins_finish.text = this.manager_prefs.GetCoins().ToString();
            this.setUpgrade();

            float time;
            bool  is_best;
            // A best time picks the second timer sprite.
            this.manager_prefs.GetTime(out time, out is_best);
            // F1 keeps one decimal place, so 57.36 shows as 57.4.
            this.text_timer.text = time.ToString("F1");
            if (is_best) {
                this.image_timer.overrideSprite = this.sprites_timer[1];
            } else {
                this.image_timer.overrideSprite = this.sprites_timer[0];
            }

            // Reads the stars stored for the current level; a value outside 0 to 3 matches no case
            // and leaves the flags from an earlier call, which are false on first use.
            switch (this.manager_prefs.stars[this.manager_prefs.level]) {
                case 0:
                    this._is_star_a = false;
                    this._is_star_b = false;
                    this._is_star_c = false;
                    break;
                case 1:
                    this._is_star_a = true;
                    this._is_star_b = false;
                    this._is_star_c = false;
                    break;
                case 2:
                    this._is_star_a = true;
                    this._is_star_b = true;
                    this._is_star_c = false;
                    break;
                case 3:
                    this._is_star_a = true;
                    this._is_star_b = true;
                    this._is_star_c = true;
                    break;
            }

            // Index 0 with its shadow on marks a set flag, and index 1 with the shadow off marks
            // an unset one; sprites_gem follows the same order.
            if (this._is_star_a) {
                this.image_star_a.overrideSprite = this.sprites_star[0];
                this._shadow_star_a.enabled = true;
            } else {
                this.image_star_a.overrideSprite = this.sprites_star[1];
                this._shadow_star_a.enabled = false;
            }
            if (this._is_star_b) {
                this.image_star_b.overrideSprite = this.sprites_star[0];
                this._shadow_star_b.enabled = true;
            } else {
                this.image_star_b.overrideSprite = this.sprites_star[1];
                this._shadow_star_b.enabled = false;
            }
            if (this._is_star_c) {
                this.image_star_c.overrideSprite = this.sprites_star[0];
                this._shadow_star_c.enabled = true;
            } else {
                this.image_star_c.overrideSprite = this.sprites_star[1];
                this._shadow_star_c.enabled = false;
            }
            // Any positive stored value for this level lights the gem.
            if (this.manager_prefs.gem_a[this.manager_prefs.level] > 0) {
                this.image_gem_a.overrideSprite = this.sprites_gem[0];
                this._shadow_gem_a.enabled = true;
            } else {
                this.image_gem_a.overrideSprite = this.sprites_gem[1];
                this._shadow_gem_a.enabled = false;
            }
            if (this.manager_prefs.gem_b[this.manager_prefs.level] > 0) {
                this.image_gem_b.overrideSprite = this.sprites_gem[0];
                this._shadow_gem_b.enabled = true;
            } else {
                this.image_gem_b.overrideSprite = this.sprites_gem[1];
                this._shadow_gem_b.enabled = false;
            }
            if (this.manager_prefs.gem_c[this.manager_prefs.level] > 0) {
                this.image_gem_c.overrideSprite = this.sprites_gem[0];
                this._shadow_gem_c.enabled = true;
            } else {
                this.image_gem_c.overrideSprite = this.sprites_gem[1];
                this._shadow_gem_c.enabled = false;
            }
            this.manager_prefs.SetDistance();
        }
    }

    /// <summary>
    /// Reinitializes both the settings prefs and the game prefs; screens already shown are not
    /// refreshed.
    /// </summary>
    public void initPrefs() {
        this.manager_prefs.InitPrefsSettings();
        this.manager_prefs.InitPrefsGame();
    }

    /// <summary>
    /// Checks each of the current auto's four upgrade counts (engine, wheels, fuel, health) against
    /// the price table. For example, with 70 coins, engine at 3 (price 80) and wheels at 2 (price
    /// 60), the wheels make the badge show.
    /// </summary>
    public void setUpgrade() {
        int coins = this.manager_prefs.coins;
        int upgrade_engine = this.manager_prefs.upgrade[this.manager_prefs.auto, 0];
        int upgrade_wheels = this.manager_prefs.upgrade[this.manager_prefs.auto, 1];
        int upgrade_fuel   = this.manager_prefs.upgrade[this.manager_prefs.auto, 2];
        int upgrade_health = this.manager_prefs.upgrade[this.manager_prefs.auto, 3];
        bool flag_a = false;
        bool flag_b = false;
        bool flag_c = false;
        bool flag_d = false;

        // The length check comes first and short-circuits, so a maxed count of 10 never indexes
        // past the price table.
        if (upgrade_engine < Constants.Unlock.UPGRADE.Length && coins >= Constants.Unlock.UPGRADE[upgrade_engine]) {
            flag_a = true;
        }
        if (upgrade_wheels < Constants.Unlock.UPGRADE.Length && coins >= Constants.Unlock.UPGRADE[upgrade_wheels]) {
            flag_b = true;
        }
        if (upgrade_fuel < Constants.Unlock.UPGRADE.Length && coins >= Constants.Unlock.UPGRADE[upgrade_fuel]) {
            flag_c = true;
        }
        if (upgrade_health < Constants.Unlock.UPGRADE.Length && coins >= Constants.Unlock.UPGRADE[upgrade_health]) {
            flag_d = true;
        }
        // Both badges get the same state, whichever result canvas is open.
        if (flag_a || flag_b || flag_c || flag_d) {
            this.image_upgrade_defeat.gameObject.SetActive(true);
            this.image_upgrade_finish.gameObject.SetActive(true);
        } else {
            this.image_upgrade_defeat.gameObject.SetActive(false);
            this.image_upgrade_finish.gameObject.SetActive(false);
        }
    }
}
