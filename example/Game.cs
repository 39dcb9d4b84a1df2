using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: loads the scenes, runs the frames, and hands the scripts the player's
/// clicks, keys and sliders and the physics' movement, collisions, triggers and animation ends.
/// </summary>
public class Game
{
    public const float STEP = 0.02f;
    private const float _GRAVITY = 9.81f;

    /// <summary>
    /// Starts the game in the menu, with the saved settings and progress in the file at
    /// prefs_path.
    /// </summary>
    public Game(string prefs_path)
    {
        PlayerPrefs.path = prefs_path;
        Time.time = 0.0f;
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = STEP;
        Input.keys_down.Clear();
        Application.levels = Scenes.NAMES;
        Application.urls_opened.Clear();
        Application.is_quit = false;
        HeyzapAds.publisher_id = null;
        HZInterstitialAd.shown.Clear();
        Load(Constants.Names.SCENE_MENU);
    }

    public UnitAuto Car => UnityEngine.Object.FindObjectOfType<UnitAuto>();

    public void Load(string name)
    {
        Application.loadedLevelName = name;
        Application.level_requested = null;
        Scene.Load(name == Constants.Names.SCENE_MENU ? Scenes.Menu() : Scenes.Race());
        if (Car != null)
        {
            Ground(true);
        }
        Start();
    }

    private static void Start() => Each("Start", b => !b.started, b => b.started = true);

    /// <summary>
    /// One frame of STEP seconds scaled by the time scale: new behaviours start, the physics
    /// step and FixedUpdate run while time runs, then Update; then due objects are destroyed and a
    /// scene asked for is loaded.
    /// </summary>
    public void Frames(int count)
    {
        for (int i = 0; i < count && !Application.is_quit; i++)
        {
            Time.deltaTime = STEP * Time.timeScale;
            Time.time += Time.deltaTime;
            Start();
            if (Time.timeScale > 0.0f)
            {
                Physics();
                Each("FixedUpdate", b => b.started);
            }
            Each("Update", b => b.started);
            Input.keys_down.Clear();
            Scene.DestroyDue();
            if (Application.level_requested != null)
            {
                Load(Application.level_requested);
            }
        }
    }

    private static List<MonoBehaviour> Behaviours() =>
        Scene.Objects().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

