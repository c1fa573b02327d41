/*
 * Restyles Unity UI controls in every scene at runtime. On start it reads an optional config node,
 * and when the theme is enabled it starts a coroutine that waits briefly and then repeatedly scans
 * all live Selectable objects. Each control is recolored once per theme revision, which is tracked
 * by a RuntimeThemeState component added to its GameObject, so later scans skip it until the
 * revision constant changes. Controls under any object whose name starts with "KUIO_" are left
 * alone. Buttons may also get a flat panel background and light labels, and toggles get an accent
 * check color.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace KerbalUI
{
    [KSPAddon(KSPAddon.Startup.EveryScene, false)]
    public sealed class RuntimeTheme : MonoBehaviour
    {
        /// <summary>
        /// Style compares each marker's revision with this value, so raising it makes every marked
        /// control eligible for restyling on the next scan.
        /// </summary>
        private const int ThemeRevision = 3;

        /// <summary>
        /// Both start false, so unless the config file sets enabled to true, Start disables the
        /// component and no scan ever runs.
        /// </summary>
        private bool themeEnabled, debugLogging;
        private bool styleText = true;
        /// <summary>
        /// Seconds between scans. A configured value is clamped to the range 0.5 to 10.
        /// </summary>
        private float scanInterval = 1.5f;
        /// <summary>
        /// Only grows inside the debug log expression, so it stays zero while logging is off.
        /// </summary>
        private int styledCount;

        private static readonly Color Hover = new Color(0.93f, 0.94f, 0.97f, 1f);
        private static readonly Color Pressed = new Color(0.27f, 0.28f, 0.65f, 1f);
        private static readonly Color Selected = new Color(0.40f, 0.39f, 0.84f, 1f);
        private static readonly Color Disabled = new Color(0.47f, 0.48f, 0.51f, 0.46f);
        private static readonly Color Panel = new Color(0.07f, 0.075f, 0.09f, 0.96f);
        private static readonly Color TextColor = new Color(0.94f, 0.95f, 0.97f, 1f);
        private static readonly Color Active = new Color(0f, 0.91f, 0.35f, 1f);

        private void Start()
        {
            // This has to run before the enabled check, because only the config can switch the
            // theme on.
            LoadConfig();
            if (!themeEnabled)
            {
                enabled = false;
                return;
            }

            StartCoroutine(ThemeLoop());
        }

        private IEnumerator ThemeLoop()
        {
            yield return new WaitForSeconds(0.35f);
            while (true)
            {
                ApplyToLiveControls();
                // scanInterval is read again on every pass, but it is only set by LoadConfig
                // before the loop starts.
                yield return new WaitForSeconds(scanInterval);
            }
        }

        private void LoadConfig()
        {
            try
            {
                var path = Path.Combine(KSPUtil.ApplicationRootPath, "GameData/KerbalUI/RuntimeTheme.cfg");
                if (!File.Exists(path))
                    return;

                var root = ConfigNode.Load(path);
                var node = root == null ? null : root.GetNode("KERBAL_UI_RUNTIME");
                if (node == null)
                    return;

                bool parsed;
                // A missing key yields a null value, TryParse then fails, and the field keeps its
                // default.
                if (bool.TryParse(node.GetValue("enabled"), out parsed))
                    themeEnabled = parsed;
                if (bool.TryParse(node.GetValue("styleButtonText"), out parsed))
                    styleText = parsed;
                if (bool.TryParse(node.GetValue("debugLogging"), out parsed))
                    debugLogging = parsed;

                float parsedFloat;
                // Invariant culture makes "1.5" parse the same in any locale. For example, 0.2
                // becomes 0.5 and 30 becomes 10.
                if (float.TryParse(node.GetValue("scanInterval"), NumberStyles.Float, CultureInfo.InvariantCulture, out parsedFloat))
                    scanInterval = Mathf.Clamp(parsedFloat, 0.5f, 10f);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[Kerbal UI] RuntimeTheme.cfg could not be read: " + ex.Message);
            }
        }

        private void ApplyToLiveControls()
        {
            try
            {
                // Returns active objects in loaded scenes, so a control that is created or
                // activated later is picked up on a later pass.
                var selectables = UnityEngine.Object.FindObjectsOfType<Selectable>();
                var changed = 0;
                for (var i = 0; i < selectables.Length; i++)
                    if (Style(selectables[i], styleText))
                        changed++;

                if (debugLogging && changed > 0)
                    UnityEngine.Debug.Log("[Kerbal UI] Styled " + changed + " newly created controls (scene total " + (styledCount += changed) + ").");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[Kerbal UI] control styling pass failed: " + ex.Message);
            }
        }

        private static bool Style(Selectable selectable, bool styleButtonText)
        {
            if (selectable == null || selectable.gameObject == null)
                return false;

            // This runs before the marker is added, so excluded controls never receive a
            // RuntimeThemeState.
            if (IsKUIOverhaulObject(selectable.transform))
                return false;

            var state = selectable.gameObject.GetComponent<RuntimeThemeState>();
            // Without this check, every pass would restyle every control again.
            if (state != null && state.revision == ThemeRevision)
                return false;

            if (state == null)
                state = selectable.gameObject.AddComponent<RuntimeThemeState>();
            state.revision = ThemeRevision;

            // Only color-tint transitions use the ColorBlock. Sprite-swap and animation
            // transitions keep their own visuals. A white normalColor shows the target graphic in
            // its own color.
            if (selectable.transition == Selectable.Transition.ColorTint)
            {
                var colors = selectable.colors;
                colors.normalColor = Color.white;
                colors.highlightedColor = Hover;
                colors.pressedColor = Pressed;
                colors.selectedColor = Selected;
                colors.disabledColor = Disabled;
                colors.colorMultiplier = 1f;
                colors.fadeDuration = 0.075f;
                selectable.colors = colors;
            }

            var button = selectable as Button;
            if (button != null)
            {
                var image = button.targetGraphic as Image;
                // The panel color applies only to plain backgrounds: no sprite, and alpha above
                // 0.05, so transparent hit areas stay invisible.
                if (image != null && image.sprite == null && image.color.a > 0.05f)
                    image.color = Panel;

                StyleLabels(button.transform, styleButtonText);
            }

            var toggle = selectable as Toggle;
            if (toggle != null && toggle.graphic != null)
                toggle.graphic.color = Active;

            return true;
        }

        private static void StyleLabels(Transform root, bool styleButtonText)
        {
            if (!styleButtonText)
                return;

            // The true argument includes inactive children, so hidden labels are styled too.
            var texts = root.GetComponentsInChildren<Text>(true);
            for (var i = 0; i < texts.Length; i++)
                if (IsNeutral(texts[i].color))
                    texts[i].color = TextColor;

            var tmps = root.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (var i = 0; i < tmps.Length; i++)
                if (IsNeutral(tmps[i].color))
                    tmps[i].color = TextColor;
        }

        /// <summary>
        /// Treats opaque-enough greys as neutral. For example, (0.2, 0.2, 0.25, 1) gives a spread
        /// of 0.05, below 0.16, so it is neutral. (1, 0.5, 0.2, 1) gives a spread of 0.8, so it is
        /// not, and colored text keeps its color.
        /// </summary>
        private static bool IsNeutral(Color color)
        {
            var max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            var min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
            return color.a > 0.45f && max - min < 0.16f;
        }

        private static bool IsKUIOverhaulObject(Transform transform)
        {
            // Checks the control's own object first and then each ancestor up to the root.
            for (var current = transform; current != null; current = current.parent)
            {
                var name = current.gameObject.name;
                if (!string.IsNullOrEmpty(name) && name.StartsWith("KUIO_", StringComparison.Ordinal))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Marker added to each styled control's GameObject. It records the ThemeRevision that was last
    /// applied to that control.
    /// </summary>
    public sealed class RuntimeThemeState : MonoBehaviour
    {
        public int revision;
    }
}
