/*
 * Animates a fuel gauge: a needle position and a lamp sprite. SetPrev sets the full and current
 * level and a danger threshold at 33% of full. SetNext sets a target and picks a state. Update
 * moves the current value toward the target by 1 per frame up or 0.5 per frame down, and on
 * arrival settles into normal, danger or defeat. The lamp is steady while rising or normal, blinks
 * while falling or in danger, and goes off on defeat.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuFuel : MonoBehaviour
{
    private const int _IMAGE_NEEDLE_MIN = 28;
    private const int _IMAGE_NEEDLE_MAX = 114;
    private const int _IMAGE_NEEDLE_Y = -14;
    /// <summary>
    /// The needle's travel in pixels, equal to _IMAGE_NEEDLE_MAX minus _IMAGE_NEEDLE_MIN.
    /// </summary>
    private const int _IMAGE_NEEDLE_DISTANCE = 86;
    private const float _DELTA_UP = 1f;
    private const float _DELTA_DOWN = 0.5f;
    private const float _FACTOR_DANGER = 0.33f;
    private const int _FRAME_ON = 0;
    private const int _FRAME_OFF = 1;
    /// <summary>
    /// Blinking counts frames, not seconds. The frame flips every 11 calls, because the counter
    /// must exceed 10.
    /// </summary>
    private const int _TIME = 10;

    public Image image_needle;
    public Image image_lamp;
    public Sprite[] sprites_lamp;

    private float _max;
    private float _prev;
    private float _next;
    private float _danger;
    private float _image_needle_x;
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
        UpdateNeedle();
    }

    private void UpdateStateAfterChange()
    {
        // A value exactly at the danger threshold counts as danger, not normal.
        if (_prev > _danger)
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

    private void UpdateNeedle()
    {
        // Maps the current value linearly from 0..max onto 28..114. For example, with max 100 and
        // value 50, 86 * 50 / 100 + 28 = 71.
        _image_needle_x = _IMAGE_NEEDLE_DISTANCE * _prev / _max + _IMAGE_NEEDLE_MIN;
        image_needle.rectTransform.anchoredPosition = new Vector2(_image_needle_x, _IMAGE_NEEDLE_Y);
    }

    public void SetPrev(float value)
    {
        _max = value;
        _prev = value;
        // For example, a full level of 90 gives a threshold of 29.7.
        _danger = _max * _FACTOR_DANGER;
        UpdateNeedle();
    }

    public void SetNext(float value)
    {
        _next = value;
        // SetPrev must run first, because the direction is judged against its current value.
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
            image_lamp.overrideSprite = sprites_lamp[_frame];
        }
    }

    private void SetFrameOff()
    {
        if (_frame == _FRAME_ON)
        {
            _frame = _FRAME_OFF;
            image_lamp.overrideSprite = sprites_lamp[_frame];
        }
    }

    private void SetFrameBlink()
    {
        _time++;
        if (_time > _TIME)
        {
            _time = 0;
            _frame = _frame == _FRAME_ON ? _FRAME_OFF : _FRAME_ON;
            image_lamp.overrideSprite = sprites_lamp[_frame];
        }
    }
}