    private static void Each(string method, Func<MonoBehaviour, bool> which, Action<MonoBehaviour> before = null)
    {
        foreach (MonoBehaviour behaviour in Behaviours().Where(which))
        {
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy && behaviour.gameObject.in_scene)
            {
                before?.Invoke(behaviour);
                behaviour.Call(method);
            }
        }
    }

    /// <summary>
    /// Free bodies other than the car fall; the car's grounded wheels touch the ground under them.
    /// </summary>
    private void Physics()
    {
        foreach (Rigidbody body in Scene.Objects().Where(o => o.activeInHierarchy && !IsCar(o)).Select(o => o.rigidbody))
        {
            if (body != null && !body.isKinematic)
            {
                body.velocity += Vector3.up * (-_GRAVITY * STEP);
                body.transform.position += body.velocity * STEP;
            }
        }
        UnitAuto car = Car;
        foreach (WheelCollider wheel in car == null ? new WheelCollider[0] : Scenes.Wheels(car))
        {
            wheel.hit.point = wheel.transform.position - car.transform.up * wheel.radius;
        }
    }

    private static bool IsCar(GameObject o) => o.GetComponent<UnitAuto>() != null || (o.transform.parent != null && IsCar(o.transform.parent.gameObject));

    /// <summary>
    /// Clicks the public method of the scene's behaviour that has it, unless its button is hidden,
    /// disabled or not interactable.
    /// </summary>
    public bool Click(string method)
    {
        MonoBehaviour target = Behaviours().FirstOrDefault(b => b.GetType().GetMethod(method) != null);
        if (target == null)
        {
            return false;
        }
        if (Scenes.BUTTONS.TryGetValue(method, out string field))
        {
            var button = (Button)target.GetType().GetField(field).GetValue(target);
            if (!button.gameObject.activeInHierarchy || !button.enabled || !button.interactable)
            {
                return false;
            }
        }
        return target.Call(method);
    }

    public void Key(string name) => Input.keys_down.Add(Enum.Parse<KeyCode>(name, true));

    public bool Slider(string field, float value)
    {
        Slider slider = Behaviours().Select(b => b.GetType().GetField(field)?.GetValue(b)).OfType<Slider>().FirstOrDefault();
        if (slider != null)
        {
            slider.value = value;
        }
        return slider != null;
    }

    /// <summary>
    /// The car stands at z moving at speed along z; its wheels turn to match.
    /// </summary>
    public void Move(float z, float speed)
    {
        UnitAuto car = Car;
        Vector3 position = car.transform.position;
        car.transform.position = new Vector3(position.x, position.y, z);
        car.rigidbody.velocity = new Vector3(0, 0, speed);
        foreach (WheelCollider wheel in Scenes.Wheels(car))
        {
            wheel.rpm = speed / (2.0f * (float)Math.PI * wheel.radius) * 60.0f;
        }
    }

    public void Ground(bool on)
    {
        foreach (WheelCollider wheel in Scenes.Wheels(Car))
        {
            wheel.isGrounded = on && wheel.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// The car's body, a wheel or the racer collides with the named object at that speed; both
    /// sides are told, each with its own collider first, at that many contact points. False when
    /// either collider is off.
    /// </summary>
    public bool Hit(string name, float speed, string part = "body", int points = 1)
    {
        UnitAuto car = Car;
        Collider mine = part == "wheel" ? car.wheel_collider_front_left : part == "racer" ? car.racer.collider : car.collider;
        GameObject other = GameObject.Find(name);
        Collider theirs = other?.collider;
        if (theirs == null || !theirs.enabled || !mine.enabled || !mine.gameObject.activeInHierarchy)
        {
            return false;
        }
        Send(part == "racer" ? car.racer : car.gameObject, "OnCollisionEnter", Contact(mine, theirs, mine.transform.position, speed, points));
        Send(other, "OnCollisionEnter", Contact(theirs, mine, mine.transform.position, speed, points));
        return true;
    }

    private static Collision Contact(Collider mine, Collider theirs, Vector3 point, float speed, int points) => new Collision
    {
        contacts = Enumerable.Repeat(new ContactPoint { point = point, thisCollider = mine, otherCollider = theirs }, points).ToArray(),
        relativeVelocity = new Vector3(0, 0, speed),
    };

    /// <summary>
    /// The car enters the named object's trigger; false when its collider is off.
    /// </summary>
    public bool Enter(string name)
    {
        GameObject other = GameObject.Find(name);
        if (other?.collider == null || !other.collider.enabled)
        {
            return false;
        }
        Send(other, "OnTriggerEnter", Car.collider);
        return true;
    }

    private static void Send(GameObject target, string method, object argument)
    {
        foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToList())
        {
            behaviour.Call(method, argument);
        }
    }

    /// <summary>
    /// Every playing animation reaches its end event.
    /// </summary>
    public void Clips() => Each("EventEnd", b => b.started);

    /// <summary>
    /// What a player would see and hear now, and what the stand-ins recorded.
    /// </summary>
    public string Show()
    {
        var text = new StringBuilder($"scene {Application.loadedLevelName}, time {F(Time.time)} s{(Time.timeScale == 0 ? ", paused" : "")}\n");
        var sounds = new List<string>();
        var particles = new List<string>();
        foreach (GameObject o in Scene.Objects().Where(o => o.activeInHierarchy))
        {
            string path = (o.transform.parent == null ? "" : o.transform.parent.name + "/") + o.name;
            foreach (Component c in o.components)
            {
                switch (c)
                {
                    case Canvas _:
                        text.Append($"canvas {o.name}\n");
                        break;
                    case Text t when t.text.Length > 0:
                        text.Append($"  text {path}: {t.text}\n");
                        break;
                    case Image i:
                        RectTransform rect = o.GetComponent<RectTransform>();
                        text.Append($"  image {path}: {(i.overrideSprite ?? i.sprite)?.name ?? "-"}{(rect == null ? "" : " at " + rect.anchoredPosition)}\n");
                        break;
                    case Slider s:
                        text.Append($"  slider {path}: {F(s.value)}\n");
                        break;
                    case Button b:
                        text.Append($"  button {path}: {(b.interactable && b.enabled ? "on" : "off")}\n");
                        break;
                    case AudioSource a:
                        sounds.AddRange(a.isPlaying ? new[] { path } : a.is_paused ? new[] { path + " (paused)" } : new string[0]);
                        sounds.AddRange(a.count_one_shots > 0 ? new[] { $"{path} one-shot x{a.count_one_shots} at {F(a.volume_one_shot)}" } : new string[0]);
                        break;
                    case ParticleSystem p when p.isPlaying:
                        particles.Add(path);
                        break;
                    case Animator animator when animator.bools.Count > 0:
                        text.Append($"  animator {path}: {string.Join(", ", animator.bools.Where(x => x.Value).Select(x => x.Key))}\n");
                        break;
                }
            }
        }
        UnitAuto car = Car;
        if (car != null)
        {
            text.Append($"car {car.name}: at {car.transform.position}, speed {F(car.rigidbody.velocity.magnitude)}, wheels motor "
                + string.Join("/", Scenes.Wheels(car).Select(w => F(w.motorTorque))) + " brake "
                + string.Join("/", Scenes.Wheels(car).Select(w => F(w.brakeTorque))) + "\n");
            ManagerScene scene = UnityEngine.Object.FindObjectOfType<ManagerScene>();
            text.Append($"camera at {UnityEngine.Object.FindObjectOfType<ManagerCamera>().transform.position}, track parts on: "
                + string.Join(" ", scene.part.Where(p => p.activeSelf).Select(p => p.name.Substring(5))) + "\n");
        }
        text.Append($"sounds: {string.Join("; ", sounds)}\nparticles: {string.Join(", ", particles)}\n");
        text.Append($"opened: {string.Join(", ", Application.urls_opened)}{(Application.is_quit ? "; quit" : "")}\n");
        text.Append($"ads: started with {HeyzapAds.publisher_id ?? "-"}, interstitials shown {HZInterstitialAd.shown.Count}");
        return text.ToString();
    }

    private static string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Runs one command line and returns what it prints.
    /// </summary>
    public string Run(string line)
    {
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string scene = Application.loadedLevelName;
        bool done = true;
        switch (word.Length == 0 || word[0].StartsWith("#") ? "" : word[0])
        {
            case "": return "";
            case "click": done = Click(word[1]); break;
            case "key": Key(word[1]); break;
            case "slider": done = Slider(word[1], N(word[2])); break;
            case "frames": Frames((int)N(word[1])); break;
            case "move": Move(N(word[1]), N(word[2])); break;
            case "ground": Ground(word[1] == "on"); break;
            case "hit": done = Hit(word[1], N(word[2]), word.Length > 3 ? word[3] : "body", word.Length > 4 ? (int)N(word[4]) : 1); break;
            case "enter": done = Enter(word[1]); break;
            case "clips": Clips(); break;
            case "show": return Show();
            default: return "unknown command: " + line;
        }
        return (done ? "" : "nothing to " + line + "\n") + (scene != Application.loadedLevelName ? "scene " + Application.loadedLevelName + "\n" : "");
    }

    private static float N(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
