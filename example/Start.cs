/*
 * Builds a small console host for the Scene34 example: a hidden "Prefabs" holder with the editor
 * and its assets, a navigation view model with its view, a play view and a button. Private fields
 * are joined by reflection through Set, and events are wired by hand. Main reads console lines on
 * a background thread and hands each line to Run on the main thread, calling Application.EndFrame
 * about every 20 ms even when no input arrives. Run sends a line to an open dialog, a [Binding]
 * method on Navigation or Play, or an editor action, and then prints any dialog that is left open.
 * Property changes on both view models are echoed through Print.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Demo;
using Battlehub.RTEditor.Examples.Scene34;
using Battlehub.RTEditor.Models;
using Battlehub.UIControls;
using Battlehub.UIControls.Dialogs;
using Battlehub.UIControls.MenuControl;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Battlehub.RTEditor.Examples
{
    /// <summary>
    /// The host's part: lays out what Scene34's scene holds, as the engine would load it, wires the
    /// scene's bindings by hand and runs typed commands.
    /// </summary>
    public class Start
    {
        public readonly AssetDatabaseModel Model;
        public readonly NavigationViewModel Navigation;
        public readonly PlayViewModel Play;
        private readonly Button m_button;

        public Start()
        {
            Model = new GameObject("AssetDatabaseModel", typeof(AssetDatabaseModel)).GetComponent<AssetDatabaseModel>();
            GameObject prefabs = new GameObject("Prefabs");
            // An inactive holder keeps every child inactive in the hierarchy, so Unity does not
            // wake their components, and they stay as templates.
            prefabs.SetActive(false);
            GameObject editor = Child(prefabs, "RuntimeEditor", typeof(RuntimeEditor), typeof(Menu), typeof(DemoGameAssetsLoader), typeof(DemoSceneCreator));
            // DemoGameAssetsLoader keeps its asset list in a private field, so it is filled by
            // reflection.
            Set(editor.GetComponent<DemoGameAssetsLoader>(), "m_assets", new UnityEngine.Object[]
            {
                Child(prefabs, "Main Camera", typeof(ExposeToEditor)),
                Child(prefabs, "Game", typeof(ExposeToEditor)),
            });

            Navigation = new GameObject("Navigation", typeof(NavigationViewModel), typeof(NavigationView)).GetComponent<NavigationViewModel>();
            NavigationView view = Navigation.GetComponent<NavigationView>();
            Set(Navigation, "m_editorPrefab", editor.GetComponent<RuntimeEditor>());
            Set(view, "m_splashPrefab", Child(prefabs, "Splash", typeof(Splash)).GetComponent<Splash>());
            // The view's event is created here and pointed at Navigation by hand.
            view.SplashLoaded = new UnityEvent();
            view.SplashLoaded.AddListener(Navigation.OnSplashScreenLoaded);

            GameObject playView = new GameObject("PlayView");
            // The play view starts inactive, so the PlayViewModel added next is not woken until
            // IsPlaying turns it on.
            playView.SetActive(false);
            Play = playView.AddComponent<PlayViewModel>();

            Image background = new GameObject("Background", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            m_button = new GameObject("Button", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            FirstClickHandler handler = m_button.gameObject.AddComponent<FirstClickHandler>();
            Set(handler, "m_button", m_button);
            Set(handler, "m_background", background);
            m_button.onClick.AddListener(handler.OnFirstClick);

            // Copies the splash text into the view and shows or hides the play view whenever
            // Navigation reports those properties.
            Navigation.PropertyChanged += (sender, e) =>
            {
                Print(sender, e);
                if (e.PropertyName == "SplashScreenText")
                {
                    view.SplashText = Navigation.SplashScreenText;
                }
                if (e.PropertyName == "IsPlaying")
                {
                    playView.SetActive(Navigation.IsPlaying);
                }
            };
            Play.PropertyChanged += Print;
            Application.EndFrame();
        }

        public static void Main()
        {
            Start start = new Start();
            BlockingCollection<string> lines = new BlockingCollection<string>();
            // The reader thread only queues lines, so console input never touches Unity objects.
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    lines.Add(line);
                }
                // Marks the end of input, for example on Ctrl+Z or a closed pipe, so the main loop
                // can finish.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // IsCompleted becomes true only after adding has completed and every queued line has
            // been taken.
            while (!lines.IsCompleted)
            {
                try
                {
                    // The 20 ms timeout keeps frames running while no line is waiting.
                    if (lines.TryTake(out string line, 20))
                    {
                        start.Run(line);
                    }
                    Application.EndFrame();
                }
                catch (Exception e)
                {
                    // A failing command is reported and the loop goes on. GetBaseException unwraps
                    // the TargetInvocationException that a reflected call throws.
                    Console.WriteLine("Error: " + e.GetBaseException().Message);
                }
            }
            Application.Quit();
        }

        /// <summary>
        /// One typed command; while a dialog is open, the line answers it (an empty line keeps its
        /// text) and OK is pressed.
        /// </summary>
        public void Run(string line)
        {
            IRuntimeEditor editor = IOC.Resolve<IRuntimeEditor>();
            Dialog dialog = (IOC.Resolve<IWindowManager>() as WindowManager)?.ActiveDialog;
            // The text after the first space, for example "folder Assets/Mats" gives
            // "Assets/Mats". With no space, IndexOf gives -1, so the whole line is used.
            string argument = line.Substring(line.IndexOf(' ') + 1);
            // The whole line is taken as a method name and matches only a public method marked
            // [Binding]. Navigation is checked before Play.
            MethodInfo binding = new object[] { Navigation, Play }.Select(vm => vm.GetType().GetMethod(line))
                .FirstOrDefault(method => method?.IsDefined(typeof(BindingAttribute)) == true);
            if (dialog != null)
            {
                // An empty line keeps the dialog's current text.
                dialog.Text = line == "" ? dialog.Text : line;
                dialog.Ok();
            }
            else if (binding != null)
            {
                // The method is called on whichever view model declares it.
                binding.Invoke(binding.DeclaringType == typeof(PlayViewModel) ? (object)Play : Navigation, null);
            }
            else if (editor != null && line == "close")
            {
                ((RTEBase)editor).IsOpened = false;
            }
            else if (line == "click")
            {
                m_button.onClick.Invoke();
            }
            else if (line.StartsWith("scene "))
            {
                // SelectedScene becomes null when Scenes is null or no scene has that name.
                Play.SelectedScene = Play.Scenes?.GetChildren(null).FirstOrDefault(scene => scene.Name == argument);
            }
            else if (editor != null && line.StartsWith("folder "))
            {
                editor.CurrentFolderID = Model.Find(argument);
            }
            else if (editor != null && line.StartsWith("select"))
            {
                // A bare "select" clears the selection. "select Assets/A.mat; Assets/B.prefab"
                // splits on ';' and trims each path, and an unknown path becomes the default ID.
                editor.SelectedAssets = line == "select" ? new ID[0] : argument.Split(';').Select(path => Model.Find(path.Trim())).ToArray();
                // Only the first selected asset's object becomes the active selection.
                editor.Selection.activeObject = editor.SelectedAssets.Select(Model.GetAsset).FirstOrDefault();
            }
            else if (editor != null && line.StartsWith("pick "))
            {
                editor.Selection.activeGameObject = ExposeToEditor.Exposed.FirstOrDefault(exposed => exposed.name == argument)?.gameObject;
            }
            else if (editor != null && line.Contains('/'))
            {
                // Menu.Run returns false when the menu item cannot run.
                if (!((RTEBase)editor).GetComponent<Menu>().Run(line))
                {
                    Console.WriteLine(line + " is disabled");
                }
            }
            else
            {
                Console.WriteLine("Unknown command: " + line);
            }

            // The dialog is looked up again, because the command may have opened a new one.
            dialog = (IOC.Resolve<IWindowManager>() as WindowManager)?.ActiveDialog;
            if (dialog != null)
            {
                Console.WriteLine(dialog.HeaderText + ": " + dialog.Text);
            }
        }

        private static void Print(object sender, PropertyChangedEventArgs e)
        {
            // Reads the changed property by name. Scene lists are printed as their comma-joined
            // names, and a single scene item as its name.
            object value = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
            if (value is SceneItemsSource scenes)
            {
                value = string.Join(", ", scenes.GetChildren(null).Select(scene => scene.Name));
            }
            Console.WriteLine(e.PropertyName + ": " + ((value as SceneItem)?.Name ?? value));
        }

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        /// <summary>
        /// GetField with these flags finds only fields declared on the target's own runtime type,
        /// so a private field of a base class is not found.
        /// </summary>
        private static void Set(object target, string field, object value)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
