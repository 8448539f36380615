/*
 * Awake must run before anything else here: it resolves the model from IOC and registers the
 * editor and a fresh WindowManager, and Start, OnDestroy and every forwarding member then rely on
 * that model. The forwarding members, events included, add no logic of their own, so tasks,
 * results and handler lists all belong to the model. OnDestroy unregisters the very instances
 * Awake registered. Busy state is a counter raised by SetBusy and lowered by disposing the scope
 * it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using UnityEngine;

namespace Battlehub.RTEditor
{
    /// <summary>
    /// The editor. Its asset members go to the model registered as "AssetDatabaseModel"; the
    /// selection, the busy state and the window manager are its own. It loads the default project
    /// once its extensions are initialised, and unloads it when it is destroyed.
    /// </summary>
    public class RuntimeEditor : RTEBase, IRuntimeEditor
    {
        /// <summary>
        /// Set only in Awake, so a member or event subscription used before Awake dereferences
        /// null.
        /// </summary>
        private IAssetDatabaseModel m_model;
        /// <summary>
        /// Held so OnDestroy can unregister the same instance it registered.
        /// </summary>
        private WindowManager m_windowManager;
        /// <summary>
        /// Number of open busy scopes: two SetBusy calls and one Dispose leave 1, so IsBusy stays
        /// true until the second scope is disposed.
        /// </summary>
        private int m_busy;

        public RuntimeSelection Selection { get; } = new RuntimeSelection();
        public bool IsBusy => m_busy > 0;

        private void Awake()
        {
            m_model = IOC.Resolve<IAssetDatabaseModel>("AssetDatabaseModel");
            IOC.Register<IRuntimeEditor>(this);
            IOC.Register<IWindowManager>(m_windowManager = new WindowManager());
            IsOpened = true;
        }

        /// <summary>
        /// The task is not awaited, so Start returns while the load may still run; the path is the
        /// string stored under the key, or persistentDataPath + "/Project" when nothing is stored
        /// there.
        /// </summary>
        private void Start() => m_model.LoadProjectAsync(PlayerPrefs.GetString("RuntimeEditor.DefaultProjectKey", Application.persistentDataPath + "/Project"));

        private void OnDestroy()
        {
            // Unregister the exact instances Awake registered; the unload task is not awaited, so
            // destruction goes on without waiting for unloading.
            IOC.Unregister<IRuntimeEditor>(this);
            IOC.Unregister<IWindowManager>(m_windowManager);
            m_model.UnloadProjectAsync();
        }

        /// <summary>
        /// Callers hold the returned scope, typically in a using block; IsBusy is true from this
        /// call until every scope handed out has been disposed.
        /// </summary>
        public IDisposable SetBusy()
        {
            m_busy++;
            return new BusyScope { Editor = this };
        }

        private class BusyScope : IDisposable
        {
            public RuntimeEditor Editor;

            public void Dispose()
            {
                // Clearing Editor makes Dispose idempotent: disposing one scope twice lowers the
                // counter once, so the count always equals the scopes not yet disposed.
                if (Editor != null)
                {
                    Editor.m_busy--;
                    Editor = null;
                }
            }
        }

        /// <summary>
        /// Handlers are stored on the model's events, not here, so they stay attached to that model
        /// and are removed only by passing the same delegate that was added.
        /// </summary>
        public event EventHandler LoadProject { add => m_model.LoadProject += value; remove => m_model.LoadProject -= value; }
        public event EventHandler BeforeUnloadProject { add => m_model.BeforeUnloadProject += value; remove => m_model.BeforeUnloadProject -= value; }
        public event EventHandler UnloadProject { add => m_model.UnloadProject += value; remove => m_model.UnloadProject -= value; }
        public event EventHandler<CreateFolderEventArgs> CreateFolder { add => m_model.CreateFolder += value; remove => m_model.CreateFolder -= value; }
        public event EventHandler<CreateAssetEventArgs> CreateAsset { add => m_model.CreateAsset += value; remove => m_model.CreateAsset -= value; }
        public event EventHandler<SaveAssetEventArgs> SaveAsset { add => m_model.SaveAsset += value; remove => m_model.SaveAsset -= value; }
        public event EventHandler<DeleteAssetsEventArgs> DeleteAssets { add => m_model.DeleteAssets += value; remove => m_model.DeleteAssets -= value; }

        public bool IsProjectLoaded => m_model.IsProjectLoaded;
        public ID RootFolderID => m_model.RootFolderID;
        /// <summary>
        /// Getter and setter both go to the model, so the current folder and the asset selection
        /// live there and not in Selection.
        /// </summary>
        public ID CurrentFolderID { get => m_model.CurrentFolderID; set => m_model.CurrentFolderID = value; }
        public ID CurrentSceneID => m_model.CurrentSceneID;
        public ID[] SelectedAssets { get => m_model.SelectedAssets; set => m_model.SelectedAssets = value; }
        public IEnumerable<IImportSourceModel> ImportSources => m_model.ImportSources;

        public Task LoadProjectAsync(string path) => m_model.LoadProjectAsync(path);
        public Task UnloadProjectAsync() => m_model.UnloadProjectAsync();
        public IEnumerable<ID> GetChildren(ID id) => m_model.GetChildren(id);
        public bool IsScene(ID id) => m_model.IsScene(id);
        public string GetDisplayName(ID id) => m_model.GetDisplayName(id);
        public string GetPath(ID id) => m_model.GetPath(id);
        public string GetPath(ID folderID, string name, string ext = null) => m_model.GetPath(folderID, name, ext);
        public string GetCurrentFolderPath() => m_model.GetCurrentFolderPath();
        public string GetSceneExt() => m_model.GetSceneExt();
        public string GetUniquePath(ID folderID, string name) => m_model.GetUniquePath(folderID, name);
        public ID GetAssetID(UnityEngine.Object obj) => m_model.GetAssetID(obj);
        public bool Exists(string path) => m_model.Exists(path);
        public bool CanCreatePrefab(GameObject go) => m_model.CanCreatePrefab(go);
        public Task<ID> CreateFolderAsync(string path) => m_model.CreateFolderAsync(path);
        /// <summary>
        /// Every optional argument is passed on explicitly, so the defaults declared here apply and
        /// the model's own defaults, if any, never do through this method.
        /// </summary>
        public Task<ID> CreateAssetAsync(UnityEngine.Object obj, string path = null, bool overwrite = false, bool select = false, bool keepObject = true, bool uniqueName = false)
            => m_model.CreateAssetAsync(obj, path, overwrite, select, keepObject, uniqueName);
        public Task SaveAssetAsync(ID id) => m_model.SaveAssetAsync(id);
        public Task DeleteAssetAsync(string path) => m_model.DeleteAssetAsync(path);
        public Task DeleteAssetAsync(ID id) => m_model.DeleteAssetAsync(id);
        public Task DeleteAssetsAsync(IEnumerable<ID> ids) => m_model.DeleteAssetsAsync(ids);
        public void AddImportSource(IImportSourceModel importSource) => m_model.AddImportSource(importSource);
        public void RemoveImportSource(IImportSourceModel importSource) => m_model.RemoveImportSource(importSource);
        public void AddExternalAssetLoader(string loaderID, IExternalAssetLoaderModel loader) => m_model.AddExternalAssetLoader(loaderID, loader);
        public void RemoveExternalAssetLoader(string loaderID) => m_model.RemoveExternalAssetLoader(loaderID);
        public Task<ID> ImportExternalAssetAsync(ID folderID, object key, string loaderID, string name) => m_model.ImportExternalAssetAsync(folderID, key, loaderID, name);
        public Task InstantiateAssetsAsync(ID[] ids, Transform parent = null) => m_model.InstantiateAssetsAsync(ids, parent);
        public void AddGameObjectToHierarchy(GameObject go, bool saveObject = true) => m_model.AddGameObjectToHierarchy(go, saveObject);
        public Task SaveCurrentSceneAsync(string path) => m_model.SaveCurrentSceneAsync(path);
        public Task OpenSceneAsync(string path) => m_model.OpenSceneAsync(path);
        public Task OpenSceneAsync(ID id) => m_model.OpenSceneAsync(id);
        public Task ExportAssetsAsync(IEnumerable<ID> ids, Stream stream, bool leaveOpen = false) => m_model.ExportAssetsAsync(ids, stream, leaveOpen);
        public Task ImportAssetsAsync(Stream stream) => m_model.ImportAssetsAsync(stream);
    }
}
