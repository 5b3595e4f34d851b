// Does the host's part for the plug-in: a small scene, the loader's load, placing a beehive, hovering
// a built one, and unloading. Each argument is an obstacle for the cover check, as "x,y,z".
using System.Globalization;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

var prefab = Scene.Build(args);
var ghost = Scene.Place(prefab);
Scene.Frame();
var ring = Scene.Ring();
Console.WriteLine("HUD label: " + Scene.Label());
Console.WriteLine(ring == null ? "Ring: none" : "Ring: " + (ring.startColor == Color.green ? "green" : "red")
    + ", radius " + (ring.GetPosition(0).x - ghost.transform.position.x).ToString("0.00", CultureInfo.InvariantCulture) + " m");
Object.Destroy(ghost);
Player.m_localPlayer.m_placementGhost = null;
var hive = Object.Instantiate(prefab.gameObject, null, false).GetComponent<Beehive>();
Console.WriteLine("Hover text: " + hive.GetHoverText());
Scene.Frame();
Console.WriteLine("HUD label: " + Scene.Label());
Object.Destroy(Scene.Plugins);
Console.WriteLine("Hover text after unloading: " + hive.GetHoverText());

public static class Scene
{
    public static GameObject Plugins;

    // Builds the HUD, the local player, a beehive piece prefab at the origin and the obstacles at the
    // points, then loads the plug-in as the loader does. Returns the prefab's Beehive.
    public static Beehive Build(params string[] points)
    {
        Time.time = 0f;
        var hud = new GameObject("Hud").AddComponent<Hud>();
        var stamina = new GameObject("Stamina text");
        stamina.AddComponent<RectTransform>().parent = hud.transform;
        hud.m_staminaText = stamina.AddComponent<Text>();
        Hud.instance = hud;
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        var piece = new GameObject("Beehive");
        piece.AddComponent<Piece>();
        var hive = piece.AddComponent<Beehive>();
        hive.m_maxCover = 0.7f;
        hive.m_coverPoint = new GameObject("Cover point").transform;
        hive.m_coverPoint.parent = piece.transform;
        hive.m_coverPoint.localPosition = new Vector3(0f, 0.5f, 0f);
        Cover.Obstacles.Clear();
        foreach (var point in points)
        {
            var c = point.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Cover.Obstacles.Add(new Vector3(c[0], c[1], c[2]));
        }
        Plugins = new GameObject("BepInEx plug-ins");
        foreach (var type in Assembly.Load("CylaTra").GetTypes())
            if (type.GetCustomAttribute<BepInPlugin>() != null) Plugins.AddComponent(type);
        return hive;
    }

    // Selects the hive piece and gives the player a placement ghost copied from it.
    public static GameObject Place(Beehive prefab)
    {
        Player.m_localPlayer.m_selectedPiece = prefab.gameObject.GetComponent<Piece>();
        return Player.m_localPlayer.m_placementGhost = Object.Instantiate(prefab.gameObject, null, false);
    }

    public static void Frame(float seconds = 0.1f)
    {
        Time.time += seconds;
        Plugins.SendMessage("Update");
        Plugins.SendMessage("LateUpdate");
    }

    public static string Label() => GameObject.Find("Ixtavo mod indicator")?.GetComponent<Text>().text;
    public static LineRenderer Ring() => GameObject.Find("Beehive placement status ring")?.GetComponent<LineRenderer>() is { enabled: true } ring ? ring : null;
}
