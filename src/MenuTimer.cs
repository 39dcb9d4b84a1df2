/*
 * Times a level run and tracks which star rewards can still be won. Start reads the level's three
 * star time limits and the stars already saved, and shows an image only for stars not yet earned.
 * On starts the clock, and each Update then shows elapsed seconds and drops the highest remaining
 * star once its limit is passed. Off saves the time and any better star count, and Update calls
 * OnGameFinish a few seconds later. OffDefeat stops the clock without saving or finishing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuTimer : MonoBehaviour
{
    #region Constants
    private const int _IMAGE_STAR_X = 4;
    private const int _IMAGE_STAR_Y = -46;
    private const int _IMAGE_STAR_STEP = 25;
    /// <summary>
    /// Seconds Update waits after Off before calling OnGameFinish.
    /// </summary>
    private const int _TIME_FINISH = 3;
    /// <summary>
    /// Cap on the displayed time so the text never grows past one decimal place and three integer
    /// digits.
    /// </summary>
    private const float _TIME_MAX = 999.9f;
    #endregion

    #region Public Fields
    public ManagerMenuGame manager_menu_game;
    public ManagerPrefs manager_prefs;
    public Text text_timer;
    public Text text_star_a;
    public Text text_star_b;
    public Text text_star_c;
    public Text text_rmp;
    public Image image_star_a;
    public Image image_star_b;
    public Image image_star_c;

    public bool is_start;
    public bool is_stop;
    public bool is_finish;
    #endregion

    #region Private Fields
    private float _prev_time;
    private float _next_time;
    private float _finish_time;
    private int _time_star_a;
    private int _time_star_b;
    private int _time_star_c;
    private int _count_stars;
    private bool _is_star_a;
    private bool _is_star_b;
    private bool _is_star_c;
    private bool _is_defeat;
    #endregion
    // ------------------------------------------------------------------------
    // Start is called before the first frame update
    // ------------------------------------------------------------------------

    private void Start()
    {
        manager_menu_game = (ManagerMenuGame)FindObjectOfType(typeof(ManagerMenuGame));
        manager_prefs = (ManagerPrefs)FindObjectOfType(typeof(ManagerPrefs));

        // Level data
        _time_star_a = Constants.Init.STARS_TIME[manager_prefs.level, 0];
        _time_star_b = Constants.Init.STARS_TIME[manager_prefs.level, 1];
        _time_star_c = Constants.Init.STARS_TIME[manager_prefs.level, 2];
        text_star_a.text = _time_star_a.ToString();
        text_star_b.text = _time_star_b.ToString();
        text_star_c.text = _time_star_c.ToString();

        // Stars already saved for this level decide which star images stay visible and which stars
        // can still be won.
        _count_stars = manager_prefs.stars[manager_prefs.level];

        // A true flag means the star is not yet earned and is still reachable. Earned stars are
        // hidden, and the remaining images move up into the first slots: with one star saved, b
        // moves to y -46 and c to y -71. Values outside 0 to 3 match no case, so the flags keep
        // their false defaults and all images are hidden.
        switch (_count_stars)
        {
            case 0:
                _is_star_a = true;
                _is_star_b = true;
                _is_star_c = true;
                break;
            case 1:
                _is_star_a = false;
                _is_star_b = true;
                _is_star_c = true;
                image_star_b.rectTransform.anchoredPosition = new Vector3(_IMAGE_STAR_X, _IMAGE_STAR_Y);
                image_star_c.rectTransform.anchoredPosition = new Vector3(_IMAGE_STAR_X, _IMAGE_STAR_Y - _IMAGE_STAR_STEP);
                break;
            case 2:
                _is_star_a = false;
                _is_star_b = false;
                _is_star_c = true;
                image_star_c.rectTransform.anchoredPosition = new Vector3(_IMAGE_STAR_X, _IMAGE_STAR_Y);
                break;
            case 3:
                _is_star_a = false;
                _is_star_b = false;
                _is_star_c = false;
                break;
        }

        image_star_a.gameObject.SetActive(_is_star_a);
        image_star_b.gameObject.SetActive(_is_star_b);
        image_star_c.gameObject.SetActive(_is_star_c);

        // State
        is_start = false;
        is_stop = false;
        is_finish = false;
        _is_defeat = false;
    }

    // ------------------------------------------------------------------------
    // Update is called once per frame
    // ------------------------------------------------------------------------
    private void Update()
    {
        // Stop is checked before start, so the timer text freezes as soon as Off or OffDefeat
        // runs.
        if (is_stop)
        {
            if (!is_finish && !_is_defeat)
            {
                // Off resets _prev_time, so this is the time since Off, not since On. The
                // is_finish flag makes OnGameFinish run once, on the first frame past 3 seconds.
                _finish_time = Time.time - _prev_time;
                if(_finish_time > _TIME_FINISH)
                {
                    manager_menu_game.OnGameFinish();
                    is_finish = true;
                }
            }
        }
        else if (is_start)
        {
            // Limits are compared against the rounded value, so with a limit of 20 the star drops
            // when the display shows 20.1.
            _next_time = (float)Math.Round(Time.time - _prev_time, 1);
            if( _next_time > _TIME_MAX)
            {
                _next_time = _TIME_MAX;
            }
            text_timer.text = _next_time.ToString("F1");
            // Only the highest star still held is tested each frame, in the order c, b, a, so at
            // most one star drops per frame.
            if (_is_star_c)
            {
                if (_next_time > _time_star_c)
                {
                    image_star_c.gameObject.SetActive(false);
                    _is_star_c = false;
                }
            }
            else if (_is_star_b)
            {
                if (_next_time > _time_star_b)
                {
                    image_star_b.gameObject.SetActive(false);
                    _is_star_b = false;
                }
            }
            else if (_is_star_a)
            {
                if (_next_time > _time_star_a)
                {
                    image_star_a.gameObject.SetActive(false);
                    _is_star_a = false;
                }
            }
        }
    }
    // ================================================================
    // On
    // ================================================================
    public void On()
    {
        _prev_time = Time.time;
        is_start = true;
    }
    // ================================================================
    // Off
    // ================================================================
    public void Off()
    {
        is_stop = true;
        _is_defeat = false;

        // Restarts the reference time so that Update can measure the finish delay.
        _prev_time = Time.time;
        // Saves the value computed in the last Update frame. If no frame ran after On, this is
        // still 0.
        manager_prefs.SetTime(_next_time);
        int stars;
        // The result is the highest flag still true. Flags for saved stars start false, so stars
        // exceeds _count_stars only when a new star was kept. For example, with 1 saved and b
        // kept, the result is 2, which is saved.
        if (_is_star_c)
        {
            stars = 3;
        }
        else if (_is_star_b)
        {
            stars = 2;
        }
        else if (_is_star_a)
        {
            stars = 1;
        }
        else
        {
            stars = 0;
        }
        if(stars > _count_stars)
        {
            manager_prefs.SetStars(stars);
        }
    }
    // ================================================================
    // OffDefeat
    // ================================================================
    public void  OffDefeat()
    {
        // With _is_defeat set, Update skips the finish branch, so OnGameFinish never runs and no
        // time or stars are saved.
        is_stop = true;
        _is_defeat = true;
    }
}
