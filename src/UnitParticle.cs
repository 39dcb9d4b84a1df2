/*
 * Destroys its game object once it drops below world height zero, checked every physics step.
 */
using UnityEngine;

public class UnitParticle : MonoBehaviour
{
    private Transform _transform;

    private void Start()
    {
        _transform = transform;
    }

    private void FixedUpdate()
    {
        if (_transform.position.y < 0.0f)
        {
            Destroy(gameObject);
        }
    }
}
