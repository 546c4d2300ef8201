// The host's input: one command a line, as a person would act on the headset, the controllers and the
// researcher's screen. Runs on the frame-loop thread.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ExperimentSceneScripts.View;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Commands
    {
        public const string Help =
            "commands: key K[+K..] | down K | up K | mouse N | joy N | trigger | pad | click NAME | type NAME TEXT |\n" +
            "          enter NAME | exit NAME | color NAME R G B | print | quit   (K: a KeyCode name, e.g. LeftShift+S)\n";

        /// <summary>Runs one command and returns what it prints.</summary>
        public static string Execute(string line)
        {
            // Splits into at most two parts, the verb and everything after it, so "type Name hello
            // world" gives "type" and "Name hello world". A blank line gives no parts and prints
            // nothing.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }
            // The remainder is trimmed because extra spaces after the verb stay in the second
            // part.
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                // Verbs are case-insensitive: "KEY", "Key" and "key" all match.
                switch (parts[0].ToLowerInvariant())
                {
                    case "key":
                        // Modifiers are held while the last key is pressed, then all are released.
                        var keys = arg.Split('+').Select(Key).ToList();
                        keys.ForEach(k => Input.Feed(k, true));
                        Enumerable.Reverse(keys).ToList().ForEach(k => Input.Feed(k, false));
                        return "";
                    case "down":
                        Input.Feed(Key(arg), true);
                        return "";
                    case "up":
                        Input.Feed(Key(arg), false);
                        return "";
                    case "mouse":
                        // N is an offset from Mouse0, so "mouse 1" taps Mouse1. A non-number
                        // throws FormatException, which the catch turns into the message plus
                        // Help.
                        return Tap(KeyCode.Mouse0 + int.Parse(arg));
                    case "joy":
                        // Counts from Joystick1Button0 the same way, so "joy 2" taps
                        // Joystick1Button2.
                        return Tap(KeyCode.Joystick1Button0 + int.Parse(arg));
                    case "trigger":
                        // Raises trigger-unclicked on every tracked controller found. With none in
                        // the scene, nothing happens.
                        Object.FindObjectsOfType<SteamVR_TrackedController>().ToList().ForEach(c => c.RaiseTriggerUnclicked());
                        return "";
                    case "pad":
                        Object.FindObjectsOfType<SteamVR_TrackedController>().ToList().ForEach(c => c.RaisePadUnclicked());
                        return "";
                    case "click":
                        // Find and Component throw ArgumentException for a missing active object
                        // or Button, and Execute reports it.
                        Component<Button>(arg).Press();
                        return "";
                    case "type":
                        // "type Name hello world" sets field Name to "hello world". "type Name"
                        // with no text clears the field to "".
                        var nameAndText = arg.Split(' ', 2);
                        Component<InputField>(nameAndText[0]).text = nameAndText.Length > 1 ? nameAndText[1] : "";
                        return "";
                    case "enter":
                        // Every pointer-enter handler on the object gets its own fresh event, as a
                        // hover would send.
                        Find(arg).GetComponents<IPointerEnterHandler>().ToList().ForEach(h => h.OnPointerEnter(new PointerEventData()));
                        return "";
                    case "exit":
                        Find(arg).GetComponents<IPointerExitHandler>().ToList().ForEach(h => h.OnPointerExit(new PointerEventData()));
                        return "";
                    case "color":
                        var c = arg.Split(' ');
                        // R, G and B are parsed with the invariant culture, so "0.5" works in any
                        // locale. Fewer than three numbers throws IndexOutOfRangeException, which
                        // is caught.
                        Component<FlexibleColorPicker>(c[0]).color = new Color(F(c[1]), F(c[2]), F(c[3]));
                        return "";
                    case "print":
                        return PrintUi();
                    case "quit":
                        Application.Quit();
                        return "";
                    default:
                        // Any unknown verb prints the command list.
                        return Help;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                // Only these three exception types are turned into text; any other propagates to
                // the caller.
                return e.Message + "\n" + Help;
            }
        }

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Enum.Parse ignores case, so "leftshift" works. An unknown name throws ArgumentException.
        /// </summary>
        private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name.Trim(), true);

        private static string Tap(KeyCode key)
        {
            Input.Feed(key, true);
            Input.Feed(key, false);
            return "";
        }

        /// <summary>
        /// GameObject.Find sees only active objects, so a hidden one reports the same error as a
        /// missing one.
        /// </summary>
        private static GameObject Find(string name) =>
            GameObject.Find(name) ?? throw new ArgumentException($"no active object named '{name}'");

        private static T Component<T>(string name) =>
            Find(name).GetComponent<T>() ?? throw new ArgumentException($"'{name}' has no {typeof(T).Name}");

        /// <summary>What a person sees on the screen: the active canvases with their texts, buttons and images.</summary>
        public static string PrintUi()
        {
            var sb = new StringBuilder();
            // Only root canvases start a block: those with no parent, or with no Canvas from the
            // parent upward. Nested canvases print inside their root's tree.
            foreach (var canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.transform.parent == null || c.transform.parent.GetComponentInParent<Canvas>() == null))
            {
                sb.AppendLine($"[{canvas.name}]");
                Print(canvas.transform, sb, 1);
            }
            // What the headset shows: the board that plays the current media item.
            var board = Object.FindObjectOfType<RenderBoardStore>()?.getPlayingBoard();
            // The board is listed only while active and with a local z above -1000.
            if (board != null && board.activeInHierarchy && board.transform.localPosition.z > -1000)
            {
                var texture = board.GetComponent<Renderer>()?.sharedMaterial?.mainTexture;
                // As Board builds a video board, child 0 is "Screen" and child 1 holds the
                // MediaPlayer. Image boards have no child, so player stays null.
                var player = board.transform.childCount > 1 ? board.transform.GetChild(1).GetComponent<MediaPlayer>() : null;
                // Example output: "[headset] VrVideoBoard1 video 1200/5000 ms playing". Times are
                // rounded to whole milliseconds.
                sb.AppendLine($"[headset] {board.name}" + (texture != null ? $" picture {texture.width}x{texture.height}" : "") +
                              (player != null && player.VideoOpened ? $" video {player.Control.GetCurrentTimeMs():F0}/{player.Info.GetDurationMs():F0} ms" +
                                                                      (player.Control.IsPlaying() ? " playing" : " paused") : ""));
            }
            // The participant's gaze marker, while the draw-point mode shows it in the scenario.
            var marker = Object.FindObjectOfType<DrawPointView>()?.gazePointInScenario;
            if (marker != null && marker.activeInHierarchy)
            {
                var p = marker.transform.position;
                // Invariant formatting keeps the decimal point a dot, e.g. "(0.0, 1.5, 10.0)".
                sb.AppendLine(FormattableString.Invariant($"[headset] marker {marker.name} at ({p.x:F1}, {p.y:F1}, {p.z:F1})"));
            }
            return sb.ToString();
        }

        private static void Print(Transform t, StringBuilder sb, int depth)
        {
            foreach (Transform child in t)
            {
                // Because of this skip, an inactive child hides its whole subtree, not just its
                // own line.
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                var go = child.gameObject;
                // Two spaces per level, and a canvas's direct children are at depth 1.
                var pad = new string(' ', depth * 2);
                var button = go.GetComponent<Button>();
                var field = go.GetComponent<InputField>();
                var text = go.GetComponent<Text>();
                var image = go.GetComponent<Image>();
                var raw = go.GetComponent<RawImage>();
                // One line per object, and the first match wins: button, field, enabled text,
                // enabled image, enabled raw image. A button's label Text prints as its child one
                // level deeper. Objects matching none print nothing, but their children are still
                // walked.
                if (button != null)
                {
                    sb.AppendLine($"{pad}button {go.name} normal={Hex(button.colors.normalColor)} image={Describe(image)}");
                }
                else if (field != null)
                {
                    sb.AppendLine($"{pad}field {go.name} \"{field.text}\" image={Describe(image)}");
                }
                else if (text != null && text.enabled)
                {
                    sb.AppendLine($"{pad}text {go.name} \"{text.text}\" {Hex(text.color)}");
                }
                else if (image != null && image.enabled)
                {
                    sb.AppendLine($"{pad}image {go.name} {Describe(image)}");
                }
                else if (raw != null && raw.enabled)
                {
                    sb.AppendLine($"{pad}image {go.name} {Hex(raw.color)}");
                }
                Print(child, sb, depth + 1);
            }
        }

        /// <summary>
        /// Prints "-" for no Image, otherwise its colour plus the sprite name if there is one.
        /// </summary>
        private static string Describe(Image image) =>
            image == null ? "-" : Hex(image.color) + (image.sprite != null ? " sprite=" + image.sprite.name : "");

        private static string Hex(Color c)
        {
            // The conversion scales each channel from 0..1 to 0..255, so opaque white prints as
            // #FFFFFFFF.
            Color32 c32 = c;
            return $"#{c32.r:X2}{c32.g:X2}{c32.b:X2}{c32.a:X2}";
        }
    }
}
