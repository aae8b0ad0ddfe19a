using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>The typed commands: what a user does with the app, one a line.</summary>
    public sealed class Commands
    {
        public const string Help = "tap <object|x y>, drag <object|x y> <dx> <dy>, drag2 <object|x y> <dx> <dy>, pinch <object|x y> <from> <to>, " +
            "point <x> <y>, type <field> <text>, choose <dropdown> <index>, key <KeyCode> [seconds], scroll <dy>, send <object> <method> [argument], wait <seconds>, frames <n>, show, quit";
        readonly TextWriter m_out;
        public Commands(TextWriter output) { m_out = output; }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Run(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return;
            try { Execute(w, line.Trim()); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) { m_out.WriteLine("? " + e.Message); }
        }

        void Execute(string[] w, string line)
        {
            switch (w[0])
            {
                case "tap":
                    InputSimulation.Tap(Point(w, 1, out _));
                    Settle();
                    break;
                case "drag":
                case "drag2":
                    {
                        // A finger (two fingers side by side for drag2) moves by dx, dy in ten steps.
                        Vector2 from = Point(w, 1, out int next), by = new Vector2(F(w[next]), F(w[next + 1]));
                        Vector2[] fingers = w[0] == "drag" ? new[] { from } : new[] { from - new Vector2(40f, 0f), from + new Vector2(40f, 0f) };
                        Touches(fingers, fingers.Select(f => f + by).ToArray());
                        break;
                    }
                case "pinch":
                    {
                        // Two fingers on a horizontal line through the point, from one distance apart to another.
                        Vector2 c = Point(w, 1, out int next), half = new Vector2(0.5f, 0f);
                        float a = F(w[next]), b = F(w[next + 1]);
                        Touches(new[] { c - half * a, c + half * a }, new[] { c - half * b, c + half * b });
                        break;
                    }
                case "point":
                    InputSimulation.SetMousePosition(Point(w, 1, out _));
                    Settle();
                    break;
                case "type":
                    {
                        var field = Find(w[1]).GetComponent<InputField>() ?? throw new ArgumentException(w[1] + " is no input field");
                        InputSimulation.Click(UIHit.ScreenCenterOf((RectTransform)field.transform));
                        Settle();
                        string text = line.Substring(line.IndexOf(w[1], line.IndexOf(' ')) + w[1].Length).TrimStart();
                        InputSimulation.TypeText(text.Replace("\\n", "\n"));
                        Settle();
                        break;
                    }
                case "choose":
                    (Find(w[1]).GetComponent<Dropdown>() ?? throw new ArgumentException(w[1] + " is no dropdown")).value = int.Parse(w[2]);
                    Settle();
                    break;
                case "key":
                    {
                        var key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                        if (w.Length > 2) { InputSimulation.PressKey(key); Engine.RunSeconds(F(w[2])); InputSimulation.ReleaseKey(key); }
                        else InputSimulation.TapKey(key);
                        Settle();
                        break;
                    }
                case "scroll":
                    InputSimulation.Scroll(new Vector2(0f, F(w[1])));
                    Settle();
                    break;
                case "send":
                    {
                        // As the host app's UnitySendMessage: the named object's method gets the rest of the line as its string.
                        // The host sends for a user that the app has let in (a stored user whose licence is in force), never before.
                        User user = PlayerPrefsDatabase.instance?.getUser();
                        if (user == null || user.isLicenseExpired()) throw new ArgumentException("the host app sends nothing before a user is logged in");
                        string[] parts = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                        Find(w[1]).SendMessage(w[2], parts.Length > 3 ? parts[3] : "");
                        Settle();
                        break;
                    }
                case "wait": Engine.RunSeconds(F(w[1])); break;
                case "frames": Engine.RunFrames(int.Parse(w[1])); break;
                case "show": m_out.Write(Show()); break;
                case "quit": Application.Quit(); break;
                default: m_out.WriteLine("? unknown command; " + Help); break;
            }
        }

        static void Settle() { Engine.RunUntil(() => !InputSimulation.Pending, 5f); Engine.RunFrames(2); }

        static void Touches(Vector2[] from, Vector2[] to)
        {
            for (int f = 0; f < from.Length; f++) InputSimulation.BeginTouch(f, from[f]);
            for (int i = 1; i <= 10; i++)
                for (int f = 0; f < from.Length; f++) InputSimulation.MoveTouch(f, Vector2.Lerp(from[f], to[f], i / 10f));
            for (int f = 0; f < from.Length; f++) InputSimulation.EndTouch(f);
            Settle();
        }

        Vector2 Point(string[] w, int i, out int next)
        {
            if (w.Length > i + 1 && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(w[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) { next = i + 2; return new Vector2(x, y); }
            next = i + 1;
            GameObject go = Find(w[i]);
            return go.transform is RectTransform rt ? UIHit.ScreenCenterOf(rt)
                : (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);
        }

        /// <summary>An active object by name or by the end of its path ("Panel/OK"); UI objects first.</summary>
        public static GameObject Find(string nameOrPath)
        {
            var all = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);
            var match = all.Where(g => Matches(g.transform, nameOrPath)).OrderBy(g => g.transform is RectTransform ? 0 : 1).FirstOrDefault();
            return match ?? throw new ArgumentException("no active object " + nameOrPath);
        }
        static bool Matches(Transform t, string path)
        {
            foreach (string part in path.Split('/').Reverse())
            {
                if (t == null || t.name != part) return false;
                t = t.parent;
            }
            return true;
        }

        /// <summary>The active screen as text: the scene, then every visible text and control of the UI.</summary>
        public static string Show()
        {
            var sb = new StringBuilder("== scene " + SceneManager.GetActiveScene().name + "\n");
            foreach (var canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.isRootCanvas && c.enabled).OrderBy(c => c.sortingOrder))
                Describe(canvas.transform, 0, sb);
            return sb.ToString();
        }

        static void Describe(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy) return;
            string what = Describe(t.gameObject);
            if (what != null) { sb.Append(' ', depth * 2).Append(t.name).Append(what).Append('\n'); depth++; }
            foreach (Transform child in t) Describe(child, depth, sb);
        }

        static string Describe(GameObject go)
        {
            if (go.GetComponent<InputField>() is InputField f) return " [input] \"" + f.text + "\"";
            if (go.GetComponent<Toggle>() is Toggle tg) return (tg.isOn ? " [x]" : " [ ]") + Caption(go);
            if (go.GetComponent<Slider>() is Slider s) return " [slider " + s.value.ToString("0.##", CultureInfo.InvariantCulture) + "]";
            if (go.GetComponent<Dropdown>() is Dropdown d) return " [dropdown " + d.value + (d.options.Count > d.value && d.value >= 0 ? " " + d.options[d.value].text : "") + "]";
            if (go.GetComponent<Button>() is Button b) return (b.interactable ? " [button]" : " [button, off]") + Caption(go);
            if (go.GetComponent<Canvas>() is Canvas c && c.isRootCanvas) return "";
            if (go.GetComponent<Text>() is Text t && t.enabled && !string.IsNullOrWhiteSpace(t.text))
                return go.GetComponentInParent<InputField>() != null || IsCaption(t) ? null : ": " + t.text.Replace("\n", " / ");
            return null;
        }

        // A button's, toggle's or dropdown's own label is shown on its line.
        static bool IsCaption(Text t) => t.transform.parent is Transform p && (p.GetComponent<Button>() != null || p.GetComponent<Toggle>() != null || p.GetComponent<Dropdown>() != null);
        static string Caption(GameObject go)
        {
            foreach (Transform child in go.transform)
                if (child.gameObject.activeInHierarchy && child.GetComponent<Text>() is Text t && !string.IsNullOrWhiteSpace(t.text)) return " \"" + t.text.Replace("\n", " / ") + "\"";
            return "";
        }
    }
}
