/*
 * Adds an "Example" menu to the runtime editor whose commands create, update and delete folders,
 * prefabs, materials and selected assets through the editor's async asset API, and logs the
 * editor's folder, asset, save and delete events. OnInit resolves the editor and window manager
 * and subscribes the four log handlers. OnCleanup unsubscribes them and clears both references, so
 * commands and handlers depend on running between those two calls. Each command wraps its awaited
 * editor call in a SetBusy scope. Each method whose MenuCommand attribute passes true returns a
 * bool and serves as the check for the item with the same path.
 */
using System;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using Battlehub.UIControls.Dialogs;
using Battlehub.UIControls.MenuControl;

using UnityEngine;

namespace Battlehub.RTEditor.Examples.Scene32
{
    //Extend editor's menu
    [MenuDefinition]
    public class FolderAndAssetExampleMenu : EditorExtension
    {
        private IRuntimeEditor m_editor;
        private IWindowManager m_wm;

        protected override void OnInit()
        {
            m_editor = IOC.Resolve<IRuntimeEditor>();
            m_editor.CreateFolder += OnCreateFolder;
            m_editor.CreateAsset += OnCreateAsset;
            m_editor.SaveAsset += OnSaveAsset;
            m_editor.DeleteAssets += OnDeleteAssets;
            m_wm = IOC.Resolve<IWindowManager>();
        }

        protected override void OnCleanup()
        {
            //unsubscribe from event when extension destroyed
            m_editor.CreateFolder -= OnCreateFolder;
            m_editor.CreateAsset -= OnCreateAsset;
            m_editor.SaveAsset -= OnSaveAsset;
            m_editor.DeleteAssets -= OnDeleteAssets;
            m_editor = null;
            m_wm = null;
        }

        /// <summary>
        /// Joins the current folder path, a slash, the name and the extension, so GetPath("My
        /// Folder") gives the current folder path followed by "/My Folder". A null extension adds
        /// nothing, because string concatenation treats null as empty.
        /// </summary>
        private string GetPath(string name, string ext = null)
        {
            return m_editor.GetCurrentFolderPath() + "/" + name + ext;
        }

        //Add menu item 'Example/Create Folder' to Editor's menu
        [MenuCommand("Example/Create Folder")]
        public void CreateFolder()
        {
            // The callback builds the path from the text in args.Text. If anything already exists
            // at that path, the callback does nothing and shows no message.
            m_wm.Prompt("Enter Folder Name", "My Folder", async (sender, args) =>
            {
                string path = GetPath(args.Text);
                if (!m_editor.Exists(path))
                {
                    using (m_editor.SetBusy())
                    {
                        await m_editor.CreateFolderAsync(path);
                    }
                }
            });
        }

        [MenuCommand("Example/Delete Folder")]
        public void DeleteFolder()
        {
            // Exists is the only test before DeleteAssetAsync is called with the path. A missing
            // name produces an error box instead.
            m_wm.Prompt("Enter Folder Name", "My Folder", async (sender, args) =>
            {
                string path = GetPath(args.Text);
                if (m_editor.Exists(path))
                {
                    using (m_editor.SetBusy())
                    {
                        await m_editor.DeleteAssetAsync(path);
                    }
                }
                else
                {
                    m_wm.MessageBox("Error", "A folder named '" + args.Text + "' is not in the current folder");
                }

            });

        }

        /// <summary>
        /// The check returns false while the current folder is the root, so this command never
        /// targets the root folder.
        /// </summary>
        [MenuCommand("Example/Delete Current Folder", true)]
        public bool CanDeleteCurrentFolder()
        {
            return m_editor.CurrentFolderID != m_editor.RootFolderID;
        }

        [MenuCommand("Example/Delete Current Folder")]
        public async void DeleteCurrentFolder()
        {
            using (m_editor.SetBusy())
            {
                ID assetID = m_editor.CurrentFolderID;
                await m_editor.DeleteAssetAsync(assetID);
            }
        }

