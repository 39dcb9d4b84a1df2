/*
 * Collapses a platform piece by piece. When the car enters the trigger, the trigger is switched
 * off, and every fourth physics step one more part is made non-kinematic and woken so that it
 * falls under physics.
 */
using UnityEngine;

public class UnitPlatformA : MonoBehaviour
{
    private const int _INDEX_TIME = 4;
    private const int _INDEX_PART_START = 5;
    private const int _INDEX_PART_STOP = 45;

    public GameObject[] parts;
    public BoxCollider box_collider;
    private int _index_time;
    private int _index_part;
    private bool _is_update;

    public void Start()
    {
        _index_time = 0;
        _index_part = _INDEX_PART_START;
        _is_update = false;
    }

    public void FixedUpdate()
    {
        if (_is_update)
        {
            _index_time++;

            if (_index_time == _INDEX_TIME)
            {
                _index_time = 0;

                // Only parts 5 through 44 are ever released, so parts must hold at least 45
                // entries. At four steps each, the 40 parts take 160 physics steps.
                if (_index_part < _INDEX_PART_STOP)
                {
                    parts[_index_part].rigidbody.isKinematic = false;
                    parts[_index_part].rigidbody.WakeUp();
                    _index_part++;
                }
                else
                {
                    _is_update = false;
                }
            }
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == Constants.Tags.AUTO)
        {
            _is_update = true;
            box_collider.enabled = false;
        }
    }
}
