using UnityEngine;
using Xunit;

public class PrefsTests : GameTest
{
    [Fact]
    public void FirstStartWritesTheDefaults()
    {
        Assert.Equal(0.5f, PlayerPrefs.GetFloat(Constants.Keys.MUSIC));
    }
}
