using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh in the menu, with a save file of its own.
/// </summary>
public abstract class GameTest
{
    protected readonly string path = Path.GetTempFileName();
    protected readonly Game game;

    protected GameTest()
    {
        game = new Game(path);
    }
}
