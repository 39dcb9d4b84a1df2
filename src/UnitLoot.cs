/*
 * Makes a spinning pickup that reacts only when the car's collider enters its trigger. It then
 * spawns a loot effect, plus a coin effect for coins and gems, and applies the reward chosen by
 * its unit value before removing itself. Coins add to the stored coin count, and gems record the
 * pickup's position, add the gem coin bonus and refresh the map menu. Fuel and health go to the
 * scene's UnitAuto, and the klaxon gives only the effect and sound. Start fetches the shared
 * managers and the per-step spin angle before any trigger is handled.
 */
using UnityEngine;

public class UnitLoot : MonoBehaviour
{
    public enum Unit { UNIT_COIN_A, UNIT_COIN_B, UNIT_COIN_C, UNIT_GEM_A, UNIT_GEM_B, UNIT_GEM_C, UNIT_FUEL, UNIT_HEALTH, UNIT_KLAXON }

    public GameObject prefab_effect_loot;
    public GameObject prefab_effect_coin;
    public Unit unit;
    public AudioSource audio_source;
    private ManagerPrefs _manager_prefs;
    private MenuMap _menu_map;
    private UnitAuto _unit_auto;
    private GameObject _effect_loot;
    private GameObject _effect_coin;
    private float _angle;
    /// <summary>
    /// Spin speed in degrees per second for each pickup kind, indexed by the Unit enum's integer
    /// value, so its nine entries must stay in enum order; the sign sets the spin direction.
    /// </summary>
    private readonly float[] _ANGLE = { -200.0f, -200.0f, -200.0f, -150.0f, -150.0f, -150.0f, 100.0f, 100.0f, 100.0f };

    private void Start()
    {
        _manager_prefs = (ManagerPrefs) FindObjectOfType(typeof(ManagerPrefs));
        _menu_map = (MenuMap) FindObjectOfType(typeof(MenuMap));
        _unit_auto = (UnitAuto) FindObjectOfType(typeof(UnitAuto));
        // This converts the speed to degrees per physics step: with a 0.02 s fixed step, a coin
        // turns -200 × 0.02 = -4 degrees each FixedUpdate.
        _angle = _ANGLE[(int) unit] * Time.fixedDeltaTime;
        audio_source.volume = _manager_prefs.sound;
    }

    private void FixedUpdate()
    {     
        transform.Rotate(Vector3.up, _angle, Space.World);
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == Constants.Tags.AUTO)
        {
            _effect_loot = (GameObject) Instantiate(prefab_effect_loot);
            _effect_loot.transform.position = transform.position;

            // The three coins and three gems, up to UNIT_GEM_C. This relies on their position at
            // the start of the enum.
            if (unit <= Unit.UNIT_GEM_C)
            {
                _effect_coin = (GameObject) Instantiate(prefab_effect_coin);
                _effect_coin.transform.position = transform.position;
            }

            switch (unit)
            {
                case Unit.UNIT_COIN_A:
                    _manager_prefs.AddCoins(Constants.Loot.COIN_A);
                    _menu_map.SetCoins();
                    break;
                case Unit.UNIT_COIN_B:
                    _manager_prefs.AddCoins(Constants.Loot.COIN_B);
                    _menu_map.SetCoins();
                    break;
                case Unit.UNIT_COIN_C:
                    _manager_prefs.AddCoins(Constants.Loot.COIN_C);
                    _menu_map.SetCoins();
                    break;
                case Unit.UNIT_GEM_A:
                    // The gem's world z position, truncated to an int, is the value stored for
                    // this gem.
                    _manager_prefs.SetGemA((int) transform.position.z);
                    _menu_map.SetGemA();
                    _manager_prefs.AddCoins(Constants.Loot.GEM);
                    _menu_map.SetCoins();
                    break;
                case Unit.UNIT_GEM_B:
                    _manager_prefs.SetGemB((int) transform.position.z);
                    _menu_map.SetGemB();
                    _manager_prefs.AddCoins(Constants.Loot.GEM);
                    _menu_map.SetCoins();
                    break;
                case Unit.UNIT_GEM_C:
                    _manager_prefs.SetGemC((int) transform.position.z);
                    _menu_map.SetGemC();
                    _manager_prefs.AddCoins(Constants.Loot.GEM);
                    _menu_map.SetCoins();
                    break;
                case Unit.UNIT_FUEL:
                    _unit_auto.AddFuel();
                    break;
                case Unit.UNIT_HEALTH:
                    _unit_auto.AddHealth();
                    break;
                case Unit.UNIT_KLAXON:
                    break;
            }

            audio_source.Play();
            gameObject.renderer.enabled = false;
            gameObject.collider.enabled = false;
            // Removal waits for the pickup sound to finish. Hiding the renderer and disabling the
            // collider first keeps the pickup from being collected again in the meantime.
            Destroy(gameObject, audio_source.clip.length);
        }
    }
}
