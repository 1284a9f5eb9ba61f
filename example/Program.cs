/*
 * Drives the built scene from text commands read from standard input, one per line. Main loads the
 * scene and steps one frame. Each command line then goes through Run, which either steps frames
 * directly, or sends input or a click and steps one frame after it. Click finds a scene component
 * by its type or object name, then presses a Button held in one of its fields or calls a public
 * method by reflection. Malformed commands print the help line, and exceptions thrown inside
 * invoked methods are logged. The loop ends on quit or at end of input.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game as Unity would: loads the scene, then plays 60 frames a second of game time on typed commands.
/// </summary>
public static class Program
{
    const string Help = "commands: wait S | click Component.member [arg] | key KeyCode | touch X Y | move X Y | release | show | quit";

    public static void Main(string[] args)
    {
        // Debug mode is on only when "--debug" is among the arguments.
        Debug.isDebugBuild = args.Contains("--debug");
        GameScene.Load();
        // One frame is stepped before the first command is read.
        Engine.Step();
        string line;
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with "#" are skipped.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Run(words);
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps the called method's exception, so the inner exception is the one
                // logged.
                Debug.LogError(e.InnerException);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Bad numbers, a missing word, an unknown key name or an unknown command show the
                // help line, and the loop goes on.
                Console.WriteLine("? " + line + "\n" + Help);
            }
        }
        // If input ends without a quit, the application is quit here.
        if (!Engine.HasQuit) Application.Quit();
    }

    static void Run(string[] w)
    {
        switch (w[0])
        {
            case "wait":
                // Seconds become frames at 60 per second, rounded. "wait 1.5" steps 90 frames and
                // "wait 0.01" steps 1. A zero or negative time steps none, and the loop stops
                // early once the game has quit.
                for (int i = (int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) * 60); i > 0 && !Engine.HasQuit; i--) Engine.Step();
                break;
            case "click": Click(w[1], w.Length > 2 ? w[2] : null); break;
            case "key": Engine.Key(Enum.Parse<KeyCode>(w[1])); Engine.Step(); break;
            case "touch": Engine.Touch(Number(w[1]), Number(w[2])); Engine.Step(); break;
            case "move": Engine.Move(Number(w[1]), Number(w[2])); Engine.Step(); break;
            case "release": Engine.Release(); Engine.Step(); break;
            case "show":
                // Lists only Text components that are active and enabled and have text.
                foreach (var text in Engine.SceneComponents().OfType<Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
                    Console.WriteLine("[" + text.name + "] " + text.text);
                break;
            case "quit": Application.Quit(); break;
            // An unknown command falls through to the help message in Main.
            default: throw new FormatException();
        }
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// A scene button: a Button field's onClick (while the button is shown and interactable), or a public method
    /// that a button is wired to.
    /// </summary>
    static void Click(string target, string arg)
    {
        // Without a dot, name[1] throws IndexOutOfRangeException, which shows the help line.
        var name = target.Split('.');
        // Takes the first component whose type name or object name matches and that has a public
        // field or any method with the member name.
        var component = Engine.SceneComponents().FirstOrDefault(c => (c.GetType().Name == name[0] || c.name == name[0])
            && (c.GetType().GetField(name[1]) != null || c.GetType().GetMethods().Any(m => m.Name == name[1]))) ?? throw new ArgumentException("no " + target);
        var field = component.GetType().GetField(name[1])?.GetValue(component);
        // A field can supply the Button directly, through a GameObject, or through another
        // component on the same object.
        var button = (field as Button) ?? (field as GameObject)?.GetComponent<Button>() ?? (field as Component)?.GetComponent<Button>();
        if (button != null)
        {
            // A hidden or non-interactable button is not pressed, as in play.
            if (button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
            else Console.WriteLine("(" + target + " is not available)");
            return;
        }
        // Picks the first public instance method with that name that needs at most one argument.
        var method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .First(m => m.Name == name[1] && m.GetParameters().Length <= 1 + m.GetParameters().Count(p => p.IsOptional));
        var parameters = method.GetParameters();
        // Only the first parameter takes the typed argument: enum names are parsed and other types
        // are converted with the invariant culture. Every other parameter gets its default. For
        // example, "click ItemShop.Buy magnet" calls Buy("magnet").
        method.Invoke(component, parameters.Select((p, i) => i == 0 && arg != null
            ? (p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, arg) : Convert.ChangeType(arg, p.ParameterType, CultureInfo.InvariantCulture))
            : p.DefaultValue).ToArray());
    }
}
