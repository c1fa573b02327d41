/*
 * Builds a small scene of buttons, labels and a toggle, then attaches every add-on in the theme's
 * assembly that is marked to start in every scene. It runs the stub frame loop for three seconds
 * and prints each control's pressed colour and each graphic's colour, so the theme's effect can be
 * read off the console.
 */
using System;
using System.Reflection;
using KerbalUI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // Clears the scene lists first, since every GameObject created afterwards joins them.
            Scene.Begin();
            var plain = NewButton("Plain", null);
            foreach (var color in new[] { new Color(0.2f, 0.25f, 0.3f, 1f), new Color(0.9f, 0.2f, 0.2f, 1f) })
            {
                var label = new GameObject("Label").AddComponent<Text>();
                label.transform.parent = plain.transform;
                label.color = color;
            }
            ((Image)NewButton("Sprite", null).targetGraphic).sprite = new Sprite();
            new GameObject("Toggle").AddComponent<Toggle>().graphic = new GameObject("Checkmark").AddComponent<Image>();
            NewButton("KUIO_Panel button", new GameObject("KUIO_Panel").transform);

            // Types without the attribute give null, so the ?. comparison skips them.
            foreach (var type in typeof(RuntimeTheme).Assembly.GetTypes())
                if (type.GetCustomAttribute<KSPAddon>()?.startup == KSPAddon.Startup.EveryScene)
                    new GameObject(type.Name).AddComponent(type);
            // Three seconds is 300 stub frames, well past the 0.4 seconds by which the tests see
            // the first scan done.
            Scene.Run(3f);

            foreach (var control in UnityEngine.Object.FindObjectsOfType<Selectable>())
                Console.WriteLine(control.name + ": pressed " + control.colors.pressedColor);
            foreach (var graphic in UnityEngine.Object.FindObjectsOfType<Graphic>())
                Console.WriteLine(graphic.name + " " + graphic.GetType().Name + ": " + graphic.color);
        }

        private static Button NewButton(string name, Transform parent)
        {
            var button = new GameObject(name).AddComponent<Button>();
            button.transform.parent = parent;
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            return button;
        }
    }
}
