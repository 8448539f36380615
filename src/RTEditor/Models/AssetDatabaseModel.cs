/*
 * Keeps the project as a map from numeric IDs to "/"-separated paths under the project folder,
 * stores each asset as a JSON file and tracks the open scene's GameObjects. LoadProjectAsync has
 * to run first: it sets the project path and scans Assets recursively to give out IDs. Creates,
 * deletes, imports and scene saves then update the map and raise the matching events. Save turns
 * an object into a tree of Node records holding settable public properties, components and
 * children, and Load rebuilds it through reflection. IDs come from one static counter, so they
 * stay distinct across instances and reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Battlehub.RTCommon;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Battlehub.RTEditor.Models
{
    /// <summary>
    /// The project as folders and JSON files on disk, and the open scene. The file work runs at
    /// once, on the caller's thread.
    /// </summary>
    public class AssetDatabaseModel : MonoBehaviour, IAssetDatabaseModel
    {
        /// <summary>
        /// File extensions that decide how an asset path is treated: material, prefab, scene or
        /// external reference.
        /// </summary>
        private const string k_scene = ".scene", k_prefab = ".prefab", k_material = ".mat", k_external = ".external";
        /// <summary>
        /// IncludeFields is needed because Node stores its data in public fields, which the
        /// serializer would otherwise skip.
        /// </summary>
        private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// Static and never reset, even by UnloadProjectAsync.
        /// </summary>
        private static long s_lastID;

        /// <summary>
        /// Each known path relative to the project folder, for example "Assets/Mats/Red.mat".
        /// </summary>
        private readonly Dictionary<ID, string> m_paths = new Dictionary<ID, string>();
        /// <summary>
        /// Objects cached per asset, filled by CreateAssetAsync with keepObject or, for materials
        /// only, lazily by GetAsset.
        /// </summary>
        private readonly Dictionary<ID, Object> m_objects = new Dictionary<ID, Object>();
        // The open scene's objects; the value tells whether the object is saved with the scene.
        private readonly Dictionary<GameObject, bool> m_scene = new Dictionary<GameObject, bool>();
        private readonly List<IImportSourceModel> m_importSources = new List<IImportSourceModel>();
        private readonly Dictionary<string, IExternalAssetLoaderModel> m_loaders = new Dictionary<string, IExternalAssetLoaderModel>();
        private string m_projectPath;

        public event EventHandler LoadProject;
        public event EventHandler BeforeUnloadProject;
        public event EventHandler UnloadProject;
        public event EventHandler<CreateFolderEventArgs> CreateFolder;
        public event EventHandler<CreateAssetEventArgs> CreateAsset;
        public event EventHandler<SaveAssetEventArgs> SaveAsset;
        public event EventHandler<DeleteAssetsEventArgs> DeleteAssets;

        public bool IsProjectLoaded => m_projectPath != null;
        public ID RootFolderID { get; private set; }
        public ID CurrentFolderID { get; set; }
        public ID CurrentSceneID { get; private set; }
        public ID[] SelectedAssets { get; set; } = new ID[0];
        /// <summary>
        /// Filtered and ordered again on each enumeration, so enabling a source or changing its
        /// index shows up the next time.
        /// </summary>
        public IEnumerable<IImportSourceModel> ImportSources => m_importSources.Where(source => source.IsEnabled).OrderBy(source => source.SortIndex);

        /// <summary>
        /// Registered under the name "AssetDatabaseModel" rather than the interface's full name, so
        /// a plain Resolve&lt;IAssetDatabaseModel&gt;() does not find it.
        /// </summary>
        private void Awake() => IOC.Register<IAssetDatabaseModel>("AssetDatabaseModel", this);

        private void OnDestroy() => IOC.Unregister<IAssetDatabaseModel>("AssetDatabaseModel", this);

        public Task LoadProjectAsync(string path)
        {
            m_projectPath = path;
            Directory.CreateDirectory(FullPath("Assets"));
            // Add returns the existing ID for a known path, so loading again without unloading
            // keeps the IDs.
            RootFolderID = CurrentFolderID = Add("Assets");
            Scan("Assets");
            LoadProject?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task UnloadProjectAsync()
        {
            BeforeUnloadProject?.Invoke(this, EventArgs.Empty);
            // Scene objects are destroyed before the maps are cleared.
            CloseScene();
            m_projectPath = null;
            m_paths.Clear();
            m_objects.Clear();
            RootFolderID = CurrentFolderID = CurrentSceneID = ID.Empty;
            SelectedAssets = new ID[0];
            UnloadProject?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Compares every entry's parent with this asset's path. For "Assets" it gives "Assets/A"
        /// but not "Assets/A/B". For an unknown ID both sides are null, so only the root "Assets"
        /// entry is returned.
        /// </summary>
        public IEnumerable<ID> GetChildren(ID id) => m_paths.Where(entry => Parent(entry.Value) == GetPath(id)).Select(entry => entry.Key).ToArray();
        public bool IsScene(ID id) => GetPath(id)?.EndsWith(k_scene) == true;
        /// <summary>
        /// "Assets/Scenes/Main.scene" gives "Main".
        /// </summary>
        public string GetDisplayName(ID id) => Path.GetFileNameWithoutExtension(GetPath(id));
        public string GetPath(ID id) => m_paths.GetValueOrDefault(id);
        /// <summary>
        /// Folder "Assets/Mats", name "Red" and ".mat" give "Assets/Mats/Red.mat". An unknown
        /// folder gives a path that starts with "/".
        /// </summary>
        public string GetPath(ID folderID, string name, string ext = null) => GetPath(folderID) + "/" + name + ext;
        public string GetCurrentFolderPath() => GetPath(CurrentFolderID);
        public string GetSceneExt() => k_scene;
        /// <summary>
        /// A linear search. An object that is not cached gives the default ID.
        /// </summary>
        public ID GetAssetID(Object obj) => m_objects.FirstOrDefault(entry => entry.Value == obj).Key;
        public bool Exists(string path) => Find(path) != ID.Empty;
        public bool CanCreatePrefab(GameObject go) => go != null;

        public string GetUniquePath(ID folderID, string name)
        {
            string path = GetPath(folderID, name);
            // The untouched name is tried first. If "Cube.prefab" is taken, the loop tries "Cube
            // 1.prefab", then "Cube 2.prefab" and so on.
            for (int i = 1; Exists(path); ++i)
            {
                path = GetPath(folderID, Path.GetFileNameWithoutExtension(name) + " " + i, Path.GetExtension(name));
            }
            return path;
        }

        public Object GetAsset(ID id)
        {
            // Only materials are reloaded from disk here. A prefab that was not kept gives null.
            if (!m_objects.ContainsKey(id) && GetPath(id)?.EndsWith(k_material) == true)
            {
                m_objects[id] = Load(Read<Node>(m_paths[id]), null);
            }
            return m_objects.GetValueOrDefault(id);
        }

        public Task<ID> CreateFolderAsync(string path)
        {
            Directory.CreateDirectory(FullPath(path));
            ID id = Add(path);
            CreateFolder?.Invoke(this, new CreateFolderEventArgs(id));
            return Task.FromResult(id);
        }

        /// <summary>
        /// overwrite: replace an asset at the path, else fail; select: select the new asset;
        /// keepObject: the object stays the asset's object; uniqueName: number a taken name.
        /// </summary>
        public Task<ID> CreateAssetAsync(Object obj, string path = null, bool overwrite = false, bool select = false, bool keepObject = true, bool uniqueName = false)
        {
            // With no path, a material named "Red" in "Assets" goes to "Assets/Red.mat", and any
            // other object goes to a ".prefab" file.
            path = path ?? GetPath(CurrentFolderID, obj.name, obj is Material ? k_material : k_prefab);
            if (uniqueName)
            {
                // The parent folder has to be known for numbering to check the right folder.
                path = GetUniquePath(Find(Parent(path)), Path.GetFileName(path));
            }
            // With overwrite, the file is replaced and Add keeps the asset's existing ID.
            if (Exists(path) && !overwrite)
            {
                throw new IOException(path + " already exists");
            }
            Write(path, Save(obj));
            ID id = Add(path);
            if (keepObject)
            {
                m_objects[id] = obj;
            }
            if (select)
            {
                SelectedAssets = new[] { id };
            }
            CreateAsset?.Invoke(this, new CreateAssetEventArgs(id));
            return Task.FromResult(id);
        }

        public Task SaveAssetAsync(ID id)
        {
            // Both the path and a cached object must exist for the ID, or the lookup throws
            // KeyNotFoundException.
            Write(m_paths[id], Save(m_objects[id]));
            SaveAsset?.Invoke(this, new SaveAssetEventArgs(id));
            return Task.CompletedTask;
        }

        /// <summary>
        /// An unknown path gives the default ID, which DeleteAssetsAsync skips.
        /// </summary>
        public Task DeleteAssetAsync(string path) => DeleteAssetsAsync(new[] { Find(path) });

        public Task DeleteAssetAsync(ID id) => DeleteAssetsAsync(new[] { id });

        public Task DeleteAssetsAsync(IEnumerable<ID> ids)
        {
            List<ID> deleted = new List<ID>();
            List<IList<ID>> children = new List<IList<ID>>();
            // The IDs are copied first, because the loop removes entries from m_paths.
            foreach (ID id in ids.ToArray())
            {
                // Skips unknown IDs, repeats, and assets already removed with a folder earlier in
                // this call.
                if (!m_paths.TryGetValue(id, out string path))
                {
                    continue;
                }
                // Appending "/" keeps a sibling such as "Assets/AB" out when deleting "Assets/A".
                ID[] under = m_paths.Where(entry => entry.Value.StartsWith(path + "/")).Select(entry => entry.Key).ToArray();
                if (Directory.Exists(FullPath(path)))
                {
                    Directory.Delete(FullPath(path), true);
                }
                // File.Delete does not throw for a missing file, so this also passes after a
                // folder was removed.
                File.Delete(FullPath(path));
                foreach (ID gone in under.Append(id))
                {
                    m_paths.Remove(gone);
                    m_objects.Remove(gone);
                }
                if (!m_paths.ContainsKey(CurrentFolderID))
                {
                    // If the current folder went away, the view moves to the deleted item's
                    // parent.
                    CurrentFolderID = Find(Parent(path));
                }
                deleted.Add(id);
                children.Add(under);
            }
            // Drops selected IDs that no longer exist.
            SelectedAssets = SelectedAssets.Where(m_paths.ContainsKey).ToArray();
            if (deleted.Count > 0)
            {
                DeleteAssets?.Invoke(this, new DeleteAssetsEventArgs(deleted, children));
            }
            return Task.CompletedTask;
        }

        public void AddImportSource(IImportSourceModel importSource) => m_importSources.Add(importSource);
        public void RemoveImportSource(IImportSourceModel importSource) => m_importSources.Remove(importSource);
        public void AddExternalAssetLoader(string loaderID, IExternalAssetLoaderModel loader) => m_loaders[loaderID] = loader;
        public void RemoveExternalAssetLoader(string loaderID) => m_loaders.Remove(loaderID);

        public Task<ID> ImportExternalAssetAsync(ID folderID, object key, string loaderID, string name)
        {
            // Stores only the loader ID and the key's text, for example "Assets/Tree.external".
            string path = GetPath(folderID, name, k_external);
            Write(path, new[] { loaderID, key.ToString() });
            ID id = Add(path);
            CreateAsset?.Invoke(this, new CreateAssetEventArgs(id));
            return Task.FromResult(id);
        }

        public async Task InstantiateAssetsAsync(ID[] ids, Transform parent = null)
        {
            // Unknown IDs are skipped, and scenes, materials and folders produce no instance.
            foreach (string path in ids.Select(GetPath).Where(path => path != null))
            {
                object instance = null;
                if (path.EndsWith(k_external))
                {
                    string[] loaderAndKey = Read<string[]>(path);
                    // The stored loader ID must still be registered, or the lookup throws
                    // KeyNotFoundException.
                    instance = await m_loaders[loaderAndKey[0]].LoadAsync(loaderAndKey[1], parent);
                }
                else if (path.EndsWith(k_prefab))
                {
                    instance = Load(Read<Node>(path), parent);
                }
                if (instance is GameObject go)
                {
                    AddGameObjectToHierarchy(go);
                }
            }
        }

        /// <summary>
        /// Adding an object again only updates whether it is saved.
        /// </summary>
        public void AddGameObjectToHierarchy(GameObject go, bool saveObject = true) => m_scene[go] = saveObject;

        public Task SaveCurrentSceneAsync(string path)
        {
            bool exists = Exists(path);
            // Only objects marked to be saved are written, and an existing file at the path is
            // replaced.
            Write(path, m_scene.Where(entry => entry.Value).Select(entry => Save(entry.Key)).ToArray());
            CurrentSceneID = Add(path);
            // SaveAsset is raised for a path that existed before, and CreateAsset for a new one.
            if (exists)
            {
                SaveAsset?.Invoke(this, new SaveAssetEventArgs(CurrentSceneID));
            }
            else
            {
                CreateAsset?.Invoke(this, new CreateAssetEventArgs(CurrentSceneID));
            }
            return Task.CompletedTask;
        }

        public Task OpenSceneAsync(string path) => OpenSceneAsync(Find(path));

        public Task OpenSceneAsync(ID id)
        {
            // The file is read before the current scene is closed, so a failed read leaves that
            // scene in place.
            Node[] nodes = Read<Node[]>(m_paths[id]);
            CloseScene();
            foreach (Node node in nodes)
            {
                AddGameObjectToHierarchy((GameObject)Load(node, null));
            }
            CurrentSceneID = id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// leaveOpen keeps the stream open for its owner.
        /// </summary>
        public Task ExportAssetsAsync(IEnumerable<ID> ids, Stream stream, bool leaveOpen = false)
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen))
            {
                foreach (string path in ids.Select(GetPath).Where(path => path != null))
                {
                    // Takes the asset and everything under it. Entries are relative to its parent,
                    // so exporting "Assets/Mats" gives "Mats/" and "Mats/Red.mat".
                    foreach (string exported in m_paths.Values.Where(p => p == path || p.StartsWith(path + "/")).ToArray())
                    {
                        string entry = exported.Substring(Parent(path).Length + 1);
                        if (Directory.Exists(FullPath(exported)))
                        {
                            // A trailing "/" marks a folder entry in the zip.
                            zip.CreateEntry(entry + "/");
                        }
                        else
                        {
                            zip.CreateEntryFromFile(FullPath(exported), entry);
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }

        public Task ImportAssetsAsync(Stream stream)
        {
            string folder = GetCurrentFolderPath();
            using (ZipArchive zip = new ZipArchive(stream))
            {
                // Extracts into the current folder and overwrites existing files.
                zip.ExtractToDirectory(FullPath(folder), true);
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // Clears cached objects for overwritten paths so they are read again. For new
                    // paths, Find gives the default ID and Remove does nothing.
                    m_objects.Remove(Find(folder + "/" + entry.FullName.TrimEnd('/')));
                }
            }
            // The rescan adds new paths, and known paths keep their IDs.
            Scan(folder);
            return Task.CompletedTask;
        }

        private void CloseScene()
        {
            foreach (GameObject go in m_scene.Keys)
            {
                // Unity defers Destroy until the end of the frame.
                Destroy(go);
            }
            m_scene.Clear();
            CurrentSceneID = ID.Empty;
        }

        private string FullPath(string path) => m_projectPath + "/" + path;
        /// <summary>
        /// "Assets/A/B.mat" gives "Assets/A", and "Assets" gives null.
        /// </summary>
        private static string Parent(string path) => path.Contains('/') ? path.Substring(0, path.LastIndexOf('/')) : null;
        public ID Find(string path) => m_paths.FirstOrDefault(entry => entry.Value == path).Key;

        private ID Add(string path)
        {
            ID id = Find(path);
            if (id == ID.Empty)
            {
                // The pre-increment makes the first ID 1, so no new ID equals ID.Empty.
                id = new ID(++s_lastID);
                m_paths[id] = path;
            }
            return id;
        }

        private void Scan(string folder)
        {
            // Entries are sorted so that IDs are given out in a repeatable order. Subfolders are
            // scanned as soon as they are met.
            foreach (string entry in Directory.GetFileSystemEntries(FullPath(folder)).OrderBy(entry => entry))
            {
                string path = folder + "/" + Path.GetFileName(entry);
                Add(path);
                if (Directory.Exists(entry))
                {
                    Scan(path);
                }
            }
        }

        private void Write(string path, object value) => File.WriteAllText(FullPath(path), JsonSerializer.Serialize(value, s_json));
        private T Read<T>(string path) => JsonSerializer.Deserialize<T>(File.ReadAllText(FullPath(path)), s_json);

        /// <summary>
        /// Type holds the assembly-qualified name. Values is keyed by property name, and Components
        /// and Children are filled only for GameObjects.
        /// </summary>
        private class Node
        {
            public string Type;
            public string Name;
            public bool Active;
            public Dictionary<string, JsonElement> Values;
            public Node[] Components;
            public Node[] Children;
        }

        /// <summary>
        /// Public settable properties, leaving out those declared on Object and Component. The name
        /// is kept separately in Node.Name.
        /// </summary>
        private static IEnumerable<PropertyInfo> Properties(Type type) => type.GetProperties()
            .Where(p => p.GetSetMethod() != null && p.DeclaringType != typeof(Object) && p.DeclaringType != typeof(Component));

        private static Node Save(Object obj)
        {
            GameObject go = obj as GameObject;
            // A null object saves as null, so an empty object-valued property round-trips as null.
            // Object-valued properties nest their own Node.
            return obj == null ? null : new Node
            {
                Type = obj.GetType().AssemblyQualifiedName,
                Name = obj.name,
                Active = go?.activeSelf == true,
                Values = Properties(obj.GetType()).ToDictionary(p => p.Name, p => typeof(Object).IsAssignableFrom(p.PropertyType)
                    ? JsonSerializer.SerializeToElement(Save((Object)p.GetValue(obj)), s_json)
                    : JsonSerializer.SerializeToElement(p.GetValue(obj), p.PropertyType, s_json)),
                Components = go?.GetComponents<Component>().Select(Save).ToArray(),
                Children = go?.transform.Cast<Transform>().Select(child => Save(child.gameObject)).ToArray(),
            };
        }

        private static Object Load(Node node, Transform parent, Object obj = null)
        {
            if (node == null)
            {
                return null;
            }
            Type type = Type.GetType(node.Type);
            if (type == typeof(GameObject))
            {
                // The first saved component is the Transform, so the object is created with it and
                // then filled from that node.
                GameObject go = new GameObject(node.Name, Type.GetType(node.Components[0].Type));
                // Built while inactive, so components are not woken half-restored. The saved
                // active state is applied at the end.
                go.SetActive(false);
                go.transform.SetParent(parent);
                Load(node.Components[0], null, go.transform);
                foreach (Node component in node.Components.Skip(1))
                {
                    Load(component, null, go.AddComponent(Type.GetType(component.Type)));
                }
                foreach (Node child in node.Children)
                {
                    Load(child, go.transform);
                }
                go.SetActive(node.Active);
                return go;
            }
            // A passed-in object, such as a Transform or a freshly added component, is filled in
            // place. Otherwise a new instance is made with the parameterless constructor.
            obj = obj ?? (Object)Activator.CreateInstance(type);
            obj.name = node.Name;
            foreach (PropertyInfo p in Properties(type))
            {
                // Every current settable property needs a stored value, or the indexer throws
                // KeyNotFoundException.
                JsonElement value = node.Values[p.Name];
                // Object-valued properties are rebuilt recursively without a parent.
                p.SetValue(obj, typeof(Object).IsAssignableFrom(p.PropertyType) ? Load(value.Deserialize<Node>(s_json), null) : value.Deserialize(p.PropertyType, s_json));
            }
            return obj;
        }
    }
}
