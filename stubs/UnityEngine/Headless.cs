// Stand-in for the player's screen and input: the host's commands, read one a line on standard
// input and carried out between frames (see README: click, type, toggle, select, drag, legend, key,
// show, wait, scene, quit). PATH is an object's path from its scene root, e.g. "Login/loginBtn_GO".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Headless
    {
        /// <summary>
        /// The player: loads scene 0 with the host's scene loader, then runs frames and the commands
        /// that arrive on standard input until the program quits or the input ends.
        /// </summary>
        public static void Run(Action<int> sceneLoader)
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            SceneManager.SceneLoader = sceneLoader;
            SceneManager.LoadScene(0);
            while (!Player.IsQuitting)
            {
                Player.Step();
                if (commands.TryTake(out string command, (int)(Player.FrameSeconds * 1000)))
                {
                    Execute(command);
                }
                else if (commands.IsCompleted)
                {
                    Application.Quit();
                }
            }
        }

        public static void Execute(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 3);
            string arg = parts.Length > 1 ? parts[1] : "";
            string rest = parts.Length > 2 ? parts[2] : "";
            try
            {
                Player.StartNew();
                switch (parts[0])
                {
                    case "":
                        break;
                    case "click":
                        Click(Find(arg));
                        break;
                    case "type":
                        Find(arg).GetComponent<InputField>().Type(rest);
                        break;
                    case "toggle":
                        Toggle toggle = Find(arg).GetComponent<Toggle>();
                        if (toggle.gameObject.activeInHierarchy && toggle.IsInteractable())
                        {
                            toggle.isOn = rest == "on";
                        }
                        break;
                    case "select":
                        TMP_Dropdown dropdown = Find(arg).GetComponent<TMP_Dropdown>();
                        if (dropdown.gameObject.activeInHierarchy && dropdown.IsInteractable())
                        {
                            dropdown.Show();
                            Player.Step();
                            dropdown.Pick(int.Parse(rest));
                            // The closing list goes at the frame's end, before the next command.
                            Player.Step();
                        }
                        break;
                    case "drag":
                        Drag(Find(arg), Find(rest));
                        break;
                    case "legend":
                        Find(arg).GetComponent<XCharts.Runtime.BaseChart>().ClickLegend(int.Parse(rest));
                        break;
                    case "key":
                        Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg));
                        break;
                    case "show":
                        foreach (string shown in Show())
                        {
                            Console.WriteLine(shown);
                        }
                        break;
                    case "wait":
                        Player.Run(double.Parse(arg, CultureInfo.InvariantCulture));
                        break;
                    case "scene":
                        SceneManager.LoadScene(int.Parse(arg));
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(line + ": " + (ex is ArgumentException ? ex.Message : ex.ToString()));
            }
        }

        /// <summary>
        /// An object by its path from its scene root; the first match among roots of that name.
        /// </summary>
        public static GameObject Find(string path)
        {
            string rootName = path.Split('/')[0];
            foreach (GameObject root in Player.gameObjects.Where(g => g.transform.parent == null && !g.destroyed && g.name == rootName).ToList())
            {
                Transform t = path == rootName ? root.transform : root.transform.Find(path.Substring(rootName.Length + 1));
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            throw new ArgumentException("no object " + path);
        }

        /// <summary>
        /// Every active object that shows a text, value or state, by path.
        /// </summary>
        public static List<string> Show()
        {
            var lines = new List<string>();
            foreach (GameObject root in Player.gameObjects.Where(g => g.transform.parent == null && !g.destroyed && g.activeSelf).ToList())
            {
                ShowTree(root.transform, root.name, lines);
            }
            return lines;
        }

        private static void ShowTree(Transform t, string path, List<string> lines)
        {
            string[] shown = t.gameObject.components.Where(c => !c.destroyed).Select(c => c.Shown).Where(s => s != null).ToArray();
            if (shown.Length > 0)
            {
                lines.Add(path + ": " + string.Join(" ", shown).Replace("\n", "\\n"));
            }
            foreach (Transform child in t.children.Where(c => c.gameObject.activeSelf && !c.destroyed).ToList())
            {
                ShowTree(child, path + "/" + child.name, lines);
            }
        }

        private static void Click(GameObject go)
        {
            Button button = go.components.OfType<Button>().FirstOrDefault();
            Toggle toggle = go.components.OfType<Toggle>().FirstOrDefault();
            if (button != null)
            {
                button.Press();
            }
            else if (toggle != null && go.activeInHierarchy && toggle.IsInteractable())
            {
                toggle.isOn = !toggle.isOn;
            }
        }

        /// <summary>
        /// Pointer down on the object, a drag to the target's position, then up there. A scroll
        /// view (an object with a Viewport) moves its content by the drag's offset before the drag
        /// handlers run and puts it back after the end-drag ones, as Unity's scroll rect moves it
        /// while dragged and springs it back once released.
        /// </summary>
        private static void Drag(GameObject go, GameObject target)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            var start = new PointerEventData { position = go.GetComponent<RectTransform>().anchoredPosition, pointerCurrentRaycast = new RaycastResult { worldPosition = go.transform.position } };
            var end = new PointerEventData { position = target.GetComponent<RectTransform>().anchoredPosition, pointerCurrentRaycast = new RaycastResult { worldPosition = target.transform.position } };
            foreach (IPointerDownHandler h in go.components.OfType<IPointerDownHandler>().ToList())
            {
                h.OnPointerDown(start);
            }
            Player.Step();
            Transform viewport = go.transform.Find("Viewport");
            var content = viewport != null && viewport.childCount > 0 ? viewport.GetChild(0) as RectTransform : null;
            Vector3 rest = content != null ? content.localPosition : default;
            Vector2 anchored = content != null ? content.anchoredPosition : default;
            Vector2 offset = end.position - start.position;
            if (content != null)
            {
                content.localPosition = new Vector3(rest.x + offset.x, rest.y + offset.y, rest.z);
                content.anchoredPosition = new Vector2(anchored.x + offset.x, anchored.y + offset.y);
            }
            foreach (IDragHandler h in go.components.OfType<IDragHandler>().ToList())
            {
                h.OnDrag(end);
            }
            Player.Step();
            foreach (IPointerUpHandler h in go.components.OfType<IPointerUpHandler>().ToList())
            {
                h.OnPointerUp(end);
            }
            foreach (IEndDragHandler h in go.components.OfType<IEndDragHandler>().ToList())
            {
                h.OnEndDrag(end);
            }
            if (content != null)
            {
                content.localPosition = rest;
                content.anchoredPosition = anchored;
            }
        }
    }
}
