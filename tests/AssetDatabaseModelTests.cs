/*
 * Checks the asset database model against its own project folder, made fresh for each test under
 * the temp directory. A saved scene must reopen as new objects with the same hierarchy,
 * transforms, components and material values. Creating an asset at a path that is already taken
 * must either fail or get a numbered name. Each test builds its own model on a new GameObject, and
 * Dispose quits the application and deletes the project folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using UnityEngine;
using Xunit;

public class AssetDatabaseModelTests : IDisposable
{
    /// <summary>
    /// A GUID-named folder keeps each test's project apart from every other test and from earlier
    /// runs.
    /// </summary>
    private readonly string m_project = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly AssetDatabaseModel m_model = new GameObject().AddComponent<AssetDatabaseModel>();

    public AssetDatabaseModelTests()
    {
        m_model.LoadProjectAsync(m_project);
    }

    public void Dispose()
    {
        // Quitting first ends the application state the test built; the project folder is then
        // deleted recursively with all its contents.
        Application.Quit();
        Directory.Delete(m_project, true);
    }

    [Fact]
    public void SceneSavedAndOpenedGivesBackItsObjectsAndValues()
    {
        GameObject light = new GameObject("Light") { transform = { position = new Vector3(0, 10, 0), rotation = Quaternion.Euler(45, 45, 0) } };
        light.AddComponent<Light>().type = LightType.Directional;
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.SetParent(light.transform);
        cube.SetActive(false);
        cube.AddComponent<ExposeToEditor>();
        cube.GetComponent<MeshRenderer>().material.color = Color.green;
        cube.GetComponent<MeshRenderer>().material.mainTexture = new Texture2D { name = "Duck" };
        m_model.AddGameObjectToHierarchy(light);
        // Added with saveObject: false, so the scene file should not carry it, and the Find below
        // expects it gone after reopening.
        m_model.AddGameObjectToHierarchy(new GameObject("Unsaved"), saveObject: false);
        m_model.SaveCurrentSceneAsync("Assets/Scene.scene");

        m_model.OpenSceneAsync("Assets/Scene.scene");
        // Ends the frame so the assertions see the scene as it stands after the open.
        Application.EndFrame();

        Assert.Null(GameObject.Find("Unsaved"));
        GameObject opened = GameObject.Find("Light");
        // NotSame shows that Find returned an object rebuilt from the file rather than the
        // original light.
        Assert.NotSame(light, opened);
        Assert.Equal((light.transform.position, light.transform.rotation, LightType.Directional), (opened.transform.position, opened.transform.rotation, opened.GetComponent<Light>().type));
        GameObject child = opened.transform.Cast<Transform>().Single().gameObject;
        Material material = child.GetComponent<MeshRenderer>().material;
        Assert.Equal(("Cube", false, Color.green, "Duck"), (child.name, child.activeSelf, material.color, material.mainTexture.name));
        Assert.NotNull(child.GetComponent<ExposeToEditor>());
        // The reopened child carries ExposeToEditor but is inactive, and the list of exposed
        // objects must still be empty.
        Assert.Empty(ExposeToEditor.Exposed);
    }

    [Fact]
    public async Task TakenPathGetsUniqueNameOrFails()
    {
        m_model.CreateAssetAsync(new GameObject("Cube"));

        // The first create took Assets/Cube.prefab, so the next free name in the root folder is
        // Cube 1.prefab.
        Assert.Equal("Assets/Cube 1.prefab", m_model.GetUniquePath(m_model.RootFolderID, "Cube.prefab"));
        // Without uniqueName the same default path clashes, so creation must throw IOException.
        await Assert.ThrowsAsync<IOException>(() => m_model.CreateAssetAsync(new GameObject("Cube")));
        // uniqueName: true turns the clash into the numbered path instead of an error; .Result
        // blocks until the ID arrives.
        ID id = m_model.CreateAssetAsync(new GameObject("Cube"), "Assets/Cube.prefab", uniqueName: true).Result;
        Assert.Equal("Assets/Cube 1.prefab", m_model.GetPath(id));
    }
}
