/*
 * Keeps the player's settings and saved progress in public fields, each paired with a PlayerPrefs
 * key, and tracks the current run's coins, furthest distance and time in private fields. Awake
 * sizes the arrays from the Constants.Init counts, so InitPrefsSettings and InitPrefsGame must not
 * run before it. Those two methods read each key, or write the Constants.Init default when the key
 * is absent, so every key exists afterwards. Each setter changes a field and its key together, and
 * the per-level setters index by the current level field. Save flushes the stored keys to disk
 * with PlayerPrefs.Save.
 */
using UnityEngine;

public class ManagerPrefs : MonoBehaviour
{
    public float music;
    public float sound;
    public int level;
    public int auto;
    public int coins;
    /// <summary>
    /// Per-level unlock flags. UnlockLevel and UnlockAuto below only ever write 1, and any other
    /// value comes from the Constants.Init defaults.
    /// </summary>
    public int[] unlock_level;
    public int[] unlock_auto;
    /// <summary>
    /// One row per vehicle with four upgrade slots. Each cell is stored under UPGRADE + vehicle +
    /// "_" + slot, so vehicle 2, slot 3 uses UPGRADE followed by "2_3".
    /// </summary>
    public int[,] upgrade;
    public int[] cup;
    public float[] time;
    public int[] distance;
    public int[] gem_a;
    public int[] gem_b;
    public int[] gem_c;
    public int[] stars;
    public int is_garage;

    /// <summary>
    /// Coins gained since Start, kept apart from the saved total in coins. AddCoins grows both, but
    /// GetCoins returns only this run's amount.
    /// </summary>
    private int _coins;
    /// <summary>
    /// Furthest whole z reached this run, raised by AddDistance and committed to the record by
    /// SetDistance.
    /// </summary>
    private int _distance;
    private float _time;
    /// <summary>
    /// Whether the last SetTime call set a new record for the current level. GetTime reports it.
    /// </summary>
    private bool _is_best;

    private void Awake()
    {
        // InitPrefsGame writes into these arrays by index, so they must be allocated here, before
        // it runs.
        unlock_level = new int[Constants.Init.COUNT_LEVELS];
        unlock_auto = new int[Constants.Init.COUNT_AUTOS];
        upgrade = new int[Constants.Init.COUNT_AUTOS, 4];
        cup = new int[Constants.Init.COUNT_LEVELS];
        time = new float[Constants.Init.COUNT_LEVELS];
        distance = new int[Constants.Init.COUNT_LEVELS];
        gem_a = new int[Constants.Init.COUNT_LEVELS];
        gem_b = new int[Constants.Init.COUNT_LEVELS];
        gem_c = new int[Constants.Init.COUNT_LEVELS];
        stars = new int[Constants.Init.COUNT_LEVELS];
    }

    private void Start()
    {
        // Clears the run counters. Saved progress is loaded separately by InitPrefsGame.
        _coins = 0;
        _distance = 0;
        _time = 0f;
    }

    public void InitPrefsSettings()
    {
        if (PlayerPrefs.HasKey(Constants.Keys.MUSIC))
        {
            music = PlayerPrefs.GetFloat(Constants.Keys.MUSIC);
        }
        else
        {
            music = Constants.Init.VALUE_MUSIC;
            PlayerPrefs.SetFloat(Constants.Keys.MUSIC, music);
        }

        if (PlayerPrefs.HasKey(Constants.Keys.SOUND))
        {
            sound = PlayerPrefs.GetFloat(Constants.Keys.SOUND);
        }
        else
        {
            sound = Constants.Init.VALUE_SOUND;
            PlayerPrefs.SetFloat(Constants.Keys.SOUND, sound);
        }
    }

