/*
 * Rocks the object about its local z axis between 0 and -35 degrees at 0.2 degrees per physics
 * step, keeping a fixed 90-degree yaw.
 */
using UnityEngine;

public class UnitPlatformB : MonoBehaviour
{
    private const int _ANGLE_MIN = -35;
    private const int _ANGLE_MAX = 0;
    private const float _ANGLE_DELTA = 0.2f;
    private const int _STATE_UP = 0;
    private const int _STATE_DOWN = 1;
    private float _angle;
    private int _state;

    public void Start()
    {
        _angle = 0.0f;
        _state = _STATE_UP;
    }

    public void FixedUpdate()
    {
        // The up state lowers the angle to -35 and then hands over to down, which raises it back
        // to 0. Each half swing takes about 35 / 0.2 = 175 steps.
        if (_state == _STATE_UP)
        {
            _angle -= _ANGLE_DELTA;
            
            if (_angle <= _ANGLE_MIN)
            {
                _angle = _ANGLE_MIN;
                _state = _STATE_DOWN;
            }

            transform.localRotation = Quaternion.Euler(0.0f, 90.0f, _angle);
        }
        else
        {
            _angle += _ANGLE_DELTA;

            if (_angle >= _ANGLE_MAX)
            {
                _angle = _ANGLE_MAX;
                _state = _STATE_UP;
            }

            transform.localRotation = Quaternion.Euler(0.0f, 90.0f, _angle);
        }
    }
}
