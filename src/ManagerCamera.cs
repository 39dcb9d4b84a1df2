/*
 * Places the camera each frame at a fixed offset from the first UnitAuto, plus an extra offset
 * equal to a factor times 0.5 on x and z and 0.2 on y. The factor eases toward a target through a
 * small state machine: it falls from 30 to 0 for the intro, then follows the car's speed, and
 * after SetStateFinish it moves to 5 and stops changing.
 */
using UnityEngine;

public class ManagerCamera: MonoBehaviour {

    private enum State { STATE_START, STATE_GAME, STATE_FINISH, STATE_IDLE };

    private const float _FACTOR_START   = 30;
    private const float _FACTOR_GAME    = 0;
    private const float _FACTOR_FINISH  = 5;

    private const float _FACTOR_START_DELTA   = 0.3f;
    private const float _FACTOR_GAME_DELTA    = 0.1f;
    private const float _FACTOR_FINISH_DELTA  = 0.5f;

    private const float _FACTOR_ACCURACY_GAME   = 0.2f;
    private const float _FACTOR_ACCURACY_FINISH = 1.0f;

    private const float _CAMERA_X = 30;
    private const float _CAMERA_Y = 5;
    private const float _CAMERA_Z = 0;

    private const float _FACTOR_X = 0.5f;
    private const float _FACTOR_Y = 0.2f;
    private const float _FACTOR_Z = 0.5f;

    private UnitAuto  _unit_auto;
    private Transform _transform_auto;
    private Rigidbody _rigidbody_auto;
    private float     _velocity_auto;

    private Vector3 _position_camera;
    private float   _factor_prev;
    private float   _factor_next;

    private State state;

    private void Start() {
        // Follows only the first UnitAuto found, which must exist when Start runs.
        this._unit_auto      = FindObjectOfType(typeof(UnitAuto)) as UnitAuto;
        this._transform_auto = this._unit_auto.transform;
        this._rigidbody_auto = this._unit_auto.rigidbody;

        this.state       = State.STATE_START;
        this._factor_prev = _FACTOR_START;
        this._factor_next = _FACTOR_GAME;

        this._position_camera.x = _transform_auto.position.x + _CAMERA_X + this._factor_prev * _FACTOR_X;
        this._position_camera.y = _transform_auto.position.y + _CAMERA_Y + this._factor_prev * _FACTOR_Y;
        this._position_camera.z = _transform_auto.position.z + _CAMERA_Z + this._factor_prev * _FACTOR_Z;

        transform.position = _position_camera;
    }

    private void Update() {
        this._position_camera = this._transform_auto.position;
        switch (this.state) {
            case State.STATE_START:
                // Steps per frame, not per second: going down from 30 by 0.3, the intro lasts
                // about 100 frames, and the clamp below stops it at the target.
                this._factor_prev -= _FACTOR_START_DELTA;
                if (this._factor_prev <= this._factor_next) {
                    this._factor_prev     = this._factor_next;
                    this.state            = State.STATE_GAME;
                }
                break;
            case State.STATE_GAME:
                this._velocity_auto  = this._rigidbody_auto.velocity.magnitude;
                // The target is the car's current speed, so a faster car pushes the camera farther
                // out on all three offsets.
                this._factor_next    = this._velocity_auto;
                // Moves at most 0.1 per frame and snaps once within 0.2: factor 10 with speed 10.5
                // becomes 10.1, while speed 10.15 snaps straight to 10.15.
                if (this._factor_prev < this._factor_next - _FACTOR_ACCURACY_GAME) {
                    this._factor_prev += _FACTOR_GAME_DELTA;
                } else if (this._factor_prev > this._factor_next + _FACTOR_ACCURACY_GAME) {
                    this._factor_prev -= _FACTOR_GAME_DELTA;
                } else {
                    this._factor_prev = this._factor_next;
                }
                break;
            case State.STATE_FINISH:
                // Eases 0.5 per frame toward 5 and snaps within 1, then goes IDLE, where no case
                // runs and the factor stays fixed; from 12 it takes 12 frames to reach 6.0, then
                // snaps to 5.
                if (this._factor_prev < this._factor_next - _FACTOR_ACCURACY_FINISH) {
                    this._factor_prev += _FACTOR_FINISH_DELTA;
                } else if (this._factor_prev > this._factor_next + _FACTOR_ACCURACY_FINISH) {
                    this._factor_prev -= _FACTOR_FINISH_DELTA;
                } else {
                    this._factor_prev = this._factor_next;
                    this.state        = State.STATE_IDLE;
                }
                break;
        }

        // Runs in every state, so the camera keeps following the car after the factor freezes.
        this._position_camera.x = this._transform_auto.position.x + _CAMERA_X + this._factor_prev * _FACTOR_X;
        this._position_camera.y = this._transform_auto.position.y + _CAMERA_Y + this._factor_prev * _FACTOR_Y;
        this._position_camera.z = this._transform_auto.position.z + _CAMERA_Z + this._factor_prev * _FACTOR_Z;

        transform.position = _position_camera;
    }

    /// <summary>
    /// Overrides any state, including START, so a finish during the intro cuts the zoom short and
    /// eases from the current factor.
    /// </summary>
    public void SetStateFinish() {
        this.state        = State.STATE_FINISH;
        this._factor_next = _FACTOR_FINISH;
    }
}
