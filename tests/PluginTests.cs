/*
 * Each test runs the plug-in through Scene: it builds the scene with obstacle points, which also
 * loads the plug-in, then places a ghost or hovers a hive, steps frames and reads back the hover
 * text, the HUD label or the ring. The constructor creates the config folder so that a test can
 * write a config file before Build loads the plug-in. Dispose destroys the plug-in object and
 * deletes that file so the next test starts clean.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in and the stand-ins keep static state, so every test builds its own scene and unloads the plug-in.
public sealed class PluginTests : IDisposable
{
    private const string ConfigPath = "BepInEx/config/ixtavo.mods.beehiveclearance.cfg";
    private const string Surrounded = "1.5,1,0 -1.5,1,0 0,1,1.5 0,1,-1.5 1,1,1 -1,1,1 1,1,-1 -1,1,-1";

    public PluginTests() => Directory.CreateDirectory("BepInEx/config");

    public void Dispose()
    {
        Object.Destroy(Scene.Plugins);
        File.Delete(ConfigPath);
    }

    /// <summary>
    /// The empty string yields no points, so no obstacles and 100% open space.
    /// </summary>
    private static Beehive Build(string points) => Scene.Build(points.Split(' ', StringSplitOptions.RemoveEmptyEntries));

    [Fact]
    public void Loading_patches_the_hover_text_and_unloading_removes_the_patch()
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        // Console output is captured only while loading, and the finally restores it even if
        // loading throws.
        try { Build(""); } finally { Console.SetOut(console); }
        var hoverText = AccessTools.Method(typeof(Beehive), "GetHoverText");
        Assert.Contains("[Info:Beehive Clearance] Beehive Clearance loaded", log.ToString());
        Assert.DoesNotContain("unavailable", log.ToString());
        // Loading adds exactly one postfix to GetHoverText, and destroying the plug-in object must
        // remove it again.
        Assert.Single(Harmony.GetPatchInfo(hoverText).Postfixes);
        Object.Destroy(Scene.Plugins);
        Assert.Empty(Harmony.GetPatchInfo(hoverText).Postfixes);
    }

    /// <summary>
    /// The threshold shown is (1 - m_maxCover) as a percent: 0.7 gives &gt;30%, and 0 gives
    /// &gt;100%.
    /// </summary>
    [Theory]
    [InlineData("", 0.7f, "Beehive\n<color=green>Open space: 100% (needs >30%)</color>")]
    [InlineData(Surrounded, 0.7f, "Beehive\n<color=red>Open space: 0% (needs >30%)</color>")]
    [InlineData(Surrounded, 0f, "Beehive\n<color=green>Open space: 0% (needs >100%)</color>")]
    public void Hover_text_gets_the_open_space_line(string points, float maxCover, string expected)
    {
        var hive = Build(points);
        hive.m_maxCover = maxCover;
        Assert.Equal(expected, hive.GetHoverText());
        // Without a cover point the patched hover text stays the bare object name.
        hive.m_coverPoint = null;
        Assert.Equal("Beehive", hive.GetHoverText());
    }

    [Theory]
    [InlineData("", "Placement: 100% open (needs >30%); enough space", true)]
    [InlineData(Surrounded, "Placement: 0% open (needs >30%); needs more open space", false)]
    public void Placing_shows_the_status_and_a_ring_around_the_ghost(string points, string label, bool green)
    {
        var ghost = Scene.Place(Build(points));
        Scene.Frame();
        Assert.Equal(label, Scene.Label());
        Assert.Equal(green ? Color.green : Color.red, Scene.Ring().startColor);
        // The ring's first point lies 0.65 m along x and 0.12 m above the ghost.
        Assert.Equal(ghost.transform.position + new Vector3(0.65f, 0.12f, 0f), Scene.Ring().GetPosition(0));
    }

    [Fact]
    public void A_ghost_without_a_beehive_is_measured_at_the_selected_pieces_cover_point_on_the_ghost()
    {
        Scene.Place(Build(Surrounded));
        var ghost = new GameObject("Bare ghost");
        // At x = 10 the ghost is more than ray length plus obstacle radius (5 + 1) from every
        // obstacle, so no ray is blocked.
        ghost.transform.localPosition = new Vector3(10f, 0f, 0f);
        Player.m_localPlayer.m_placementGhost = ghost;
        Scene.Frame();
        Assert.Equal("Placement: 100% open (needs >30%); enough space", Scene.Label());
    }

    [Fact]
    public void A_hovered_hive_is_shown_inside_the_hover_window_only()
    {
        var hive = Build(Surrounded);
        hive.GetHoverText();
        Scene.Frame();
        Assert.Equal("Hive: 0% open (needs >30%); needs more open space", Scene.Label());
        Assert.Null(Scene.Ring());
        // The extra 0.3 s takes the hovered hive past its display window, so the label goes.
        Scene.Frame(0.3f);
        Assert.Null(Scene.Label());
    }

    [Theory]
    [InlineData("Show placement status ring = false", null)]
    [InlineData("Placement ring radius = 9", 3f)]
    public void Settings_come_from_the_config_file(string setting, float? radius)
    {
        // The file is written before Build, because the plug-in reads its settings when it is
        // loaded.
        File.WriteAllText(ConfigPath, "# settings\n[Display]\n" + setting + "\n");
        var ghost = Scene.Place(Build(""));
        Scene.Frame();
        // The first row turns the ring off, so Ring() is null; the second asks for a radius of 9
        // but expects 3.
        Assert.Equal(radius, Scene.Ring()?.GetPosition(0).x - ghost.transform.position.x);
    }
}
