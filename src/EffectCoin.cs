/*
 * Shows a short rising pickup sprite: Start picks the sprite for effect and lifts the object 2
 * units, then Update moves it up 6 units per second and destroys it once that rise passes 4 units.
 */
using UnityEngine;

public class EffectCoin : MonoBehaviour {

    public enum Effect { EFFECT_COIN_A, EFFECT_COIN_B, EFFECT_COIN_C, EFFECT_GEM };
    
    private const int   _POSITION_START   = 2;
    private const int   _POSITION_END     = 4;
    private const float _VELOCITY         = 6.0f;

    public  Sprite[] sprites;
    private SpriteRenderer _sprite_renderer;
    private Transform      _transform;
    private float          _velocity;
    private float          _position;

    public  Effect effect;

    public EffectCoin() { }

    public void Start() {
        this._sprite_renderer = (SpriteRenderer) gameObject.GetComponent(typeof(SpriteRenderer));
        this._transform       = gameObject.transform;
        // The enum value indexes sprites, so the array order must follow Effect.
        this._sprite_renderer.sprite = sprites[(int) this.effect];
        this._transform.Translate(Vector3.up * _POSITION_START);
        this._position = 0.0f;
    }

    public void Update() {
        this._velocity = Time.deltaTime * _VELOCITY;
        this._position += this._velocity;
        this._transform.Translate(Vector3.up * this._velocity);
        // _position counts only the per-frame rise, not the initial 2 units, so the object lives
        // about 0.67 seconds.
        if (this._position > _POSITION_END) {
            Destroy(gameObject);
        }
    }
}
