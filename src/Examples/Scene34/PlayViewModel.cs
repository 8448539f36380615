/*
 * Loads a default project when enabled, lists the scenes in its root folder for a bound view, and
 * opens the scene the user selects. The project path comes from PlayerPrefs under a fixed key,
 * falling back to a "Project" folder under the persistent data path. Disabling the component
 * unloads the project. Quitting the application only drops the model reference, so the OnDisable
 * that follows skips the unload. OpenScene hides the list and the close button while a scene
 * opens, then brings the close button back after a short delay.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using UnityEngine;
using UnityWeld.Binding;

namespace Battlehub.RTEditor.Examples.Scene34
{
    [Binding]
    public class PlayViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters call this only when their value actually changes.
        /// </summary>
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private string m_projectName;
        [Binding]
        public string ProjectName
        {
            get { return m_projectName; }
            set
            {
                if (m_projectName != value)
                {
                    m_projectName = value;
                    RaisePropertyChanged("ProjectName");
                }
            }
        }

        private bool m_hasScenes;
        [Binding]
        public bool HasScenes
        {
            get { return m_hasScenes; }
            set
            {
                if (m_hasScenes != value)
                {
                    m_hasScenes = value;
                    RaisePropertyChanged("HasScenes");
                }
            }
        }

        private SceneItemsSource m_scenes;
        [Binding]
        public SceneItemsSource Scenes
        {
            get { return m_scenes; }
            set
            {
                if (m_scenes != value)
                {
                    m_scenes = value;
                    RaisePropertyChanged("Scenes");
                }
            }
        }

        private SceneItem m_selectedScene;
        [Binding]
        public SceneItem SelectedScene
        {
            get { return m_selectedScene; }
            set
            {
                if (m_selectedScene != value)
                {
                    m_selectedScene = value;
                    RaisePropertyChanged("SelectedScene");
                }
            }
        }

        private bool m_showScenesList = true;
        [Binding]
        public bool ShowScenesList
        {
            get { return m_showScenesList; }
            set
            {
                if (m_showScenesList != value)
                {
                    m_showScenesList = value;
                    RaisePropertyChanged("ShowScenesList");
                }
            }
        }

        private bool m_showCloseButton;
        [Binding]
        public bool ShowCloseButton
        {
            get { return m_showCloseButton; }
            set
            {
                if (m_showCloseButton != value)
                {
                    m_showCloseButton = value;
                    RaisePropertyChanged("ShowCloseButton");
                }
            }
        }

        private IAssetDatabaseModel m_assetDatabaseModel = null;

        /// <summary>
        /// Because this is async void, Unity's call returns at the first await, and Scenes,
        /// HasScenes and the visibility flags are assigned only after loading finishes.
        /// </summary>
        private async void OnEnable()
        {
            m_assetDatabaseModel = IOC.Resolve<IAssetDatabaseModel>("AssetDatabaseModel");

            string defaultProjectServerPath = PlayerPrefs.GetString("RuntimeEditor.DefaultProjectKey", Application.persistentDataPath + "/Project");
            // For a path ending in "/Project", ProjectName becomes "Project".
            ProjectName = Path.GetFileName(defaultProjectServerPath);
            await m_assetDatabaseModel.LoadProjectAsync(defaultProjectServerPath);
            ID rootFolderID = m_assetDatabaseModel.RootFolderID;
            // Only direct children of the root folder are checked, so scenes in subfolders are not
            // listed. Where and Select are deferred, so Any() below runs the filter again instead
            // of reusing the items passed to SceneItemsSource.
            var scenesIEnumerable = m_assetDatabaseModel.GetChildren(rootFolderID)
                .Where(id => m_assetDatabaseModel.IsScene(id))
                .Select(id => new SceneItem(id, m_assetDatabaseModel.GetDisplayName(id)));

            Scenes = new SceneItemsSource(scenesIEnumerable);
            HasScenes = scenesIEnumerable.Any();
            ShowScenesList = true;
            ShowCloseButton = true;
        }

        private void OnDisable()
        {
            if (m_assetDatabaseModel != null)
            {
                // The unload task is not awaited; OnDisable returns while unloading continues.
                m_assetDatabaseModel.UnloadProjectAsync();
                m_assetDatabaseModel = null;
            }
        }

        private void OnApplicationQuit()
        {
            // Unity calls OnApplicationQuit before OnDisable. With the field null, OnDisable skips
            // the unload during shutdown.
            m_assetDatabaseModel = null;
        }

        [Binding]
        public async void OpenScene()
        {
            // Without a selection there is nothing to open, and the list stays visible.
            if (SelectedScene == null)
            {
                return;
            }

            // The list and close button stay hidden for the whole time the scene opens.
            ShowScenesList = false;
            ShowCloseButton = false;
            await m_assetDatabaseModel.OpenSceneAsync(SelectedScene.ID);
            // Keeps the close button hidden for 500 ms after the scene reports it has opened.
            await Task.Delay(500);
            ShowCloseButton = true;
        }
    }

}
