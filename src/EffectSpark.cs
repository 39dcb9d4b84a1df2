/*
 * Moves a spark by one random vector of length up to 0.2 every frame, then destroys it when an
 * animation event calls EventEnd.
 */
using UnityEngine;

public class EffectSpark : MonoBehaviour {
    private const float _FACTOR_VELOCITY = 0.2f;

    private Transform _transform;
    private Vector3   _velocity;

    public EffectSpark() { }

    public void Start() {
        this._transform  = transform;
        this._velocity   = Random.insideUnitSphere * _FACTOR_VELOCITY;
    }

	public void Update () {
        _transform.position += this._velocity;
	}

    public void EventEnd() { // UnityEvent
        Destroy(gameObject);
    }

}
