/*
 * Destroys its object when an animation event calls EventEnd.
 */
using UnityEngine;

public class EffectLoot : MonoBehaviour {
    
    public EffectLoot() { }
    
    public void EventEnd() { // UnityEvent
        Destroy(gameObject);
	}
}
