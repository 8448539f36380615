/*
 * Declares the asset database contract that the editor works through, along with its companions.
 * Loaders turn a stored key into an object, and import sources list assets by group key. The event
 * argument types carry the IDs of the assets concerned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTEditor.Models
{
    /// <summary>
    /// The project's folders and assets, and the open scene. Paths are "/"-separated and start at
    /// the root folder "Assets".
    /// </summary>
    public interface IAssetDatabaseModel
    {
        /// <summary>
        /// LoadProject follows a load. BeforeUnloadProject comes while the project is still loaded,
        /// and UnloadProject comes after its state is gone.
        /// </summary>
        event EventHandler LoadProject;
        event EventHandler BeforeUnloadProject;
        event EventHandler UnloadProject;
        event EventHandler<CreateFolderEventArgs> CreateFolder;
        event EventHandler<CreateAssetEventArgs> CreateAsset;
        event EventHandler<SaveAssetEventArgs> SaveAsset;
        event EventHandler<DeleteAssetsEventArgs> DeleteAssets;

        bool IsProjectLoaded { get; }
        ID RootFolderID { get; }
        ID CurrentFolderID { get; set; }
        ID CurrentSceneID { get; }
        ID[] SelectedAssets { get; set; }
        IEnumerable<IImportSourceModel> ImportSources { get; }

        Task LoadProjectAsync(string path);
        Task UnloadProjectAsync();

        IEnumerable<ID> GetChildren(ID id);
        bool IsScene(ID id);
        string GetDisplayName(ID id);
        string GetPath(ID id);
        string GetPath(ID folderID, string name, string ext = null);
        string GetCurrentFolderPath();
        string GetSceneExt();
        string GetUniquePath(ID folderID, string name);
        ID GetAssetID(UnityEngine.Object obj);
        bool Exists(string path);
        bool CanCreatePrefab(GameObject go);

        Task<ID> CreateFolderAsync(string path);
        Task<ID> CreateAssetAsync(UnityEngine.Object obj, string path = null, bool overwrite = false, bool select = false, bool keepObject = true, bool uniqueName = false);
        Task SaveAssetAsync(ID id);
        Task DeleteAssetAsync(string path);
        Task DeleteAssetAsync(ID id);
        Task DeleteAssetsAsync(IEnumerable<ID> ids);

        void AddImportSource(IImportSourceModel importSource);
        void RemoveImportSource(IImportSourceModel importSource);
        void AddExternalAssetLoader(string loaderID, IExternalAssetLoaderModel loader);
        void RemoveExternalAssetLoader(string loaderID);
        Task<ID> ImportExternalAssetAsync(ID folderID, object key, string loaderID, string name);
        /// <summary>
        /// IDs that cannot be turned into objects are passed over.
        /// </summary>
        Task InstantiateAssetsAsync(ID[] ids, Transform parent = null);

        void AddGameObjectToHierarchy(GameObject go, bool saveObject = true);
        Task SaveCurrentSceneAsync(string path);
        Task OpenSceneAsync(string path);
        Task OpenSceneAsync(ID id);

        Task ExportAssetsAsync(IEnumerable<ID> ids, Stream stream, bool leaveOpen = false);
        Task ImportAssetsAsync(Stream stream);
    }

    public interface IExternalAssetLoaderModel
    {
        /// <summary>
        /// The key is the text stored at import. The result is placed in the hierarchy only when it
        /// is a GameObject.
        /// </summary>
        Task<object> LoadAsync(string key, object root, IProgress<float> progress = null);
        void Release(object obj);
    }

    public interface IImportSourceModel
    {
        bool IsEnabled { get; }
        string LoaderID { get; }
        int SortIndex { get; }
        string DisplayName { get; }
        /// <summary>
        /// Each asset returned carries the key and name that ImportExternalAssetAsync takes.
        /// </summary>
        Task<IImportAsset[]> GetAssetsAsync(string groupKey);
    }

    public interface IImportAsset
    {
        object Key { get; }
        string Name { get; }
    }

    public class ImportAsset : IImportAsset
    {
        public object Key { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Name is the last segment of the path, so "Models/Tree.fbx" gives "Tree.fbx". Key is kept
        /// as given.
        /// </summary>
        public ImportAsset(string groupKey, string path, object key)
        {
            Name = Path.GetFileName(path);
            Key = key;
        }
    }

    /// <summary>
    /// Shared base for events that concern one asset ID.
    /// </summary>
    public class AssetEventArgs : EventArgs
    {
        public ID AssetID { get; private set; }

        public AssetEventArgs(ID assetID) => AssetID = assetID;
    }

    public class CreateFolderEventArgs : AssetEventArgs
    {
        public CreateFolderEventArgs(ID assetID) : base(assetID) { }
    }

    public class CreateAssetEventArgs : AssetEventArgs
    {
        public CreateAssetEventArgs(ID assetID) : base(assetID) { }
    }

    public class SaveAssetEventArgs : AssetEventArgs
    {
        public SaveAssetEventArgs(ID assetID) : base(assetID) { }
    }

    /// <summary>
    /// AssetID[i] is a deleted asset; ChildrenID[i] the assets that went with it.
    /// </summary>
    public class DeleteAssetsEventArgs : EventArgs
    {
        public IList<ID> AssetID { get; private set; }
        public IList<IList<ID>> ChildrenID { get; private set; }

        /// <summary>
        /// Both lists are kept as the references passed in, and their entries pair up by index.
        /// </summary>
        public DeleteAssetsEventArgs(IList<ID> assetID, IList<IList<ID>> childrenID)
        {
            AssetID = assetID;
            ChildrenID = childrenID;
        }
    }
}
