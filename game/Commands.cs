/*
 * Turns one typed line into an action on the running scene. Wait runs whole engine frames. The
 * input commands pass a click, keys, an action or an axis value to Engine, and most of them then
 * run frames so the scripts read that input. The screen and world commands print reports built
 * from what the last frame drew and from the island's object tree. A line that no case accepts,
 * including a known word with the wrong arguments, gets the help text back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// The typed commands that stand in for the player's hands and eyes: each runs frames of the engine
/// or prints what the last frame showed.
/// </summary>
public class Commands
{
    /// <summary>
    /// Program prints this at start, and Run returns it for any line that no case accepts.
    /// </summary>
    public const string Help =
        "wait S | screen | world | click TEXT | click X Y | key K[+K...] | hold ACTION S | axis NAME V [S] | aim X Z [H]";

    readonly Scene scene;

    public Commands(Scene scene)
    {
        this.scene = scene;
    }

    /// <summary>
    /// Parsing with the invariant culture makes "0.5" read the same under every system locale. A
    /// comma decimal such as "0,5" fails, and the command then falls through to Help.
    /// </summary>
    static bool Number(string s, out float value)
    {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Prints at most two decimals with no trailing zeros: 3.14159 prints 3.14 and 2.0 prints 2.
    /// </summary>
    static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }

    public void Wait(float seconds)
    {
        // Rounds to whole frames: 1 second at a step of 1/60 runs 60 steps, and 0.01 seconds (0.6
        // of a frame) runs 1. A request under half a frame, zero or negative runs none. The loop
        // stops early once the game has asked to quit.
        for (int i = Mathf.RoundToInt(seconds / Engine.FrameStep); i > 0 && !Engine.quitRequested; i--)
            Engine.Step();
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public string Run(string line)
    {
        // Removing empty entries makes runs of spaces count as one separator. Tabs are not
        // separators.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        // The words after the command, rejoined with single spaces, serve as a button label or a
        // name.
        string rest = string.Join(" ", words.Skip(1));
        float a, b, c;
        // Cases are tried in order and their when clauses choose between them. A click with two
        // numbers is a screen point, and any other click names a button. An axis with two trailing
        // numbers is set and then reset, while one with a single number stays set.
        switch (words[0])
        {
            case "wait" when words.Length == 2 && Number(words[1], out a):
                Wait(a);
                return "";
            case "screen":
                return Screen();
            case "world":
                return World();
            // "click 100 200" clicks that point, but "click 100" falls to the next case and looks
            // for a button labelled "100".
            case "click" when words.Length == 3 && Number(words[1], out a) && Number(words[2], out b):
                Engine.Click(new Vector2(a, b));
                // One frame step lets the scripts read the click during a frame.
                Wait(Engine.FrameStep);
                return "";
            case "click" when words.Length > 1:
                // Takes the first drawn button whose trimmed text equals the label exactly, case
                // included. GUI.drawn holds the last frame's drawing, so a button can only be
                // found after a frame has run.
                GuiItem button = GUI.drawn.FirstOrDefault(d => d.kind == "button" && d.text != null && d.text.Trim() == rest);
                if (button == null)
                    return "no button \"" + rest + "\" on screen\n";
                Engine.Click(button.rect.center);
                Wait(Engine.FrameStep);
                return "";
            case "key" when words.Length == 2:
                // Key names parse without regard to case, and all the keys of "LeftShift+A" are
                // pressed in one call.
                string[] names = words[1].Split('+');
                KeyCode[] keys = new KeyCode[names.Length];
                for (int i = 0; i < keys.Length; i++)
                    if (!Enum.TryParse(names[i], true, out keys[i]))
                        return "no key " + names[i] + "\n";
                Engine.PressKeys(keys);
                Wait(Engine.FrameStep);
                return "";
            // The last word gives the seconds, and every word between it and the command makes up
            // the action. For [hold, Fire, 1, 2] that is "Fire 1" held for 2 seconds.
            case "hold" when words.Length > 2 && Number(words[^1], out a):
                string action = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                Engine.SetAction(action, true);
                Wait(a);
                // Releases the action after the wait, even when a quit request cut the wait short.
                Engine.SetAction(action, false);
                return "";
            // For "axis Mouse X 0.5 2", b is the value 0.5, a is 2 seconds, and the name is "Mouse
            // X". The axis goes back to 0 afterwards.
            case "axis" when words.Length > 3 && Number(words[^1], out a) && Number(words[^2], out b):
                string axisName = string.Join(" ", words.Skip(1).Take(words.Length - 3));
                Engine.SetAxis(axisName, b);
                Wait(a);
                Engine.SetAxis(axisName, 0f);
                return "";
            // This case runs no frame, so the value stays until another command changes it. "axis
            // Mouse X 0.5" lands here because "X" is not a number.
            case "axis" when words.Length > 2 && Number(words[^1], out a):
                Engine.SetAxis(string.Join(" ", words.Skip(1).Take(words.Length - 2)), a);
                return "";
            case "aim" when words.Length >= 3 && Number(words[1], out a) && Number(words[2], out b):
                // The height offset is 0 when it is missing or does not parse.
                if (words.Length < 4 || !Number(words[3], out c))
                    c = 0f;
                // "aim 3 4" casts from the island's position plus (3.5, 100, 4.5), so the ray
                // starts 100 units above that point.
                Vector3 top = isleOffset() + new Vector3(a + 0.5f, 100f, b + 0.5f);
                // Only layer 8, which Scene gives World, is tested. The ray reaches 200 units
                // down, which is 100 below the island's height.
                Physics.Raycast(top, Vector3.down, out RaycastHit ground, 200f, 1 << 8);
                // Aims at a point c units above the ground hit. The view turns at once, with no
                // frame run.
                scene.controller.LookAt(ground.point + Vector3.up * c);
                return "";
        }
        return Help + "\n";
    }

    Vector3 isleOffset() { return scene.isle.transform.position; }

    // What the last frame drew; runs of one texture at one size are counted, not repeated.
    string Screen()
    {
        var sb = new StringBuilder();
        GuiItem prev = null;
        int run = 0;
        // A null is added at the end to flush the last item. Each item is written only when the
        // next one differs, so without the null the final entry would never be printed.
        foreach (GuiItem d in GUI.drawn.Concat(new GuiItem[] { null }))
        {
            // Two items merge only when both are textures with the same name, width and alpha.
            // Height and position may differ, and the printed rect belongs to the first item of
            // the run.
            if (prev != null && d != null && d.kind == "texture" && prev.kind == "texture" && d.text == prev.text
                && Mathf.Approximately(d.rect.width, prev.rect.width) && Mathf.Approximately(d.alpha, prev.alpha))
            {
                run++;
                continue;
            }
            if (prev != null)
            {
                Rect r = prev.rect;
                sb.Append(prev.kind).Append(' ');
                // A texture prints its name bare, while any other kind prints its text in quotes.
                sb.Append(prev.kind == "texture" ? prev.text : "\"" + prev.text + "\"");
                if (run > 1)
                    sb.Append(" x").Append(run);
                sb.Append(" at ").Append(F(r.x)).Append(',').Append(F(r.y)).Append(' ').Append(F(r.width)).Append('x').Append(F(r.height));
                sb.Append(" alpha ").Append(F(prev.alpha)).Append('\n');
            }
            prev = d;
            run = 1;
        }
        // Roots skips templates. Hierarchy skips inactive objects, and text at alpha 0.01 or below
        // is left out.
        foreach (GameObject go in Engine.Roots())
            foreach (GameObject child in Engine.Hierarchy(go))
            {
                TextMeshPro text = child.GetComponent<TextMeshPro>();
                if (text != null && !string.IsNullOrEmpty(text.text) && text.color.a > 0.01f)
                    sb.Append("3d text \"").Append(text.text).Append("\" alpha ").Append(F(text.color.a)).Append('\n');
            }
        return sb.ToString();
    }

    // The live objects under World with their positions, as a camera would show them.
    string World()
    {
        var sb = new StringBuilder();
        GameObject world = scene.isle.gameObject;
        foreach (GameObject go in Engine.Hierarchy(world))
        {
            Vector3 p = go.transform.position;
            // Every child is indented by two spaces, whatever its depth.
            sb.Append(go == world ? "" : "  ").Append(go.name).Append(" (").Append(F(p.x)).Append(", ").Append(F(p.y)).Append(", ").Append(F(p.z)).Append(')');
            if (go == world)
                sb.Append(" terrain ").Append(go.GetComponent<MeshFilter>().mesh.name);
            Animator animator = go.GetComponent<Animator>();
            // Reads the normalized time of the current state on layer 0.
            if (animator != null)
                sb.Append(" growth ").Append(F(animator.GetCurrentAnimatorStateInfo(0).normalizedTime));
            sb.Append('\n');
        }
        // The eye is the picker's transform, the Head object placed 1.8 units above Player.
        Vector3 eye = scene.picker.transform.position;
        sb.Append("player eye (").Append(F(eye.x)).Append(", ").Append(F(eye.y)).Append(", ").Append(F(eye.z)).Append(")\n");
        return sb.ToString();
    }
}
