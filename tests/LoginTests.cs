/*
 * Loads the login scene with text commands and checks what it shows. With realtime data of ver 2,
 * the update panel opens and the remember toggle follows PlayerPrefs. The update button's OpenURL
 * call reaches the log. The running figure's position rises in both x and y over a second.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LoginTests : GameTest
{
    public LoginTests(ServerFixture f) : base(f) { }

    [Fact]
    public void VersionMismatchShowsTheUpdatePanelAndTheToggleFollowsPlayerPrefs()
    {
        Realtime("{\"ver\": 2}");
        // A stored 0 must show the reme toggle as off.
        PlayerPrefs.SetInt("tgreme", 0);
        Run("load login");
        Wait(1);
        Assert.Contains("panels: updatepanel", Show());
        Assert.Contains("login/reme: off", Show());
    }

    [Fact]
    public void UpdateButtonOpensTheUpdatePage()
    {
        Run("load login");
        Wait(0.2);
        Run("call login openupdateurl");
        Assert.Contains("OpenURL: http://updates.example/2020/01/13/gmtrainnerbeta/", Log);
    }

    [Fact]
    public void RunningFigureMovesTowardItsTarget()
    {
        Run("load login");
        float[] a = Rungirl();
        Wait(0.5);
        float[] b = Rungirl();
        Wait(0.5);
        float[] c = Rungirl();
        // Three samples half a second apart must each grow, and the last must stay under 600 in x
        // and under 120 in y.
        Assert.True(a[0] < b[0] && b[0] < c[0] && c[0] < 600, a[0] + " " + b[0] + " " + c[0]);
        Assert.True(a[1] < b[1] && b[1] < c[1] && c[1] < 120, a[1] + " " + b[1] + " " + c[1]);
    }

    static float[] Rungirl()
    {
        Match m = Regex.Match(Show(), @"position rungirl: \(([-\d.]+), ([-\d.]+),");
        return new[] { float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value) };
    }
}
