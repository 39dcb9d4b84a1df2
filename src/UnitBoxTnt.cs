/*
 * Turns this box into a one-shot explosive triggered by a car body, wheel or racer collider. On
 * the first such contact it spawns two explosion effects at its position, plays its sound, hides
 * and disables itself, deals 1000 damage to the scene's UnitAuto and destroys itself after the
 * clip ends. Start must run first, since it fetches the prefs and UnitAuto that the collision
 * handler uses.
 */
using UnityEngine;

public class UnitBoxTnt : MonoBehaviour
{
    public GameObject prefab_effect_explosion_a;
    public GameObject prefab_effect_explosion_b;
    public AudioSource audio_source;
    private ManagerPrefs _manager_prefs;
    private UnitAuto _unit_auto;
    private GameObject _effect_explosion;
    private int _index_contact;
    private bool _is_destroy;

    private void Start()
    {
        _manager_prefs = (ManagerPrefs) FindObjectOfType(typeof(ManagerPrefs));
        _unit_auto = (UnitAuto) FindObjectOfType(typeof(UnitAuto));
        audio_source.volume = _manager_prefs.sound;
        _is_destroy = false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        for (_index_contact = 0; _index_contact < collision.contacts.Length; _index_contact++)
        {
            if (collision.contacts[_index_contact].otherCollider.tag == Constants.Tags.AUTO ||
                collision.contacts[_index_contact].otherCollider.tag == Constants.Tags.WHEEL ||
                collision.contacts[_index_contact].otherCollider.tag == Constants.Tags.RACER)
            {
                // One collision can report several matching contacts, and without this flag each
                // of them would spawn effects and deal damage again.
                if (!_is_destroy)
                {
                    _effect_explosion = (GameObject) Instantiate(prefab_effect_explosion_a);
                    _effect_explosion.transform.position = transform.position;
                    _effect_explosion = (GameObject) Instantiate(prefab_effect_explosion_b);
                    _effect_explosion.transform.position = transform.position;
                    audio_source.Play();
                    gameObject.renderer.enabled = false;
                    gameObject.collider.enabled = false;
                    // Destruction waits for the clip length so the explosion sound, played from
                    // this object's AudioSource, is not cut off, while the box is already
                    // invisible and non-colliding.
                    Destroy(gameObject, audio_source.clip.length);
                    _unit_auto.SetDamage(1000.0f, collision, 0);
                    _is_destroy = true;
                }
            }
        }
    }
}
