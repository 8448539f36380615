using Battlehub.RTCommon;
using Battlehub.UIControls.Dialogs;
using Battlehub.UIControls.MenuControl;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Battlehub.RTEditor.Examples.Scene33
{
    /// <summary>
    /// This is a simple script that adds an "Example" menu to the editor toolbar. 
    /// The "Example" menu contains a commands that exports/imports selected assets
    /// </summary>
    [MenuDefinition]
    public class ExportAndImportAssetExampleMenu : EditorExtension
    {
        /// <summary>
        /// Editor window manager
        /// </summary>
        private IWindowManager m_wm;
        /// <summary>
        /// Editor instance used in methods listed below and for busy control
        /// </summary>
        private IRuntimeEditor m_editor;

        protected override void OnInit()
        {
            base.OnInit();
            m_wm = IOC.Resolve<IWindowManager>();
            m_editor = IOC.Resolve<IRuntimeEditor>();
        }
        protected override void OnCleanup()
        {
            base.OnCleanup();
            m_wm = null;
            m_editor = null;
        }

        /// <summary>
        /// Creates a new asset upon clicking on the "Example/Create Asset" menu item
        /// </summary>
        [MenuCommand("Example/Create Asset")]
        public async void CreateAsset()
        {
            GameObject tempRoot = new GameObject();
            // The parent stays inactive, so the primitive parented under it below is inactive in
            // the hierarchy while it only serves as the source for the prefab.
            tempRoot.SetActive(false);

            PrimitiveType[] primitiveTypes = new[] { PrimitiveType.Cube, PrimitiveType.Sphere, PrimitiveType.Capsule };
            // The integer overload of Random.Range excludes its maximum, so the index is 0, 1 or
            // 2.
            GameObject go = GameObject.CreatePrimitive(primitiveTypes[UnityEngine.Random.Range(0, primitiveTypes.Length)]);
            go.transform.SetParent(tempRoot.transform);
            go.AddComponent<ExposeToEditor>();
            // In Unity, reading .mesh and .material gives per-object copies, so the renaming and
            // recolouring below leave the shared built-in primitive assets unchanged.
            go.GetComponent<MeshFilter>().mesh.name = go.name + " Mesh";

            Material material = go.GetComponent<MeshRenderer>().material;
            material.name = go.name + " Material";
            material.color = UnityEngine.Random.ColorHSV();

            // A unique name keeps a second click from colliding with an earlier prefab of the same
            // name in the root folder.
            string path = m_editor.GetUniquePath(m_editor.RootFolderID, go.name + ".prefab");
            using (m_editor.SetBusy())
            {
                await m_editor.CreateAssetAsync(go, path, false, true, false, true);
                // This runs only after the asset is created. Destroying the root also destroys the
                // primitive parented under it.
                Object.Destroy(tempRoot);
            }
        }

        /// <summary>
        /// Enables the "Example/Export Assets" menu item only when assets are selected.
        /// </summary>
        [MenuCommand("Example/Export Assets", validate: true)]
        public bool CanExportAsset()
        {
            return m_editor.SelectedAssets.Length > 0;
        }
        
        /// <summary>
        /// Shows "SaveFile" dialog upon clicking on the "Example/Export Assets" menu item
        /// </summary>
        [MenuCommand("Example/Export Assets")]
        public void ExportAssets()
        {
            IWindowManager wm = IOC.Resolve<IWindowManager>();
            wm.CreateDialogWindow(BuiltInWindowNames.SaveFile, "Export Assets",
                async (dialog, args) =>
                {
                    await ExportAssetsAsync();
                }, null, 250, 250, 700, 400, true);
            ISaveFileDialog saveFileDialog = IOC.Resolve<ISaveFileDialog>();
            saveFileDialog.Extensions = new[] { ".zip" };
            // ExportAssetsAsync reads the chosen file name back from this dialog's Path.
            saveFileDialog.Path = "Assets.zip";
        }
        /// <summary>
        /// Exports selected assets into the "Assets.zip" archive file
        /// </summary>
        private async Task ExportAssetsAsync()
        {
            ISaveFileDialog saveFileDialog = IOC.Resolve<ISaveFileDialog>();
            // File.OpenWrite does not truncate, so writing over a longer old archive would leave
            // its trailing bytes in the new file.
            if (File.Exists(saveFileDialog.Path))
            {
                File.Delete(saveFileDialog.Path);
            }
            // The stream stays open until the export has finished, and the busy indicator is
            // released inside it even if the export throws.
            using (FileStream fs = File.OpenWrite(saveFileDialog.Path))
            {
                using (m_editor.SetBusy())
                {
                    await m_editor.ExportAssetsAsync(m_editor.SelectedAssets, fs, true);
                }
            }
        }

        /// <summary>
        /// Shows "OpenFile" dialog upon clicking on the "Example/Import Assets" menu item. 
        /// The ImportAssetsAsync method below will be called when the user clicks on the
        /// "Ok" button and selects the .zip file
        /// </summary>
        [MenuCommand("Example/Import Assets")]
        public void ImportAssets()
        {
            IWindowManager wm = IOC.Resolve<IWindowManager>();
            wm.CreateDialogWindow(BuiltInWindowNames.OpenFile, "Import Assets",
                async (dialog, args) =>
                {
                    await ImportAssetsAsync();
                }, null, 250, 250, 700, 400, true);

            IOpenFileDialog openFileDialog = IOC.Resolve<IOpenFileDialog>();
            // ImportAssetsAsync reads the chosen file from this dialog's Path.
            openFileDialog.Extensions = new[] { ".zip" };
        }
        /// <summary>
        /// Imports or re-imports assets from the .zip archive
        /// </summary>
        private async Task ImportAssetsAsync()
        {
            IOpenFileDialog openFileDialog = IOC.Resolve<IOpenFileDialog>();
            using (FileStream fs = File.OpenRead(openFileDialog.Path))
            {
                using (m_editor.SetBusy())
                {
                    await m_editor.ImportAssetsAsync(fs);
                }
            }
        }
    }
}
