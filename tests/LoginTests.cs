using UnityEngine;
using Xunit;

public class LoginTests : GameTest
{
    public LoginTests(ServerFixture f) : base(f) { }

    [Fact]
    public void VersionMismatchShowsTheUpdatePanelAndTheToggleFollowsPlayerPrefs()
    {
        Realtime("{\"ver\": 2}");
        PlayerPrefs.SetInt("tgreme", 0);
        Run("load login");
        Wait(1);
        Assert.Contains("panels: updatepanel", Show());
        Assert.Contains("login/reme: off", Show());
    }
}
