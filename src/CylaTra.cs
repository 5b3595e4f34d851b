/*
 * Reports how open the space around a Valheim beehive is, both while placing one and while
 * hovering over a placed one. Awake binds two display settings and applies a Harmony postfix on
 * Beehive.GetHoverText, which appends an open-space line to the hover text and remembers the
 * hovered hive for a quarter second. Each Update picks a hive from the placement ghost, the
 * selected piece or that remembered hover, samples its cover through a method found by reflection
 * at most every 0.1 seconds, and stores a status string and a pass flag. LateUpdate shows that
 * string through HudLabel, a clone of the HUD stamina text, and a green or red ring is drawn under
 * the ghost while previewing. OnDestroy unpatches and destroys the label, ring and material.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CylaTra
{
    // Shows a text label on the HUD, styled after the stamina text.
    internal sealed class HudLabel
    {
        /// <summary>
        /// Resolved once by name; if Hud has no such field this is null and Show only ever hides
        /// the label.
        /// </summary>
        private static readonly FieldInfo StaminaText = typeof(Hud).GetField("m_staminaText");
        private GameObject label;
        private Component textComponent;
        private PropertyInfo textProperty;
        private Hud owner;
        private readonly Vector2 position;
        /// <summary>
        /// The y argument counts downward from the top-left anchor, so 170 places the label 170
        /// units below the top edge and 20 from the left.
        /// </summary>
        internal HudLabel(float y) { position = new Vector2(20f, -y); }
        internal void Show(string text)
        {
            var hud = Hud.instance;
            if (hud == null || StaminaText == null || StaminaText.GetValue(hud) == null) { Hide(); return; }
            // A different Hud instance makes the old clone stale, so it is destroyed and rebuilt
            // under the new owner.
            if (label == null || owner != hud)
            {
                if (label != null) Object.Destroy(label);
                owner = hud;
                // Use the real stamina-text object as a style template.
                var template = StaminaText.GetValue(hud) as Component;
                // Owner is already set but label stays null, so the next call tries the clone
                // again.
                if (template == null) return;
                label = Object.Instantiate(template.gameObject, hud.transform, false);
                label.name = "Ixtavo mod indicator";
                // The text component is found by the template's runtime type, and its text and
                // color are set by reflection, so no particular UI text class is assumed.
                textComponent = label.GetComponent(template.GetType());
                textProperty = textComponent?.GetType().GetProperty("text");
                if (label.transform is RectTransform rt)
                {
                    rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f); // top-left
                    rt.pivot = new Vector2(0f, 1f); rt.anchoredPosition = position;
                    rt.sizeDelta = new Vector2(310f, 32f); rt.localScale = Vector3.one;
                }
                var color = textComponent?.GetType().GetProperty("color");
                if (color != null) color.SetValue(textComponent, Color.cyan);
            }
            if (label == null || textProperty == null) return;
            label.SetActive(true); textProperty.SetValue(textComponent, text);
        }
        internal void Hide() { if (label != null) label.SetActive(false); }
        /// <summary>
        /// Clearing owner too makes a later Show rebuild the clone from scratch.
        /// </summary>
        internal void Destroy() { if (label != null) Object.Destroy(label); label = null; owner = null; }
    }
}

namespace CylaTra.BeehiveClearance
{
    [BepInPlugin("ixtavo.mods.beehiveclearance", "Beehive Clearance", "0.2.1")]
    public sealed class BeehiveClearance : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the static hover postfix and Evaluate can reach the running plugin; null after
        /// OnDestroy.
        /// </summary>
        private static BeehiveClearance instance;
        private readonly HudLabel previewLabel = new HudLabel(170f);
        private ConfigEntry<bool> showPlacementRing;
        private ConfigEntry<float> placementRingRadius;
        private static readonly FieldInfo GhostField =
            AccessTools.Field(typeof(Player), "m_placementGhost");
        private static readonly MethodInfo SelectedPieceMethod =
            AccessTools.Method(typeof(Player), "GetSelectedPiece");
        private static readonly System.Type CoverType = System.Type.GetType("Cover, assembly_utils");
        /// <summary>
        /// Needs the exact signature (Vector3, ref float, ref bool, float); if the type or method
        /// is not found this is null and every check reports unavailable.
        /// </summary>
        private static readonly MethodInfo CoverMethod = CoverType?.GetMethod(
            "GetCoverForPoint", new[] {
                typeof(Vector3), typeof(float).MakeByRefType(),
                typeof(bool).MakeByRefType(), typeof(float) });
        private Harmony harmony;
        private LineRenderer ring;
        private Material ringMaterial;
        private Beehive lastHovered;
        /// <summary>
        /// Each hover pushes this 0.25 s ahead, and until then Update keeps reporting lastHovered
        /// when no ghost hive is found.
        /// </summary>
        private float hoverUntil;
        private string status;
        private float nextSample;
        private bool preview;
        private bool hasEnoughSpace;
        /// <summary>
        /// This flag and ringWarning limit their messages to one log each per plugin instance.
        /// </summary>
        private bool loggedPrefabFallback;
        private bool ringWarning;

        private void Awake()
        {
            instance = this;
            showPlacementRing = Config.Bind("Display", "Show placement status ring", true,
                "Show a small green/red ring around the beehive ghost. Its color follows the real open-space check.");
            placementRingRadius = Config.Bind("Display", "Placement ring radius", 0.65f,
                "Visual size in meters. The open-space percentage is directional, not a fixed clearance distance.");
            harmony = new Harmony("ixtavo.mods.beehiveclearance");
            harmony.PatchAll(typeof(BeehiveClearance).Assembly);
            Logger.LogInfo(CoverMethod == null
                ? "Beehive Clearance loaded; cover calculation unavailable for this game build."
                : "Beehive Clearance loaded");
        }

        private void OnDestroy()
        {
            harmony?.UnpatchSelf();
            previewLabel.Destroy();
            if (ring != null) Object.Destroy(ring.gameObject);
            if (ringMaterial != null) Object.Destroy(ringMaterial);
            instance = null;
        }

        private static bool Evaluate(Vector3 point, out float cover)
        {
            cover = 0f;
            if (CoverMethod == null) return false;
            try
            {
                // Invoke writes ref results back into this array, so the cover fraction is read
                // from args[1] after the call; the bool in args[2] is not read.
                object[] args = { point, 0f, false, 0.5f };
                CoverMethod.Invoke(null, args); cover = (float)args[1]; return true;
            }
            catch (System.Exception exception) { instance?.Logger.LogWarning("Beehive cover check failed: " + exception.Message); return false; }
        }

        // Hovered hives use the coordinates Valheim is already using for the real check.
        internal static void Hover(Beehive hive, ref string result)
        {
            if (instance == null || hive == null) return;
            instance.lastHovered = hive; instance.hoverUntil = Time.time + 0.25f;
            if (hive.m_coverPoint == null || !Evaluate(hive.m_coverPoint.position, out float cover)) return;
            // A limit of zero or less always passes. With cover 0.3 and m_maxCover 0.5 the line
            // reads green "Open space: 70% (needs >50%)"; cover 0.6 gives red 40%.
            float limit = hive.m_maxCover; string color = limit <= 0f || cover < limit ? "green" : "red";
            result += "\n<color=" + color + ">Open space: " + Mathf.RoundToInt((1f - cover) * 100f) + "% (needs >" + Mathf.RoundToInt((1f - limit) * 100f) + "%)</color>";
        }

        private void Update()
        {
            var player = Player.m_localPlayer;
            // A null status makes LateUpdate hide the label.
            if (player == null || player.IsDead()) { status = null; HideRing(); return; }
            Beehive hive = null;
            // Reset each frame; it becomes true only when a sample point tied to the ghost is
            // found.
            preview = false;
            var ghost = GhostField?.GetValue(player) as GameObject;
            var sample = Vector3.zero;
            if (ghost != null && ghost.activeInHierarchy)
            {
                // includeInactive is true so a Beehive on an inactive child still counts.
                hive = ghost.GetComponentInChildren<Beehive>(true);
                if (hive != null && hive.m_coverPoint != null) { sample = hive.m_coverPoint.position; preview = true; }
                else
                {
                    // Reached when the ghost has no Beehive with a cover point; the selected piece
                    // supplies the hive.
                    var selected = SelectedPieceMethod?.Invoke(player, null) as Piece;
                    hive = selected != null ? selected.GetComponentInChildren<Beehive>(true) : null;
                    if (hive != null && hive.m_coverPoint != null)
                    {
                        // Use the selected hive prefab's local cover position, mapped onto the ghost.
                        Vector3 local = selected.transform.InverseTransformPoint(hive.m_coverPoint.position);
                        sample = ghost.transform.TransformPoint(local); preview = true;
                        if (!loggedPrefabFallback)
                        {
                            loggedPrefabFallback = true;
                            Logger.LogInfo("Beehive placement preview using selected piece and ghost position");
                        }
                    }
                }
            }
            if (hive == null && Time.time < hoverUntil && lastHovered != null) hive = lastHovered;
            if (hive == null || hive.m_coverPoint == null) { status = null; HideRing(); return; }
            // A hovered hive is sampled at its own cover point and gets no ring.
            if (!preview) { sample = hive.m_coverPoint.position; HideRing(); }
            // Between samples the previous status and hasEnoughSpace are kept, so the label
            // changes at most ten times a second.
            if (Time.time >= nextSample)
            {
                nextSample = Time.time + 0.1f;
                if (Evaluate(sample, out float cover))
                {
                    float limit = hive.m_maxCover;
                    hasEnoughSpace = limit <= 0f || cover < limit;
                    // With preview, cover 0.45 and limit 0.5 this yields "Placement: 55% open
                    // (needs >50%); enough space".
                    status = (preview ? "Placement: " : "Hive: ") + Mathf.RoundToInt((1f - cover) * 100f) + "% open (needs >" + Mathf.RoundToInt((1f - limit) * 100f) + "%); " + (hasEnoughSpace ? "enough space" : "needs more open space");
                }
                else status = "Hive cover check unavailable";
            }
            // preview is only true when ghost was non-null this frame; the ring is lifted 0.12 m
            // above the ghost origin.
            if (preview && showPlacementRing.Value && status != "Hive cover check unavailable")
                DrawRing(ghost.transform.position + Vector3.up * 0.12f, hasEnoughSpace);
            else HideRing();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update of the frame, so the label shows the status just
            // computed.
            if (status == null) previewLabel.Hide(); else previewLabel.Show(status);
        }

        private void DrawRing(Vector3 center, bool works)
        {
            if (ring == null)
            {
                // Layer 2 is Unity's built-in Ignore Raycast layer.
                var line = new GameObject("Beehive placement status ring"); line.layer = 2;
                ring = line.AddComponent<LineRenderer>();
                var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
                // Without a shader the object is discarded and creation is retried on the next
                // call, with the warning logged only once.
                if (shader == null) { if (!ringWarning) { ringWarning = true; Logger.LogWarning("No compatible shader found for the beehive placement ring"); } Object.Destroy(line); ring = null; return; }
                ringMaterial = new Material(shader);
                ring.material = ringMaterial;
                // Looping 48 points closes the circle without repeating the first point.
                ring.useWorldSpace = true; ring.loop = true; ring.positionCount = 48;
                ring.startWidth = ring.endWidth = 0.04f;
            }
            ring.enabled = true; ring.startColor = ring.endColor = works ? Color.green : Color.red;
            // Clamped to 0.3–3 m whatever the config holds.
            float radius = Mathf.Clamp(placementRingRadius.Value, 0.3f, 3f);
            for (int i = 0; i < ring.positionCount; i++)
            {
                // For i = 12 of 48 the angle is π/2, giving the point center + (0, 0, radius).
                float angle = i * 2f * Mathf.PI / ring.positionCount;
                ring.SetPosition(i, center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
            }
        }

        private void HideRing() { if (ring != null) ring.enabled = false; }

        [HarmonyPatch(typeof(Beehive), "GetHoverText")]
        private static class HoverPatch
        {
            /// <summary>
            /// Runs after the game builds the hover text, appending the open-space line to
            /// __result.
            /// </summary>
            private static void Postfix(Beehive __instance, ref string __result) => BeehiveClearance.Hover(__instance, ref __result);
        }
    }
}
