/*
 * Breakable roadside barrier whose health is set by its tier in Start and reduced by car or wheel
 * impacts in OnCollisionEnter, each of which is also reported to the scene's UnitAuto. At zero
 * health the barrier's collider is switched off and its paired left and right parts are released
 * to physics.
 */
using UnityEngine;

public class UnitBarrier : MonoBehaviour
{
	private const int _HEALTH_A = 10;
	private const int _HEALTH_B = 15;
	private const int _HEALTH_C = 20;

	private const float _FACTOR_DAMAGE_THRESHOLD = 0.1f;

	public GameObject[] part_left;
	public GameObject[] part_right;

	public BoxCollider box_collider;

	public enum Unit
	{
		UNIT_BARRIER_A = 0,
		UNIT_BARRIER_B,
		UNIT_BARRIER_C,
	};
	public Unit unit;

	private UnitAuto _unit_auto;
	private float _health;
	private float _damage;
	private int _index;
	private int _index_min;
	private int _index_max;
	private int _index_contact;

	public void Start()
	{
		_unit_auto = (UnitAuto) FindObjectOfType(typeof(UnitAuto));

		_index_min = 0;
		// part_right is walked over this same range, so it needs at least as many entries as
		// part_left.
		_index_max = part_left.Length - 1;
		
		switch (unit)
		{
		case Unit.UNIT_BARRIER_A:
			_health = _HEALTH_A;
			break;

		case Unit.UNIT_BARRIER_B:
			_health = _HEALTH_B;
			break;

		case Unit.UNIT_BARRIER_C:
			_health = _HEALTH_C;
			break;
		}
	}

	public void Update()
	{
	}

	private void OnCollisionEnter(Collision collision)
	{
		for (_index_contact = 0; _index_contact < collision.contacts.Length; _index_contact++)
		{
			if (collision.contacts[_index_contact].otherCollider.tag == Constants.Tags.AUTO || collision.contacts[_index_contact].otherCollider.tag == Constants.Tags.WHEEL)
			{
				// Damage grows linearly with impact speed; only the first contact touching a car or
				// wheel counts, so one hit deals damage once.
				_damage = Constants.Damage.FACTOR_BARRIER * collision.relativeVelocity.magnitude;
				if (_damage > Constants.Damage.THRESHOLD)
				{
					_unit_auto.SetDamage(_damage, collision, 0);

					// For example, a tier A barrier (10) hit for 4 keeps 6 and breaks on a later
					// hit of 6 or more.
					_health -= _damage;
					if (_health <= 0.0f)
					{
						_health = 0.0f;

						box_collider.enabled = false;
						for (_index = _index_min; _index <= _index_max; _index++)
						{
							part_left[_index].layer = Constants.Layers.PARTICLE;
							part_right[_index].layer = Constants.Layers.PARTICLE;
							// Non-kinematic, woken bodies are handed to physics so the pieces fall
							// apart.
							part_left[_index].rigidbody.isKinematic = false;
							part_right[_index].rigidbody.isKinematic = false;
							part_left[_index].rigidbody.WakeUp();
							part_right[_index].rigidbody.WakeUp();
						}
					}
				}
				break;
			}
		}
	}
}
