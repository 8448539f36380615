/*
 * Demo editor extension that registers itself as both an import source and an external asset
 * loader under the ID "DemoGameAssetsLoader". It serves objects from a serialized array.
 * GetAssetsAsync lists them by name, and LoadAsync finds one by the file-name part of a key,
 * clones it under a given Transform and renames the clone to the full key. Release destroys such
 * clones. OnInit registers with the editor and OnCleanup unregisters, using the editor reference
 * kept from OnInit.
 */
using Battlehub.RTCommon;

using System.Threading.Tasks;
using System.IO;
using System.Linq;

using UnityEngine;

using Battlehub.RTEditor.Models;
using System;

namespace Battlehub.RTEditor.Demo
{
    public class DemoGameAssetsLoader : EditorExtension, IExternalAssetLoaderModel, IImportSourceModel
    {
        /// <summary>
        /// Matched by object name in LoadAsync, so if two entries share a name only the first can
        /// ever be loaded.
        /// </summary>
        [SerializeField]
        private UnityEngine.Object[] m_assets;
        private IRuntimeEditor m_editor;

        protected override void OnInit()
        {
            m_editor = IOC.Resolve<IRuntimeEditor>();
            m_editor.AddImportSource(this);
            // The same ID must be passed to RemoveExternalAssetLoader and is the string
            // DemoSceneCreator uses to find this source.
            m_editor.AddExternalAssetLoader(LoaderID, this);
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            m_editor.RemoveImportSource(this);
            m_editor.RemoveExternalAssetLoader(LoaderID);
            m_editor = null;
        }

        public Task<object> LoadAsync(string key, object root, IProgress<float> progress = null)
        {
            Transform parent = root as Transform;

            // GetFileName drops any folder part, so key "DemoGame/Game" matches an asset named
            // "Game"; with no match the task yields null and nothing is instantiated.
            UnityEngine.Object asset = m_assets.Where(m => m.name == Path.GetFileName(key)).FirstOrDefault();
            if(asset != null)
            {
                asset = Instantiate(asset, parent);
                asset.name = key; // don't change path
            }

            return Task.FromResult((object)asset);
        }

        public void Release(object obj)
        {
            UnityEngine.Object asset = obj as UnityEngine.Object;
            if (asset != null)
            {
                Destroy(asset);
            }
        }

        public bool IsEnabled => true;

        public string LoaderID => "DemoGameAssetsLoader";

        public int SortIndex => int.MaxValue;

        public string DisplayName => "Demo Game Assets";

        public Task<IImportAsset[]> GetAssetsAsync(string groupKey)
        {
            IImportAsset[] assets = new IImportAsset[m_assets.Length];
            for (int i = 0; i < m_assets.Length; ++i)
            {
                string path = m_assets[i].name ?? "";
                string key = m_assets[i].name;
                // Key and path are both the asset name, which is exactly what LoadAsync later
                // matches against.
                assets[i] = new ImportAsset(groupKey, path, key);
            }

            return Task.FromResult(assets);
        }
    }

}
