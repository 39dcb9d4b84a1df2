/*
 * Shifts an explosion to a random point within 2 units of where it spawned, then destroys it when
 * an animation event calls EventEnd.
 */
using UnityEngine;

public class EffectExplosion : MonoBehaviour {

    private const float _FACTOR_POSITION = 2.0f;

    private Transform _transform;
    private Vector3   _position;

    public EffectExplosion() { }

    public void Start() {
        this._transform  = transform;
        this._position   = Random.insideUnitSphere * _FACTOR_POSITION;
        this._transform.position += this._position;
    }

    public void EventEnd() { // UnityEvent
        Destroy(gameObject);
    }
}
