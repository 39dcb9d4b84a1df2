/*
 * Builds each scene as a fresh set of root objects for Game to load: Menu gives the menu scene and
 * Race is used for every other scene name. Both add the scripts to new objects and set by hand
 * what the scripts need from each other. They then call Fill, which gives every still-empty
 * engine-typed public field a new child object named after it. Nest then moves UI elements from
 * the script's object under their canvas or image, so hiding that parent hides them too. Game also
 * uses Wheels to reach the car's four wheel colliders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes in code from the real scripts, in place of the engine's scene files.
/// Each script's empty engine fields are filled with new objects named after the field; the rest
/// is set here as the scenes join the scripts.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Given to Application.levels when a Game is built, with the menu first and then the four
    /// level scenes.
    /// </summary>
    public static readonly string[] NAMES =
    {
        Constants.Names.SCENE_MENU, Constants.Names.SCENE_LEVEL_A, Constants.Names.SCENE_LEVEL_B,
        Constants.Names.SCENE_LEVEL_C, Constants.Names.SCENE_LEVEL_D,
    };

    /// <summary>
    /// The garage's buttons by the method that their click calls, so a hidden, disabled or
    /// non-interactable button takes no click.
    /// </summary>
    public static readonly Dictionary<string, string> BUTTONS = new Dictionary<string, string>
    {
        { "OnClickGarageLevelLeft", "button_level_left" }, { "OnClickGarageLevelRight", "button_level_right" },
        { "OnClickGarageUnlockLevel", "button_level_locked" }, { "OnClickGarageAutoLeft", "button_auto_left" },
        { "OnClickGarageAutoRight", "button_auto_right" }, { "OnClickGarageUnlockAuto", "button_auto_locked" },
        { "OnClickGarageUpgradeA", "button_upgrade_a" }, { "OnClickGarageUpgradeB", "button_upgrade_b" },
        { "OnClickGarageUpgradeC", "button_upgrade_c" }, { "OnClickGarageUpgradeD", "button_upgrade_d" },
        { "OnClickGarageGo", "button_go" },
    };

    private const int _PART_LENGTH = 50;
    private const int _PART_START = -100;
    /// <summary>
    /// Every car wheel gets this radius. Game turns speed into rpm with it, so 10 units a second
    /// gives 10 / (2π × 0.6) × 60 ≈ 159 rpm. Game also places each wheel's ground contact this far
    /// below the wheel along the car's up axis.
    /// </summary>
    private const float _WHEEL_RADIUS = 0.6f;

    public static GameObject[] Menu()
    {
        GameObject ads = Node("ads");
        ads.AddComponent<Ads>().mode = Ads.Mode.INITIALIZE;
        GameObject music = Node("music");
        music.AddComponent<AudioSource>().clip = Clip("music");

        GameObject node = Node("manager-menu-main");
        node.AddComponent<AudioSource>();
        var menu = node.AddComponent<ManagerMenuMain>();
        // The music object is set before Fill, which skips fields that already hold a value.
        menu.manager_audio = music;
        // Fill never fills prefab fields, so the prefs prefab is built here. It is not among the
        // returned roots.
        menu.prefab_manager_prefs = Node("manager-prefs");
        menu.prefab_manager_prefs.AddComponent<ManagerPrefs>();
        Fill(menu);
        // The sliders exist only after Fill, so their change callbacks are wired after it, to the
        // menu's own handlers.
        menu.slider_music.on_value_changed = menu.OnValueChangedSettingsMusic;
        menu.slider_sound.on_value_changed = menu.OnValueChangedSettingsSound;
        // Each unlock text goes under its own image first. The broad garage call at the end then
        // moves those images, with their texts under them, because Nest moves only elements still
        // directly under the menu.
        Nest(menu, menu.image_timer, "text_timer");
        Nest(menu, menu.image_level_locked, "text_unlock_level");
        Nest(menu, menu.image_auto_locked, "text_unlock_auto");
        Nest(menu, menu.image_coin_a, "text_unlock_upgrade_a");
        Nest(menu, menu.image_coin_b, "text_unlock_upgrade_b");
        Nest(menu, menu.image_coin_c, "text_unlock_upgrade_c");
        Nest(menu, menu.image_coin_d, "text_unlock_upgrade_d");
        // The settings sliders and the loading background are nested before the garage call.
        // Otherwise that call's image_ prefix would take image_background.
        Nest(menu, menu.canvas_settings, "slider_");
        Nest(menu, menu.canvas_loading, "image_background");
        Nest(menu, menu.canvas_garage, "text_", "image_", "button_");
        // Only these three are roots. The menu's UI lives below node as the children that Fill
        // made.
        return new[] { ads, music, node };
    }

    public static GameObject[] Race()
    {
        GameObject prefs = Node("manager-prefs");
        prefs.AddComponent<ManagerPrefs>();
        GameObject ground = Node("ground");
        ground.AddComponent<BoxCollider>();

        GameObject track = Node("track");
        GameObject node = Node("manager-scene");
        var scene = node.AddComponent<ManagerScene>();
        // Builds one car prefab per name in Constants.Text.AUTO, named in lower case with spaces
        // turned into hyphens, so "Red Car" would give red-car.
        scene.prefabs_auto = Constants.Text.AUTO.Select(n => Car(n.ToLowerInvariant().Replace(" ", "-"))).ToArray();
        scene.prefab_menu_game = MenuGame();
        // Makes one part per _PART_LENGTH of the largest finish, divided as integers, plus five
        // more. Part i sits under track at z _PART_START + _PART_LENGTH × i. For example, a finish
        // of 1020 gives 20 + 5 = 25 parts at z -100, -50, … 1100.
        int parts = Constants.Init.FINISH.Max() / _PART_LENGTH + 5;
        scene.part = Enumerable.Range(0, parts).Select(i => Node("part-" + i, track.transform, _PART_START + _PART_LENGTH * i)).ToArray();
        Fill(scene);

        GameObject camera = Node("camera");
        camera.AddComponent<ManagerCamera>();
        GameObject ads = Node("ads");
        ads.AddComponent<Ads>().mode = Ads.Mode.INTERSTITIAL;

        // A single loot effect prefab is shared by all loot units, while each unit gets its own
        // coin effect.
        GameObject effect_loot = Effect<EffectLoot>("effect-loot");
        foreach (UnitLoot.Unit unit in Enum.GetValues(typeof(UnitLoot.Unit)))
        {
            // Loot sits at z 20 + 45 × its enum value, so values 0, 1 and 2 land at 20, 65 and
            // 110. Being under track, it is kinematic.
            GameObject o = Body(Name(unit), track.transform, 20 + 45 * (int)unit);
            o.AddComponent<Renderer>();
            var loot = o.AddComponent<UnitLoot>();
            loot.unit = unit;
            loot.prefab_effect_loot = effect_loot;
            loot.prefab_effect_coin = Node("effect-coin");
            loot.prefab_effect_coin.AddComponent<SpriteRenderer>();
            var coin = loot.prefab_effect_coin.AddComponent<EffectCoin>();
            // The effect index is capped at EFFECT_GEM's value, so every unit past it uses the gem
            // effect.
            coin.effect = (EffectCoin.Effect)Math.Min((int)unit, (int)EffectCoin.Effect.EFFECT_GEM);
            Fill(coin);
            Fill(loot);
        }

        foreach (UnitBarrier.Unit unit in Enum.GetValues(typeof(UnitBarrier.Unit)))
        {
            // Barriers sit at z 120 + 100 × their enum value, so value 2 lands at 320.
            GameObject o = Body(Name(unit), track.transform, 120 + 100 * (int)unit);
            o.tag = Constants.Tags.BARRIER;
            var barrier = o.AddComponent<UnitBarrier>();
            barrier.unit = unit;
            // The cast holds because Body always adds a BoxCollider.
            barrier.box_collider = (BoxCollider)o.collider;
            // Each side gets three kinematic pieces, at local z 0, 1 and 2 under the barrier.
            barrier.part_left = Parts("part-left-", 3, o.transform);
            barrier.part_right = Parts("part-right-", 3, o.transform);
        }

        GameObject box = Body("box-tnt", track.transform, 450);
        box.tag = Constants.Tags.BOX;
        box.AddComponent<Renderer>();
        var tnt = box.AddComponent<UnitBoxTnt>();
        tnt.prefab_effect_explosion_a = Effect<EffectExplosion>("effect-explosion-a");
        tnt.prefab_effect_explosion_b = Effect<EffectExplosion>("effect-explosion-b");
        Fill(tnt);

        GameObject platform_a = Body("platform-a", track.transform, 180);
        var platform = platform_a.AddComponent<UnitPlatformA>();
        platform.box_collider = (BoxCollider)platform_a.collider;
        platform.parts = Parts("part-", 45, platform_a.transform);
        // Platform A carries 45 loose kinematic pieces. Platform B is a bare node, without the
        // rigidbody and collider that Body would add.
        Node("platform-b", track.transform, 350).AddComponent<UnitPlatformB>();

        // Loot, barriers, the box and the platforms are not listed here. They are children of
        // track and come with it.
        return new[] { prefs, ground, node, camera, ads, track };
    }

    /// <summary>
    /// A car prefab: the body tagged as the car, its wheels, racer, effects and the prefabs that
    /// its wreck makes.
    /// </summary>
    private static GameObject Car(string name)
    {
        // Built without a parent, the car body is not kinematic. Game's gravity step still skips
        // it and its children, because it walks up each object's parents looking for UnitAuto.
        GameObject car = Body(name);
        car.tag = Constants.Tags.AUTO;
        var auto = car.AddComponent<UnitAuto>();
        // Fill must run before the wheel loop and the racer setup, since it creates the wheel
        // colliders and the racer object that they change.
        Fill(auto);
        foreach (WheelCollider wheel in Wheels(auto))
        {
            wheel.gameObject.tag = Constants.Tags.WHEEL;
            wheel.gameObject.layer = Constants.Layers.WHEEL;
            wheel.radius = _WHEEL_RADIUS;
        }
        // The racer is a body of its own. Game.Hit uses its collider for the racer part.
        GameObject racer = auto.racer;
        racer.tag = Constants.Tags.RACER;
        racer.AddComponent<Rigidbody>();
        racer.AddComponent<BoxCollider>();
        racer.AddComponent<HingeJoint>();
        Fill(racer.AddComponent<UnitRacer>());

        auto.prefab_wheel = Debris("wheel");
        // Nine debris prefabs, debris-0 to debris-8, each a free rigidbody with a UnitParticle.
        auto.prefabs_particle = Enumerable.Range(0, 9).Select(i => Debris("debris-" + i)).ToArray();
        auto.prefab_effect_spark = Effect<EffectSpark>("effect-spark");
        return car;
    }

    private static GameObject MenuGame()
    {
        GameObject node = Node("menu-game");
        var menu = node.AddComponent<ManagerMenuGame>();
        Fill(menu);
        // The defeat and finish canvases start hidden. Everything nested under them is therefore
        // inactive in the hierarchy, and Game skips it until a script shows the canvas.
        menu.canvas_defeat.gameObject.SetActive(false);
        menu.canvas_finish.gameObject.SetActive(false);
        // The defeat canvas takes its two named elements first. The finish call's broad text_ and
        // image_ prefixes then take only what is still under the menu.
        Nest(menu, menu.canvas_defeat, "text_coins_defeat", "image_upgrade_defeat");
        Nest(menu, menu.canvas_loading, "image_background");
        Nest(menu, menu.canvas_finish, "text_", "image_");
        foreach (Type type in new[] { typeof(MenuTimer), typeof(MenuMap), typeof(MenuFuel), typeof(MenuHealth) })
        {
            // Uses the type name minus its first four letters, in lower case, so MenuTimer gives
            // menu-timer.
            string name = "menu-" + type.Name.Substring(4).ToLowerInvariant();
            // Each panel goes under canvas_game, so it is active only while that canvas is.
            var behaviour = (MonoBehaviour)Node(name, menu.canvas_game.transform).AddComponent(type);
            Fill(behaviour);
            if (behaviour is MenuTimer timer)
            {
                Nest(timer, timer.image_star_a, "text_star_a");
                Nest(timer, timer.image_star_b, "text_star_b");
                Nest(timer, timer.image_star_c, "text_star_c");
            }
            if (behaviour is MenuHealth health)
            {
                // The death image gets an effect script of its own. Game.Clips calls EventEnd on
                // every started behaviour, so it reaches this one too.
                health.image_death.gameObject.AddComponent<Animator>();
                health.image_death.gameObject.AddComponent<EffectDeath>();
            }
        }
        return node;
    }

    /// <summary>
    /// The order is always front-left, front-right, back-left, back-right. Game.Show prints the
    /// torques in this order, and Game.Hit's wheel part is the first entry.
    /// </summary>
    public static WheelCollider[] Wheels(UnitAuto auto) => new[]
    {
        auto.wheel_collider_front_left, auto.wheel_collider_front_right, auto.wheel_collider_back_left, auto.wheel_collider_back_right,
    };

    public static GameObject Node(string name, Transform parent = null, float z = 0.0f)
    {
        var o = new GameObject(name);
        o.transform.parent = parent;
        // The parent is set first, so z is an offset along the parent's z. With no parent, the
        // object is a root at that z.
        o.transform.localPosition = new Vector3(0, 0, z);
        return o;
    }

    /// <summary>
    /// An object that takes collisions and triggers.
    /// </summary>
    private static GameObject Body(string name, Transform parent = null, float z = 0.0f)
    {
        GameObject o = Node(name, parent, z);
        // Bodies with a parent, which means everything on the track, are kinematic and do not
        // fall. Root bodies such as the car prefabs are free.
        o.AddComponent<Rigidbody>().isKinematic = parent != null;
        o.AddComponent<BoxCollider>();
        return o;
    }

    private static GameObject Debris(string name)
    {
        GameObject o = Node(name);
        // Debris is a root with a non-kinematic rigidbody, so Game's gravity step moves it while
        // it is active.
        o.AddComponent<Rigidbody>();
        o.AddComponent<UnitParticle>();
        return o;
    }

    private static GameObject Effect<T>(string name) where T : MonoBehaviour
    {
        GameObject o = Node(name);
        o.AddComponent<Animator>();
        o.AddComponent<T>();
        return o;
    }

    /// <summary>
    /// Loose parts that stay kinematic until the scripts release them.
    /// </summary>
    private static GameObject[] Parts(string name, int count, Transform parent) => Enumerable.Range(0, count).Select(i =>
    {
        GameObject o = Node(name + i, parent, i);
        o.AddComponent<Rigidbody>().isKinematic = true;
        return o;
    }).ToArray();

    /// <summary>
    /// Drops the first five characters of the member's name, lower-cases the rest and turns
    /// underscores into hyphens. For example, ABCD_RED_BOX becomes red-box.
    /// </summary>
    private static string Name(Enum unit) => unit.ToString().Substring(5).ToLowerInvariant().Replace('_', '-');

    private static AudioClip Clip(string name) => new AudioClip { name = name, length = 1.0f };

    /// <summary>
    /// Fills each empty public field of an engine type: components and game objects become new
    /// children named after the field, clips get a length, and sprite arrays get a blank sprite for
    /// each index the scripts use. Prefab fields are left to the caller.
    /// </summary>
    private static void Fill(MonoBehaviour behaviour)
    {
        // With DeclaredOnly, fields a script inherits are left alone. Nest, by contrast, looks at
        // all public fields.
        foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            Type type = field.FieldType;
            object value = null;
            // Fields that hold a value are skipped. This covers every value-type field, since a
            // boxed value is never null, and every name starting with prefab, prefabs_ included.
            if (field.GetValue(behaviour) != null || field.Name.StartsWith("prefab"))
            {
                continue;
            }
            if (type == typeof(Transform) || type == typeof(GameObject))
            {
                GameObject o = Node(field.Name, behaviour.transform);
                value = type == typeof(GameObject) ? o : o.transform;
            }
            else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Component).Assembly)
            {
                // Only engine components are created here. A field typed as one of the game's own
                // scripts fails the assembly check and stays null.
                Component component = Node(field.Name, behaviour.transform).AddComponent(type);
                if (component is AudioSource audio)
                {
                    audio.clip = Clip(field.Name);
                }
                if (component is ParticleSystem || component is Image)
                {
                    component.gameObject.AddComponent(component is Image ? typeof(Shadow) : typeof(Renderer));
                }
                value = component;
            }
            else if (type == typeof(AudioClip))
            {
                value = Clip(field.Name);
            }
            else if (type == typeof(Material))
            {
                value = new Material { name = field.Name };
            }
            else if (type == typeof(Sprite[]))
            {
                // Sizes each array to the indices the scripts use. sprites gets one per EffectCoin
                // effect, sprites_auto one per car, and sprites_level and sprites_background one
                // per level; any other array gets two. Each sprite is named like sprites_auto[0].
                int count = field.Name == "sprites" ? Enum.GetValues(typeof(EffectCoin.Effect)).Length
                    : field.Name == "sprites_auto" ? Constants.Init.COUNT_AUTOS
                    : field.Name == "sprites_level" || field.Name == "sprites_background" ? Constants.Init.COUNT_LEVELS : 2;
                value = Enumerable.Range(0, count).Select(i => new Sprite { name = field.Name + "[" + i + "]" }).ToArray();
            }
            // A type that matches no branch leaves value null, and writing null into the field,
            // which is already null, changes nothing.
            field.SetValue(behaviour, value);
        }
    }

    /// <summary>
    /// Moves the owner's UI elements whose field names start with one of the prefixes, and that
    /// are not nested yet, under the canvas or image, so they show only with it.
    /// </summary>
    private static void Nest(MonoBehaviour owner, Component canvas, params string[] prefixes)
    {
        // GetFields() with no flags takes every public field, inherited and static ones included.
        foreach (FieldInfo field in owner.GetType().GetFields().Where(f => prefixes.Any(f.Name.StartsWith)))
        {
            if (field.GetValue(owner) is Component element && element.transform.parent == owner.transform)
            {
                element.transform.parent = canvas.transform;
            }
        }
    }
}
