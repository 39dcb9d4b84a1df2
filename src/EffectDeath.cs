/*
 * Sets the animator's Stop flag the first time an animation event calls EventEnd; the flag makes
 * later calls do nothing.
 */
using UnityEngine;

public class EffectDeath : MonoBehaviour {

    private Animator _animator;
    private bool     _is_stop;

    public EffectDeath() { }

    public void Start() {
        this._animator = gameObject.GetComponent<Animator>();
        this._is_stop  = false;
    }
    
    public void EventEnd() { // UnityEvent
        if (!this._is_stop) {
            this._animator.SetBool("Stop", true);
            this._is_stop = true;
        }
    }
}