    public void InitPrefsGame()
    {
        if (PlayerPrefs.HasKey(Constants.Keys.LEVEL))
        {
            level = PlayerPrefs.GetInt(Constants.Keys.LEVEL);
        }
        else
        {
            level = Constants.Init.INDEX_LEVEL;
            PlayerPrefs.SetInt(Constants.Keys.LEVEL, level);
        }

        if (PlayerPrefs.HasKey(Constants.Keys.AUTO))
        {
            auto = PlayerPrefs.GetInt(Constants.Keys.AUTO);
        }
        else
        {
            auto = Constants.Init.INDEX_AUTO;
            PlayerPrefs.SetInt(Constants.Keys.AUTO, auto);
        }

        if (PlayerPrefs.HasKey(Constants.Keys.COINS))
        {
            coins = PlayerPrefs.GetInt(Constants.Keys.COINS);
        }
        else
        {
            coins = Constants.Init.COUNT_COINS;
            PlayerPrefs.SetInt(Constants.Keys.COINS, coins);
        }

        // Keys are a prefix with the index appended, for example CUP + 3 gives CUP followed by
        // "3". Each level therefore has its own key for every stat.
        string key;
        for (int i = 0; i < Constants.Init.COUNT_LEVELS; i++)
        {
            key = Constants.Keys.UNLOCK_LEVEL + i;
            if (PlayerPrefs.HasKey(key))
            {
                unlock_level[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                // The default comes from a per-level table, so Constants.Init.UNLOCK_LEVEL needs
                // at least COUNT_LEVELS entries. UNLOCK_AUTO and UPGRADE below have the same need.
                unlock_level[i] = Constants.Init.UNLOCK_LEVEL[i];
                PlayerPrefs.SetInt(key, unlock_level[i]);
            }

            key = Constants.Keys.CUP + i;
            if (PlayerPrefs.HasKey(key))
            {
                cup[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                cup[i] = Constants.Init.CUP;
                PlayerPrefs.SetInt(key, cup[i]);
            }

            key = Constants.Keys.TIME + i;
            if (PlayerPrefs.HasKey(key))
            {
                time[i] = PlayerPrefs.GetFloat(key);
            }
            else
            {
                time[i] = Constants.Init.TIME;
                PlayerPrefs.SetFloat(key, time[i]);
            }

            key = Constants.Keys.DISTANCE + i;
            if (PlayerPrefs.HasKey(key))
            {
                distance[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                distance[i] = Constants.Init.DISTANCE;
                PlayerPrefs.SetInt(key, distance[i]);
            }

            key = Constants.Keys.GEM_A + i;
            if (PlayerPrefs.HasKey(key))
            {
                gem_a[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                gem_a[i] = Constants.Init.GEM;
                PlayerPrefs.SetInt(key, gem_a[i]);
            }

            key = Constants.Keys.GEM_B + i;
            if (PlayerPrefs.HasKey(key))
            {
                gem_b[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                gem_b[i] = Constants.Init.GEM;
                PlayerPrefs.SetInt(key, gem_b[i]);
            }

            key = Constants.Keys.GEM_C + i;
            if (PlayerPrefs.HasKey(key))
            {
                gem_c[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                gem_c[i] = Constants.Init.GEM;
                PlayerPrefs.SetInt(key, gem_c[i]);
            }

            key = Constants.Keys.STARS + i;
            if (PlayerPrefs.HasKey(key))
            {
                stars[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                stars[i] = Constants.Init.STARS;
                PlayerPrefs.SetInt(key, stars[i]);
            }
        }

        for (int i = 0; i < Constants.Init.COUNT_AUTOS; i++)
        {
            key = Constants.Keys.UNLOCK_AUTO + i;
            if (PlayerPrefs.HasKey(key))
            {
                unlock_auto[i] = PlayerPrefs.GetInt(key);
            }
            else
            {
                unlock_auto[i] = Constants.Init.UNLOCK_AUTO[i];
                PlayerPrefs.SetInt(key, unlock_auto[i]);
            }

            // The bound of 4 matches the second dimension allocated for upgrade in Awake.
            for (int j = 0; j < 4; j++)
            {
                key = Constants.Keys.UPGRADE + i + "_" + j;
                if (PlayerPrefs.HasKey(key))
                {
                    upgrade[i, j] = PlayerPrefs.GetInt(key);
                }
                else
                {
                    upgrade[i, j] = Constants.Init.UPGRADE[i, j];
                    PlayerPrefs.SetInt(key, upgrade[i, j]);
                }
            }
        }

        if (PlayerPrefs.HasKey(Constants.Keys.IS_GARAGE))
        {
            is_garage = PlayerPrefs.GetInt(Constants.Keys.IS_GARAGE);
        }
        else
        {
            is_garage = Constants.Init.IS_GARAGE;
            PlayerPrefs.SetInt(Constants.Keys.IS_GARAGE, is_garage);
        }
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }

    public void SetMusic(float value)
    {
        music = value;
        PlayerPrefs.SetFloat(Constants.Keys.MUSIC, music);
    }

    public void SetSound(float value)
    {
        sound = value;
        PlayerPrefs.SetFloat(Constants.Keys.SOUND, sound);
    }

    public void SetLevel(int index)
    {
        level = index;
        PlayerPrefs.SetInt(Constants.Keys.LEVEL, level);
    }

    public void SetAuto(int index)
    {
        auto = index;
        PlayerPrefs.SetInt(Constants.Keys.AUTO, auto);
    }

    /// <summary>
    /// A negative value subtracts from both counters. The saved total is written at once, but it
    /// reaches disk only on Save.
    /// </summary>
    public void AddCoins(int value)
    {
        _coins += value;
        coins += value;
        PlayerPrefs.SetInt(Constants.Keys.COINS, coins);
    }

    public int GetCoins()
    {
        return _coins;
    }

    public void UnlockLevel(int index)
    {
        unlock_level[index] = 1;
        PlayerPrefs.SetInt(Constants.Keys.UNLOCK_LEVEL + index, unlock_level[index]);
    }

    public void UnlockAuto(int index)
    {
        unlock_auto[index] = 1;
        PlayerPrefs.SetInt(Constants.Keys.UNLOCK_AUTO + index, unlock_auto[index]);
    }

    public void AddUpgrade(int indexAuto, int indexUpgrade)
    {
        // Raises the slot by one and stores it. No upper limit is checked here.
        upgrade[indexAuto, indexUpgrade]++;
        PlayerPrefs.SetInt(Constants.Keys.UPGRADE + indexAuto + "_" + indexUpgrade, upgrade[indexAuto, indexUpgrade]);
    }

    public void AddCup()
    {
        cup[level] = 1;
        PlayerPrefs.SetInt(Constants.Keys.CUP + level, cup[level]);
    }

    /// <summary>
    /// Stores the run time and saves it as the level's best when it is lower than the stored time,
    /// or when the stored time still equals the Constants.Init.TIME default. For example, with 42.5
    /// stored, 40.1 is saved and _is_best becomes true, but 45 is not.
    /// </summary>
    public void SetTime(float value)
    {
        _time = value;
        _is_best = false;
        if (value < time[level] || time[level] == Constants.Init.TIME)
        {
            time[level] = value;
            PlayerPrefs.SetFloat(Constants.Keys.TIME + level, time[level]);
            _is_best = true;
        }
    }

    public void GetTime(out float time, out bool is_best)
    {
        time = _time;
        is_best = _is_best;
    }

    /// <summary>
    /// Keeps only the maximum. ManagerScene calls it every frame with the truncated z, so a vehicle
    /// rolling back never lowers it.
    /// </summary>
    public void AddDistance(int value)
    {
        if (value > _distance)
        {
            _distance = value;
        }
    }

    /// <summary>
    /// Commits the run distance only when it beats the stored record, clamped to FINISH for the
    /// level. For example, with FINISH 1000, record 600 and _distance 1004, both _distance and the
    /// record become 1000. Because the comparison comes before the clamp, a run past the finish
    /// also beats a record that is already 1000 and writes 1000 again.
    /// </summary>
    public void SetDistance()
    {
        if (distance[level] < _distance)
        {
            if (_distance > Constants.Init.FINISH[level])
            {
                _distance = Constants.Init.FINISH[level];
            }
            distance[level] = _distance;
            PlayerPrefs.SetInt(Constants.Keys.DISTANCE + level, distance[level]);
        }
    }

    public void SetGemA(int value)
    {
        gem_a[level] = value;
        PlayerPrefs.SetInt(Constants.Keys.GEM_A + level, gem_a[level]);
    }

    public void SetGemB(int value)
    {
        gem_b[level] = value;
        PlayerPrefs.SetInt(Constants.Keys.GEM_B + level, gem_b[level]);
    }

    public void SetGemC(int value)
    {
        gem_c[level] = value;
        PlayerPrefs.SetInt(Constants.Keys.GEM_C + level, gem_c[level]);
    }

    public void SetStars(int value)
    {
        stars[level] = value;
        PlayerPrefs.SetInt(Constants.Keys.STARS + level, value);
    }

    public void SetIsGarage(int index)
    {
        is_garage = index;
        PlayerPrefs.SetInt(Constants.Keys.IS_GARAGE, is_garage);
    }
}
