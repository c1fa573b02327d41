// Stand-in for the game's API: the add-on attribute, the game's root folder and its settings nodes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public sealed class KSPAddon : Attribute
{
    public enum Startup
    {
        EveryScene
    }

    public readonly Startup startup;

    /// <summary>
    /// once is dropped, unlike the game's attribute, which keeps it.
    /// </summary>
    public KSPAddon(Startup startup, bool once)
    {
        this.startup = startup;
    }
}

public static class KSPUtil
{
    public static string ApplicationRootPath = Directory.GetCurrentDirectory();
}

public sealed class ConfigNode
{
    private string name, value;
    private readonly List<ConfigNode> children = new List<ConfigNode>();

    public static ConfigNode Load(string path)
    {
        var open = new Stack<ConfigNode>();
        open.Push(new ConfigNode());
        var name = "";
        var text = string.Join("\n", File.ReadAllLines(path).Select(l => l.Split(new[] { "//" }, 2, StringSplitOptions.None)[0]));
        foreach (var raw in text.Replace("{", "\n{\n").Replace("}", "\n}\n").Split('\n'))
        {
            var line = raw.Trim();
            var equals = line.IndexOf('=');
            if (line == "{")
            {
                var child = new ConfigNode { name = name };
                open.Peek().children.Add(child);
                open.Push(child);
            }
            else if (line == "}")
            {
                if (open.Count == 1)
                    return null;
                open.Pop();
            }
            else if (equals >= 0)
                open.Peek().children.Add(new ConfigNode { name = line.Substring(0, equals).Trim(), value = line.Substring(equals + 1).Trim() });
            else if (line.Length > 0)
                name = line;
        }
        return open.Count == 1 ? open.Peek() : null;
    }

    public ConfigNode GetNode(string name) => children.FirstOrDefault(n => n.name == name && n.value == null);

    public string GetValue(string name) => children.FirstOrDefault(n => n.name == name && n.value != null)?.value;
}
