/*
 * Shows health as a number and a heart sprite, following the same state pattern as the fuel gauge.
 * SetPrev sets the current value and SetNext sets a target. Update steps the value toward the
 * target by 1 per frame up or 4 per frame down, then settles into normal, danger at 50 or below,
 * or defeat at 0 or below. The text shows the value rounded up each frame. SetDeath reveals the
 * death image, which Start hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuHealth : MonoBehaviour
{
    private const float _DELTA_UP = 1f;
    /// <summary>
    /// Health falls four times faster than it rises, so damage shows quickly.
    /// </summary>
    private const float _DELTA_DOWN = 4f;
    private const int _VALUE_DANGER = 50;
    private const int _FRAME_ON = 0;
    private const int _FRAME_OFF = 1;
    private const int _TIME = 10;

    public Text text_health;
    public Image image_heart;
    public Image image_death;
    public Sprite[] sprites_heart;

    private float _prev;
    private float _next;
    private int _frame;
    private int _time;
    private State state;

    private enum State
    {
        STATE_NORMAL,
        STATE_UP,
        STATE_DOWN,
        STATE_DANGER,
        STATE_DEFEAT
    }

    private void Start()
    {
        state = State.STATE_NORMAL;
        image_death.gameObject.SetActive(false);
        _frame = _FRAME_ON;
        _time = 0;
    }

    private void Update()
    {
        switch (state)
        {
            case State.STATE_UP:
                SetFrameOn();
                _prev += _DELTA_UP;
                // Clamps any overshoot to the target before the new state is chosen.
                if (_prev >= _next)
                {
                    _prev = _next;
                    UpdateStateAfterChange();
                }
                break;
            case State.STATE_DOWN:
                SetFrameBlink();
                _prev -= _DELTA_DOWN;
                if (_prev <= _next)
                {
                    _prev = _next;
                    UpdateStateAfterChange();
                }
                break;
            case State.STATE_DANGER:
                SetFrameBlink();
                break;
            case State.STATE_DEFEAT:
                SetFrameOff();
                break;
        }
        // Rounds up, so 49.2 shows "50" and only a value of 0 or less shows "0".
        text_health.text = Mathf.CeilToInt(_prev).ToString();
    }

    private void UpdateStateAfterChange()
    {
        // A value of exactly 50 counts as danger.
        if (_prev > _VALUE_DANGER)
        {
            SetFrameOn();
            state = State.STATE_NORMAL;
        }
        else if (_prev <= 0f)
        {
            state = State.STATE_DEFEAT;
        }
        else
        {
            state = State.STATE_DANGER;
        }
    }

    public void SetPrev(float value)
    {
        _prev = value;
        text_health.text = Mathf.CeilToInt(_prev).ToString();
    }

    public void SetNext(float value)
    {
        _next = value;
        if (_prev < _next)
        {
            state = State.STATE_UP;
        }
        else if (_prev > _next)
        {
            state = State.STATE_DOWN;
        }
        else
        {
            state = State.STATE_NORMAL;
        }
    }

    private void SetFrameOn()
    {
        if (_frame == _FRAME_OFF)
        {
            _frame = _FRAME_ON;
            image_heart.overrideSprite = sprites_heart[_frame];
        }
    }

    private void SetFrameOff()
    {
        if (_frame == _FRAME_ON)
        {
            _frame = _FRAME_OFF;
            image_heart.overrideSprite = sprites_heart[_frame];
        }
    }

    private void SetFrameBlink()
    {
        _time++;
        if (_time > _TIME)
        {
            _time = 0;
            _frame = _frame == _FRAME_ON ? _FRAME_OFF : _FRAME_ON;
            image_heart.overrideSprite = sprites_heart[_frame];
        }
    }

    public void SetDeath()
    {
        // The check makes repeated calls harmless, since the image is only activated once.
        if (!image_death.gameObject.activeSelf)
        {
            image_death.gameObject.SetActive(true);
        }
    }
}
