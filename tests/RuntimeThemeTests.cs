/*
 * Xunit tests that run the runtime theme in the stub scene. Each test writes its settings into a
 * fresh temporary game root, resets the scene, adds the theme, builds controls, and advances the
 * stub clock with Scene.Run before checking colours. The timings show that the first scan lands
 * between 0.3 and 0.4 seconds and that later controls wait for a following scan. An unstyled
 * control is recognised by its all-zero ColorBlock and white target graphic, the values the stubs
 * start with.
 */
using System;
using System.IO;
using KerbalUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuntimeThemeTests
{
    /// <summary>
    /// Grey is a label colour the theme is expected to replace, and Red one it is expected to keep.
    /// </summary>
    private static readonly Color Grey = new Color(0.2f, 0.25f, 0.3f, 1f);
    private static readonly Color Red = new Color(0.9f, 0.2f, 0.2f, 1f);
    /// <summary>
    /// The background the theme gives a styled button's target graphic.
    /// </summary>
    private static readonly Color Panel = new Color(0.07f, 0.075f, 0.09f, 0.96f);

    [Fact]
    public void FirstScanThemesButtonsLabelsAndToggles()
    {
        StartTheme("enabled = true");
        var button = NewButton(null);
        var grey = Label<Text>(button, Grey);
        var greyTmp = Label<TMP_Text>(button, Grey);
        var red = Label<Text>(button, Red);
        var toggle = new GameObject("Toggle").AddComponent<Toggle>();
        toggle.graphic = new GameObject("Checkmark").AddComponent<Image>();
        Scene.Run(0.3f);
        // After 30 frames the first scan has not run yet.
        Assert.Equal(Color.white, button.targetGraphic.color);

        Scene.Run(0.1f);
        Assert.Equal(new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.93f, 0.94f, 0.97f, 1f), pressedColor = new Color(0.27f, 0.28f, 0.65f, 1f), selectedColor = new Color(0.40f, 0.39f, 0.84f, 1f), disabledColor = new Color(0.47f, 0.48f, 0.51f, 0.46f), colorMultiplier = 1f, fadeDuration = 0.075f }, button.colors);
        Assert.Equal(Panel, button.targetGraphic.color);
        Assert.Equal(new Color(0.94f, 0.95f, 0.97f, 1f), grey.color);
        // TextMesh Pro labels get the same colour as Text labels.
        Assert.Equal(grey.color, greyTmp.color);
        Assert.Equal(Red, red.color);
        Assert.Equal(new Color(0f, 0.91f, 0.35f, 1f), toggle.graphic.color);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("enabled = false")]
    public void WithoutEnabledTheAddonDisablesItselfAndStylesNothing(string settings)
    {
        var theme = StartTheme(settings);
        var button = NewButton(null);
        Scene.Run(2f);
        Assert.False(theme.enabled);
        Assert.Equal(default(ColorBlock), button.colors);
    }

    [Fact]
    public void LeavesOwnSpriteTransparentAndNonTintControlsAlone()
    {
        StartTheme("enabled = true");
        // The theme's own button sits two levels below KUIO_Panel, with Row in between, and must
        // still be left alone.
        var row = new GameObject("Row").transform;
        row.parent = new GameObject("KUIO_Panel").transform;
        var own = NewButton(row);
        var sprite = NewButton(null);
        ((Image)sprite.targetGraphic).sprite = new Sprite();
        var clear = NewButton(null);
        clear.targetGraphic.color = new Color(1f, 1f, 1f, 0.05f);
        var swap = NewButton(null);
        // SpriteSwap buttons keep their colour block but still get the panel background.
        swap.transition = Selectable.Transition.SpriteSwap;
        Scene.Run(0.4f);
        Assert.Equal(default(ColorBlock), own.colors);
        Assert.Equal(Color.white, sprite.targetGraphic.color);
        Assert.Equal(0.05f, clear.targetGraphic.color.a);
        Assert.Equal(default(ColorBlock), swap.colors);
        Assert.Equal(Panel, swap.targetGraphic.color);
    }

    [Fact]
    public void StyleButtonTextFalseKeepsLabels()
    {
        StartTheme("enabled = true\nstyleButtonText = false");
        var button = NewButton(null);
        var grey = Label<Text>(button, Grey);
        Scene.Run(0.4f);
        Assert.Equal(Panel, button.targetGraphic.color);
        Assert.Equal(Grey, grey.color);
    }

    [Fact]
    public void StylesEachControlOnceAndLaterControlsByTheClampedInterval()
    {
        // The requested 0.1 s interval is not used as is: a control made at 0.4 s is first styled
        // by a scan between 0.81 and 0.95 s.
        StartTheme("enabled = true\nscanInterval = 0.1");
        var first = NewButton(null);
        Scene.Run(0.4f);
        // Recoloured after its styling and expected to stay Red, so a later scan must skip it.
        first.targetGraphic.color = Red;
        var later = NewButton(null);
        Scene.Run(0.4f);
        Assert.Equal(Color.white, later.targetGraphic.color);
        Scene.Run(0.15f);
        Assert.Equal(Panel, later.targetGraphic.color);
        Assert.Equal(Red, first.targetGraphic.color);
    }

    [Fact]
    public void DebugLoggingCountsEachScanAndTheSceneTotal()
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        // With scanInterval = 1, the first scan styles the two early buttons and the next, within
        // 2 s, styles only the third, while the scene total keeps counting.
        StartTheme("enabled = true\ndebugLogging = true\nscanInterval = 1");
        NewButton(null);
        NewButton(null);
        Scene.Run(0.4f);
        NewButton(null);
        Scene.Run(2f);
        Console.SetOut(console);
        Assert.Equal("[Kerbal UI] Styled 2 newly created controls (scene total 2).\n[Kerbal UI] Styled 1 newly created controls (scene total 3).\n", log.ToString());
    }

    private static RuntimeTheme StartTheme(string settings)
    {
        // A new temporary root for each test keeps one test's settings file from being read by
        // another.
        KSPUtil.ApplicationRootPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var folder = Directory.CreateDirectory(Path.Combine(KSPUtil.ApplicationRootPath, "GameData/KerbalUI")).FullName;
        // A null value writes no settings file at all, which covers the case of a missing file.
        if (settings != null)
            File.WriteAllText(Path.Combine(folder, "RuntimeTheme.cfg"), "KERBAL_UI_RUNTIME\n{\n" + settings + "\n}\n");
        // Must run before the theme's GameObject is made, or clearing the scene would drop it.
        Scene.Begin();
        return new GameObject("RuntimeTheme").AddComponent<RuntimeTheme>();
    }

    private static Button NewButton(Transform parent)
    {
        var button = new GameObject("Button").AddComponent<Button>();
        button.transform.parent = parent;
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        return button;
    }

    private static T Label<T>(Button button, Color color) where T : Graphic
    {
        var label = new GameObject("Label").AddComponent<T>();
        label.transform.parent = button.transform;
        label.color = color;
        return label;
    }
}
