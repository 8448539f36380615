/*
 * Drives the example start end to end through text commands. Each string given to Run is one
 * command, such as a menu path, a reply to a prompt, or a select, pick, folder or scene line, and
 * a frame is ended after each one. Tests then check console output, navigation and play state,
 * scene objects and project files under a fresh persistent data path. Parallel runs are turned off
 * because the tests share global state: Console output, Application.persistentDataPath, the IOC
 * container and ExposeToEditor.Exposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.RTEditor.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests : IDisposable
{
    /// <summary>
    /// Console output is redirected here so the tests can search whatever the start and its
    /// examples print.
    /// </summary>
    private readonly StringWriter m_output = new StringWriter();
    private readonly Start m_start;

    public StartTests()
    {
        // Set before Start is constructed, so each test works under a folder of its own that
        // Dispose can remove.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Console.SetOut(m_output);
        m_start = new Start();
    }

    public void Dispose()
    {
        Application.Quit();
        // The folder exists only if a test created something there, so it is checked before it is
        // deleted.
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
    }

    /// <summary>
    /// Resolved on each access, so after close it returns null, as the close test asserts.
    /// </summary>
    private IRuntimeEditor Editor => IOC.Resolve<IRuntimeEditor>();

    /// <summary>
    /// Runs commands in order and ends a frame after each, so every command sees the state the one
    /// before it left.
    /// </summary>
    private void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            m_start.Run(line);
            Application.EndFrame();
        }
    }

    [Fact]
    public void FirstClickPinsTheButtonAndLaterClicksReachOnlyItsOtherListeners()
    {
        Button button = GameObject.Find("Button").GetComponent<Button>();
        RectTransform rect = (RectTransform)button.transform;
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);

        Run("click");
        // The first click pins the button to the top-right anchor (1,1), 10 in from the edge, at
        // 64 by 64, and removes the Background's Image.
        Assert.Equal((new Vector2(1, 1), new Vector2(-10, -10), new Vector2(64, 64)), (rect.anchorMin, rect.anchoredPosition, rect.sizeDelta));
        Assert.Null(GameObject.Find("Background").GetComponent<Image>());
        // After the size is shrunk, a second click leaves it at 1 by 1, so the button is not
        // pinned again, while the added listener counts both clicks.
        rect.sizeDelta = new Vector2(1, 1);
        Run("click");
        Assert.Equal((new Vector2(1, 1), 2), (rect.sizeDelta, clicks));
    }

    [Fact]
    public void CreateEditorBuildsTheDemoSceneOnceAndOpensItOnALaterLoad()
    {
        Run("CreateEditor");
        // Loading text is printed while the editor loads; once loading is done the menu is hidden,
        // the splash text is cleared and the Splash object is gone.
        Assert.Contains("SplashScreenText: Loading...", m_output.ToString());
        Assert.Equal((false, null), (m_start.Navigation.IsMenuVisible, m_start.Navigation.SplashScreenText));
        Assert.Null(GameObject.Find("Splash"));
        Assert.True(Editor.Exists("Assets/DemoScene.scene"));
        // The demo build leaves two children in DemoGame and a directional light in the scene.
        Assert.Equal(2, Editor.GetChildren(m_start.Model.Find("Assets/DemoGame")).Count());
        Assert.Equal(LightType.Directional, GameObject.Find("Light").GetComponent<Light>().type);

        // On the second load the scene is opened rather than built again: one Game among three
        // exposed objects, and a single DemoScene create line in all.
        Run("close", "CreateEditor");
        Assert.Single(ExposeToEditor.Exposed, exposed => exposed.name == "Game");
        Assert.Equal(3, ExposeToEditor.Exposed.Count);
        Assert.Equal(1, m_output.ToString().Split('\n').Count(line => line.StartsWith("On Create Asset") && line.Contains("DemoScene")));
    }

    [Fact]
    public void CloseTakesTheEditorAndItsExtensionsAndBringsTheMenuBack()
    {
        Run("CreateEditor", "close");
        // Close prints the unloading text, shows the menu again, unloads the project, and removes
        // the editor from both the container and the scene.
        Assert.Contains("SplashScreenText: Unloading...", m_output.ToString());
        Assert.Equal((true, true, false), (m_start.Navigation.IsMenuVisible, m_start.Navigation.IsMenuControlsVisible, m_start.Model.IsProjectLoaded));
        Assert.Null(Editor);
        Assert.Null(GameObject.Find("RuntimeEditor"));
        Assert.Empty(ExposeToEditor.Exposed);

        // If a listener from the first editor survived close, the create line would be printed
        // twice; the empty reply falls back to My Folder.
        Run("CreateEditor", "Example/Create Folder", "");
        Assert.Single(m_output.ToString().Split('\n'), line => line.StartsWith("On Create Folder") && line.Contains("My Folder"));
    }

    [Fact]
    public void PlayListsTheScenesOpensTheSelectedOneAndEndPlayUnloads()
    {
        // With the editor closed, BeginPlay lists DemoScene, and OpenScene with no scene chosen
        // loads nothing.
        Run("CreateEditor", "close", "BeginPlay", "OpenScene");
        Assert.Equal(("DemoScene", true, true), (m_start.Play.Scenes.GetChildren(null).Single().Name, m_start.Play.HasScenes, m_start.Play.ShowScenesList));
        Assert.Null(GameObject.Find("Game"));

        // Choosing the scene and then opening it loads Game and hides both the list and the close
        // button.
        Run("scene DemoScene", "OpenScene");
        Assert.NotNull(GameObject.Find("Game"));
        Assert.Equal((false, false), (m_start.Play.ShowScenesList, m_start.Play.ShowCloseButton));
        // The close button shows only after a delay, so the test sleeps 600 ms and ends a frame
        // before checking it.
        Thread.Sleep(600);
        Application.EndFrame();
        Assert.True(m_start.Play.ShowCloseButton);

        // EndPlay unloads the project, brings the menu controls back and removes the scene's
        // objects.
        Run("EndPlay");
        Assert.Equal((true, false), (m_start.Navigation.IsMenuControlsVisible, m_start.Model.IsProjectLoaded));
        Assert.Null(GameObject.Find("Game"));
    }

    private string Output => m_output.ToString();

    /// <summary>
    /// Reads a project asset as text from the Project folder under the data path, so tests can
    /// check what was written to disk.
    /// </summary>
    private string ProjectFile(string path) => File.ReadAllText(Path.Combine(Application.persistentDataPath, "Project", path));

    [Fact]
    public void CreateFolderTakesTheTypedNameOnceAndDeleteFolderReportsWhatWentOrIsMissing()
    {
        // Three creates are run: A, A again, and an empty reply; only one create line may name
        // Assets/A, and the empty reply makes My Folder.
        Run("CreateEditor", "Example/Create Folder", "A", "Example/Create Folder", "A", "Example/Create Folder", "");
        Assert.Single(Output.Split('\n'), line => line.StartsWith("On Create Folder") && line.Contains("Path: Assets/A)"));
        Assert.True(Editor.Exists("Assets/My Folder"));

        // Deleting DemoGame reports its two children and removes its files; a name not in the
        // current folder prints an error instead.
        Run("Example/Delete Folder", "DemoGame", "Example/Delete Folder", "Nope");
        Assert.Contains("Children Count: 2)", Output);
        Assert.False(Editor.Exists("Assets/DemoGame/Game.external"));
        Assert.Contains("Error: A folder named 'Nope' is not in the current folder", Output);
    }

    [Fact]
    public void DeleteCurrentFolderIsDisabledAtTheRoot()
    {
        // At the root the command is disabled; once inside DemoGame it deletes that folder and
        // returns to the root.
        Run("CreateEditor", "Example/Delete Current Folder", "folder Assets/DemoGame", "Example/Delete Current Folder");
        Assert.Contains("Example/Delete Current Folder is disabled", Output);
        Assert.False(Editor.Exists("Assets/DemoGame"));
        Assert.Equal(Editor.RootFolderID, Editor.CurrentFolderID);
    }

    [Fact]
    public void CreatePrefabMakesThePickedObjectAPrefabInTheCurrentFolder()
    {
        // The first try, with no folder or pick set, is disabled; picking Game inside DemoGame
        // then makes Game.prefab there.
        Run("CreateEditor", "Example/Create Prefab", "folder Assets/DemoGame", "pick Game", "Example/Create Prefab");
        Assert.Contains("Example/Create Prefab is disabled", Output);
        Assert.Contains("Path: Assets/DemoGame/Game.prefab)", Output);
    }

    [Fact]
    public void CreateMaterialSavesAGreenDuckAndUpdateMaterialSavesTheSelectedOneAgain()
    {
        // Update is disabled while nothing is selected; Create Material saves a green material
        // with a Duck texture at Assets/Material.mat.
        Run("CreateEditor", "Example/Update Material", "Example/Create Material", "select Assets/Material.mat");
        Assert.Contains("Example/Update Material is disabled", Output);
        Material material = (Material)Editor.Selection.activeObject;
        Assert.Equal((Color.green, "Duck"), (material.color, material.mainTexture.name));

        // Update saves the selected material again with a changed colour; after reopening, the
        // loaded material shows the same colour, so the change reached the file.
        Run("Example/Update Material", "close", "CreateEditor", "select Assets/Material.mat");
        Assert.Contains("On Save Asset", Output);
        Assert.NotEqual(Color.green, material.color);
        Assert.Equal(material.color, ((Material)Editor.Selection.activeObject).color);
    }

    [Fact]
    public void DeleteSelectedDeletesTheSelectionButNeverTheRoot()
    {
        // Disabled both with nothing selected and when the root is part of the selection, so two
        // disabled lines are counted.
        Run("CreateEditor", "Example/Delete Selected", "select Assets; Assets/DemoScene.scene", "Example/Delete Selected");
        Assert.Equal(2, Output.Split('\n').Count(line => line.StartsWith("Example/Delete Selected is disabled")));

        // Without the root in the selection, deleting DemoGame and the scene empties the root
        // folder.
        Run("select Assets/DemoGame; Assets/DemoScene.scene", "Example/Delete Selected");
        Assert.Empty(Editor.GetChildren(Editor.RootFolderID));
    }

    [Fact]
    public void CreateAssetMakesUniquelyNamedPrefabsOfRandomPrimitives()
    {
        // Two creates give two prefabs; the first word of each name is the primitive, and its file
        // must name its mesh and material after that word.
        Run("CreateEditor", "Example/Create Asset", "Example/Create Asset");
        string[] prefabs = Editor.GetChildren(Editor.RootFolderID).Select(Editor.GetPath).Where(path => path.EndsWith(".prefab")).ToArray();
        Assert.Equal(2, prefabs.Length);
        foreach (string prefab in prefabs)
        {
            string name = Path.GetFileNameWithoutExtension(prefab).Split(' ')[0];
            Assert.Contains($"\"{name} Mesh\"", ProjectFile(prefab));
            Assert.Contains($"\"{name} Material\"", ProjectFile(prefab));
        }
        // No object with a MeshFilter may be left among the exposed objects after the creates.
        Assert.DoesNotContain(ExposeToEditor.Exposed, exposed => exposed.GetComponent<MeshFilter>() != null);
    }

    [Fact]
    public void ExportWritesTheSelectionToTheChosenZipAndImportPutsItIntoTheCurrentFolder()
    {
        string zip = Path.Combine(Application.persistentDataPath, "Demo.zip");
        // The first try, with no selection, is disabled. After DemoGame is selected, output names
        // both the default Assets.zip and the typed Demo.txt, and the zip path given last is where
        // the import below reads from.
        Run("CreateEditor", "Example/Export Assets", "select Assets/DemoGame", "Example/Export Assets", "Demo.txt", zip);
        Assert.Contains("Example/Export Assets is disabled", Output);
        Assert.Contains("Export Assets: Assets.zip", Output);
        Assert.Contains("Export Assets: Demo.txt", Output);

        // Import runs twice with the same zip from inside DemoGame; the checks expect a DemoGame
        // folder nested there, holding Game and Main Camera.
        Run("folder Assets/DemoGame", "Example/Import Assets", zip, "Example/Import Assets", zip);
        ID imported = m_start.Model.Find("Assets/DemoGame/DemoGame");
        Assert.Equal(new[] { "Game", "Main Camera" }, Editor.GetChildren(imported).Select(Editor.GetDisplayName).OrderBy(name => name));
        // The imported Game.external must match the exported file's text exactly.
        Assert.Equal(ProjectFile("Assets/DemoGame/Game.external"), ProjectFile("Assets/DemoGame/DemoGame/Game.external"));
    }
}
