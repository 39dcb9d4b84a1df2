using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh in the menu through the example, with a save file of its own;
/// the engine's state is static, so the tests run one at a time.
/// </summary>
public abstract class GameTest : System.IDisposable
{
    protected readonly string path = Path.GetTempFileName();
    protected Game game;

    protected GameTest()
    {
        game = new Game(path);
    }

    public void Dispose() => File.Delete(path);

    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            string output = game.Run(line);
            Assert.False(output.StartsWith("nothing") || output.StartsWith("unknown"), output);
        }
    }

    /// <summary>
    /// Saved progress as a new start of the game reads it.
    /// </summary>
    protected void Progress(params (string key, object value)[] values)
    {
        foreach (var (key, value) in values)
        {
            if (value is float f)
            {
                PlayerPrefs.SetFloat(key, f);
            }
            else
            {
                PlayerPrefs.SetInt(key, (int)value);
            }
        }
        PlayerPrefs.Save();
        game = new Game(path);
    }

    protected void Race() => Run("click OnClickMainPlay", "click OnClickGarageGo", "frames 1");

    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    protected static int Count<T>() where T : Component => Scene.Objects().Count(o => o.GetComponent<T>() != null);

    protected static bool Shown(Component c) => c.gameObject.activeInHierarchy;

    protected static ManagerMenuMain Menu => Find<ManagerMenuMain>();

    protected static ManagerMenuGame MenuGame => Find<ManagerMenuGame>();

    protected static UnitAuto Car => Find<UnitAuto>();

    protected static float Needle => Find<MenuFuel>().image_needle.rectTransform.anchoredPosition.x;

    protected static string Health => Find<MenuHealth>().text_health.text;
}
