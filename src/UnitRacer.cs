/*
 * Handles hits on the racer's own colliders from anything but barriers and boxes. The first such
 * hit kills the scene's UnitAuto and plays the death sound. Every matching hit also plays the hit
 * sound when the impact speed exceeds 5 and that sound is not already playing.
 */
using UnityEngine;

public class UnitRacer : MonoBehaviour
{
    private const int _THRESHOLD = 5;
    public AudioSource audio_source_hit;
    public AudioSource audio_source_death;
    private ManagerPrefs _manager_prefs;
    private UnitAuto _unit_auto;
    private int _index_contact;
    private bool _is_health;

    private void Start()
    {
        _manager_prefs = (ManagerPrefs)FindObjectOfType(typeof(ManagerPrefs));
        _unit_auto = (UnitAuto)FindObjectOfType(typeof(UnitAuto));
        _is_health = true;
        audio_source_hit.volume = _manager_prefs.sound;
        audio_source_death.volume = _manager_prefs.sound;
    }

    private void OnCollisionEnter(Collision collision)
    {
        for (_index_contact = 0; _index_contact < collision.contacts.Length; _index_contact++)
        {
            if (collision.contacts[_index_contact].thisCollider.tag == Constants.Tags.RACER &&
                collision.contacts[_index_contact].otherCollider.tag != Constants.Tags.BARRIER &&
                collision.contacts[_index_contact].otherCollider.tag != Constants.Tags.BOX)
            {
                // This flag makes Die and the death sound happen only once, even across several
                // matching contacts or collisions.
                if (_is_health)
                {
                    _is_health = false;
                    _unit_auto.Die();
                    audio_source_death.Play();
                }

                // Checking isPlaying first keeps rapid repeated contacts from restarting the hit
                // sound.
                if (!audio_source_hit.isPlaying)
                {
                    if (collision.relativeVelocity.magnitude > _THRESHOLD)
                    {
                        audio_source_hit.Play();
                    }
                }
            }
        }
    }
}
