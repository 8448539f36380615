/*
 * Builds or reopens a demo scene once the editor has a project. OnInit subscribes to LoadProject
 * and also runs the setup at once if a project is already loaded. Setup looks for a DemoScene
 * asset in the root folder. If it is missing, setup recreates the DemoGame folder and imports
 * every asset listed by the "DemoGameAssetsLoader" import source. It then adds a directional
 * light, instantiates the imported "Main Camera" and "Game" assets and saves the scene. If the
 * scene exists, setup reopens the current scene, or the demo scene when none is current.
 */
using System.Threading.Tasks;

using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;

using UnityEngine;

#pragma warning disable

using System.Collections.Generic;
using System.Linq;

namespace Battlehub.RTEditor.Demo
{

    public class DemoSceneCreator : EditorExtension
    {
        private IRuntimeEditor m_editor;

        /// <summary>
        /// Subscribing before the IsProjectLoaded check covers both a project that is already open
        /// and one loaded later.
        /// </summary>
        protected async override void OnInit()
        {
            m_editor = IOC.Resolve<IRuntimeEditor>();
            m_editor.LoadProject += OnLoadProject;
            
            if(m_editor.IsProjectLoaded)
            {
                await InitializeDemoScene();
            }
        }

        protected override void OnCleanup()
        {
            m_editor.LoadProject -= OnLoadProject;
            m_editor = null;
        }

        private async void OnLoadProject(object sender, System.EventArgs e)
        {
            await InitializeDemoScene();
        }

        private async Task InitializeDemoScene()
        {
            ID assetFolderID =  m_editor.RootFolderID;
            string demoFolderPath = m_editor.GetPath(assetFolderID, "DemoGame");
            string demoScenePath = m_editor.GetPath(assetFolderID, "DemoScene", m_editor.GetSceneExt());
            
            if (!m_editor.Exists(demoScenePath))
            {
                // Any DemoGame folder that exists without the scene is removed, so the import
                // always starts from an empty folder.
                await m_editor.DeleteAssetAsync(demoFolderPath);
                ID demoFolderID = await m_editor.CreateFolderAsync(demoFolderPath);

                string loaderID = "DemoGameAssetsLoader";
                // Requires an import source with this LoaderID to be registered before setup runs;
                // the "Default" group key is passed through to the listed assets.
                IImportAsset[] assets = await m_editor.ImportSources.Where(importSource => importSource.LoaderID == loaderID).FirstOrDefault().GetAssetsAsync("Default");
                Dictionary<object, ID> keyToID = new Dictionary<object, ID>();
                foreach(IImportAsset asset in assets)
                {
                    // With DemoGameAssetsLoader the key is the asset name, e.g. "Game";
                    // keyToID.Add throws if two assets share a key.
                    object key = asset.Key.ToString();
                    string name = asset.Name;
                    ID assetID = await m_editor.ImportExternalAssetAsync(demoFolderID, key, loaderID, name);
                    keyToID.Add(key, assetID);
                }

                //Create and add Light to Scene
                m_editor.AddGameObjectToHierarchy(CreateLight(), saveObject: true);

                // A missing name leaves the default ID in camId or gameId rather than failing
                // here.
                keyToID.TryGetValue("Main Camera", out ID camId);
                keyToID.TryGetValue("Game", out ID gameId);
                // Null parent places both instances at the scene root before the scene is saved
                // under demoScenePath.
                await m_editor.InstantiateAssetsAsync(new[] { camId, gameId }, parent: null);
                await m_editor.SaveCurrentSceneAsync(demoScenePath);
            }
            else if(m_editor.CurrentSceneID == ID.Empty)
            {
                // No current scene yet, so the saved demo scene is opened.
                await m_editor.OpenSceneAsync(demoScenePath);
            }
            else
            {
                await m_editor.OpenSceneAsync(m_editor.CurrentSceneID);
            }
        }

        private static GameObject CreateLight()
        {
            // Placed 10 units up and tilted 45 degrees on X and Y; position does not affect a
            // directional light, but the rotation sets its direction.
            GameObject light = new GameObject("Light")
            {
                transform =
                    {
                        rotation = Quaternion.Euler(45, 45, 0),
                        position = new Vector3(0, 10, 0),
                    }
            };

            light.AddComponent<ExposeToEditor>();
            light.AddComponent<Light>().type = LightType.Directional;
            return light;

        }
    }


}