        [MenuCommand("Example/Create Prefab", true)]
        public bool CanCreatePrefab()
        {
            // The active game object may be null when nothing is selected. CanCreatePrefab decides
            // what that means.
            GameObject go = m_editor.Selection.activeGameObject;
            return m_editor.CanCreatePrefab(go);
        }

        [MenuCommand("Example/Create Prefab")]
        public async void CreatePrefab()
        {
            using (m_editor.SetBusy())
            {
                GameObject go = m_editor.Selection.activeGameObject;
                await m_editor.CreateAssetAsync(go);
            }
        }

        [MenuCommand("Example/Create Material")]
        public async void CreateMaterial()
        {
            // Instantiating a copy means the name, colour and texture changes below apply to the
            // new material and not to the shared default. Resources.Load returns null if no "Duck"
            // texture is found.
            Material mat = UnityEngine.Object.Instantiate(RenderPipelineInfo.DefaultMaterial);
            mat.name = "Material";
            mat.Color(Color.green);
            mat.MainTexture(Resources.Load<Texture2D>("Duck"));

            using (m_editor.SetBusy())
            {
                await m_editor.CreateAssetAsync(mat);
            }
        }

        [MenuCommand("Example/Update Material", true)]
        public bool CanUpdateMaterial()
        {
            return m_editor.Selection.activeObject is Material;
        }

        [MenuCommand("Example/Update Material")]
        public async void UpdateMaterial()
        {
            // The cast relies on CanUpdateMaterial having confirmed that the active object is a
            // Material.
            Material mat = (Material)m_editor.Selection.activeObject;
            mat.Color(UnityEngine.Random.ColorHSV());

            // ID.Empty means the material is not a stored asset. In that case the new colour stays
            // in memory and nothing is saved.
            ID assetID = m_editor.GetAssetID(mat);
            if (assetID != ID.Empty)
            {
                using (m_editor.SetBusy())
                {
                    await m_editor.SaveAssetAsync(assetID);
                }
            }
        }

        [MenuCommand("Example/Delete Selected", true)]
        public bool CanDeleteSelected()
        {
            // Both conditions must hold. For example, a selection of the root folder plus one
            // other folder fails the second test and gives false.
            return m_editor.SelectedAssets.Length > 0 && 
                   !m_editor.SelectedAssets.Contains(m_editor.RootFolderID);
        }

        [MenuCommand("Example/Delete Selected")]
        public async void DeleteSelected()
        {
            using (m_editor.SetBusy())
            {
                ID[] ids = m_editor.SelectedAssets;
                await m_editor.DeleteAssetsAsync(ids);
            }
        }

        private void OnCreateFolder(object sender, CreateFolderEventArgs e)
        {
            // The path is looked up from the asset ID when the event is handled, not taken from
            // the event args.
            Debug.Log(string.Format("On Create Folder (ID: {0} Path: {1})", 
                e.AssetID,
                m_editor.GetPath(e.AssetID)));
        }

        private void OnCreateAsset(object sender, CreateAssetEventArgs e)
        {
            Debug.Log(string.Format("On Create Asset (ID: {0} Path: {1})", 
                e.AssetID, 
                m_editor.GetPath(e.AssetID)));
        }

        private void OnSaveAsset(object sender, SaveAssetEventArgs e)
        {
            Debug.Log(string.Format("On Save Asset (ID: {0} Path: {1})", 
                e.AssetID,
                m_editor.GetPath(e.AssetID)));
        }

        private void OnDeleteAssets(object sender, DeleteAssetsEventArgs e)
        {
            // AssetID and ChildrenID are read as parallel lists. For index i, ChildrenID[i] holds
            // the children of the asset AssetID[i], and its count is what gets logged.
            for(int i = 0; i < e.AssetID.Count; ++i)
            {
                ID assetID = e.AssetID[i];            
                Debug.Log(string.Format("On Delete Asset (ID: {0}, Children Count: {1})",
                    assetID,
                    e.ChildrenID[i].Count));
            }
        }
    }
}
