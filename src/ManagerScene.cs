/*
 * Runs a race. Awake loads the prefs, spawns the selected vehicle prefab, reads the finish
 * distance for the current level and applies the saved volumes. Each frame, Update first streams
 * track sections around the vehicle's z through CheckPart. Once z is positive, it starts the
 * timer, feeds the distance record to ManagerPrefs, and either moves the map marker or, past the
 * finish, runs the finish sequence.
 */
using UnityEngine;

public class ManagerScene : MonoBehaviour
{
    /// <summary>
    /// Track sections are 50 units long along z, and section 0 starts at z = -100.
    /// </summary>
    private const int _DISTANCE_START = 0;
    private const int _DISTANCE_PART = 50;
    private const int _POSITION_0 = -100;

    public ManagerPrefs manager_prefs;
    public ManagerCamera manager_camera;
    public MenuTimer menu_timer;
    public MenuMap menu_map;
    public GameObject[] prefabs_auto;
    public GameObject prefab_menu_game;
    public GameObject prefab_unit_auto;
    public GameObject menu_game;
    public Transform transform_unit_auto;
    public UnitAuto unit_auto;
    public GameObject[] part;
    public AudioSource audio_source_music;
    public AudioSource audio_source_finish;

    private int _part_index_min;
    private int _part_index_max;
    private int _part_prev;
    private int _part_next;
    private int _distance_finish;

    private void Awake()
    {
        menu_game = Instantiate(prefab_menu_game);
        manager_prefs = FindObjectOfType<ManagerPrefs>();
        manager_prefs.InitPrefsSettings();
        manager_prefs.InitPrefsGame();
        manager_camera = FindObjectOfType<ManagerCamera>();
        // The saved vehicle index picks the prefab, so prefabs_auto needs an entry for every
        // vehicle index.
        prefab_unit_auto = (GameObject)Instantiate(prefabs_auto[manager_prefs.auto], new Vector3(0f, 10.64f, -10f), Quaternion.identity);
        unit_auto = prefab_unit_auto.GetComponent<UnitAuto>();
        transform_unit_auto = unit_auto.transform;
        menu_timer = FindObjectOfType<MenuTimer>();
        menu_map = FindObjectOfType<MenuMap>();

        _distance_finish = Constants.Init.FINISH[manager_prefs.level];

        _part_index_min = 0;
        _part_index_max = part.Length - 1;
        for (int i = _part_index_min; i <= _part_index_max; i++)
        {
            part[i].SetActive(false);
            part[i].SetActive(true);
        }
        // This starts at 0, so CheckPart first changes the active sections when the vehicle leaves
        // section 0.
        _part_prev = 0;

        audio_source_music.volume = manager_prefs.music;
        audio_source_finish.volume = manager_prefs.sound;
        audio_source_music.Play();
    }

    private void Update()
    {
        CheckPart();
        if (transform_unit_auto.position.z > 0f)
        {
            if (!menu_timer.is_start)
            {
                menu_timer.On();
            }
            // The cast truncates z, for example 37.9 becomes 37.
            manager_prefs.AddDistance((int)transform_unit_auto.position.z);

            if (transform_unit_auto.position.z > _distance_finish)
            {
                // The finish sequence runs only while the timer is not stopped and the vehicle
                // reports health. The sequence itself calls menu_timer.Off, awards the cup and
                // plays the finish sound.
                if (!menu_timer.is_stop && unit_auto.IsHealth())
                {
                    unit_auto.Finish();
                    menu_timer.Off();
                    manager_prefs.AddCup();
                    manager_camera.SetStateFinish();
                    menu_map.CheckCup();
                    audio_source_finish.Play();
                }
            }
            else
            {
                // The map marker moves only before the finish line, so it stays at its last
                // position afterwards.
                menu_map.SetPosition((int)transform_unit_auto.position.z);
            }
        }
    }

    private void CheckPart()
    {
        // Converts z into a section index. For example, z = 30 gives (30 + 100) / 50 = 2.6, which
        // floors to section 2.
        _part_next = Mathf.FloorToInt((transform_unit_auto.position.z - _POSITION_0) / _DISTANCE_PART);
        if (_part_next != _part_prev)
        {
            // Sections next-1 through next+1 are switched on and next±2 are switched off. This
            // keeps a three-section window whichever way the vehicle moves, and the index checks
            // stop it at the array ends.
            if (_part_next - 2 >= _part_index_min)
            {
                part[_part_next - 2].SetActive(false);
            }
            if (_part_next - 1 >= _part_index_min)
            {
                part[_part_next - 1].SetActive(true);
            }
            part[_part_next].SetActive(true);
            if (_part_next + 1 <= _part_index_max)
            {
                part[_part_next + 1].SetActive(true);
            }
            if (_part_next + 2 <= _part_index_max)
            {
                part[_part_next + 2].SetActive(false);
            }
            _part_prev = _part_next;
        }
    }
}
