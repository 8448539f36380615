/*
 * Drives the menu and splash flow for a runtime editor scene through bound properties that control
 * the splash text, the visibility of the menu and its controls, and the play state. CreateEditor
 * or BeginPlay hides the menu controls, sets a pending flag and shows "Loading...". When the bound
 * view calls OnSplashScreenLoaded, that flag decides whether an editor is cloned from the prefab
 * or playing starts. The asset database model's LoadProject event clears the flags, and its unload
 * events restore the menu controls only while no editor instance exists. On Awake the component
 * registers itself in IOC as IRTEState and subscribes to the model; OnDestroy undoes both.
 */
using System;
using System.ComponentModel;
using Battlehub.RTCommon;
using Battlehub.RTEditor.Models;
using UnityEngine;
using UnityWeld.Binding;

namespace Battlehub.RTEditor.Examples.Scene34
{
    [Binding]
    public class NavigationViewModel : MonoBehaviour, INotifyPropertyChanged, IRTEState
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter calls this only after the backing field really changes, so bound views get
        /// no notification for repeated assignments of the same value.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Created receives the freshly instantiated editor. Destroyed receives the same instance
        /// after Destroy has been requested and before m_editor is cleared.
        /// </summary>
        public event Action<object> Created;
        public event Action<object> Destroyed;
        

        private string m_splashScreenText;
        [Binding]
        public string SplashScreenText
        {
            get { return m_splashScreenText; }
            set
            {
                if (m_splashScreenText != value)
                {
                    m_splashScreenText = value;
                    RaisePropertyChanged("SplashScreenText");
                }
            }
        }

        private bool m_isMenuVisible = true;
        [Binding]
        public bool IsMenuVisible
        {
            get { return m_isMenuVisible; }
            set
            {
                if(m_isMenuVisible != value)
                {
                    m_isMenuVisible = value;
                    RaisePropertyChanged("IsMenuVisible");
                }
            }
        }

        private bool m_isMenuControlsVisible = true;
        [Binding]
        public bool IsMenuControlsVisible
        {
            get { return m_isMenuControlsVisible; }
            set
            {
                if(m_isMenuControlsVisible != value)
                {
                    m_isMenuControlsVisible = value;
                    RaisePropertyChanged("IsMenuControlsVisible");
                }
            }
        }

        private bool m_isPlaying;
        [Binding]
        public bool IsPlaying
        {
            get { return m_isPlaying; }
            set
            {
                if(m_isPlaying != value)
                {
                    m_isPlaying = value;
                    RaisePropertyChanged("IsPlaying");
                }
            }
        }

        [SerializeField]
        private RTEBase m_editorPrefab = null;
        /// <summary>
        /// Live clone of m_editorPrefab. IsCreated and both unload handlers treat a non-null value
        /// as an open editor.
        /// </summary>
        private RTEBase m_editor = null;
        public bool IsCreated
        {
            get { return m_editor != null; }
        }

        private IAssetDatabaseModel m_assetDatabaseModel = null;
        /// <summary>
        /// CreateEditor and BeginPlay set these flags and OnLoadProject clears them.
        /// OnSplashScreenLoaded tests m_creatingEditor first, so if both flags are set, creating
        /// the editor wins.
        /// </summary>
        private bool m_creatingEditor = false;
        private bool m_enteringPlayMode = false;

        private void Awake()
        {
            // Subscribe dereferences the resolved model at once, so the model must already be
            // resolvable under "AssetDatabaseModel" when this Awake runs.
            IOC.Register<IRTEState>(this);
            Subscribe();
        }

        private void OnDestroy()
        {
            IOC.Unregister<IRTEState>(this);
            Unsubscribe();
        }

        private void OnApplicationQuit()
        {
            // Unsubscribe nulls the model field, so when OnDestroy later calls it again, the call
            // does nothing.
            Unsubscribe();
        }

        private void Subscribe()
        {
            m_assetDatabaseModel = IOC.Resolve<IAssetDatabaseModel>("AssetDatabaseModel");
            m_assetDatabaseModel.LoadProject += OnLoadProject;
            m_assetDatabaseModel.BeforeUnloadProject += OnBeforeUnloadProject;
            m_assetDatabaseModel.UnloadProject += OnUnloadProject;
        }

        private void Unsubscribe()
        {
            if (m_assetDatabaseModel != null)
            {
                m_assetDatabaseModel.LoadProject -= OnLoadProject;
                m_assetDatabaseModel.BeforeUnloadProject -= OnBeforeUnloadProject;
                m_assetDatabaseModel.UnloadProject -= OnUnloadProject;
                m_assetDatabaseModel = null;
            }
        }

        private void InstantiateRuntimeEditor()
        {
            m_editor = Instantiate(m_editorPrefab);
            m_editor.name = "RuntimeEditor";
            m_editor.IsOpenedChanged += OnIsOpenedChanged;
            // Moves the editor to the first position among its siblings in the hierarchy.
            m_editor.transform.SetAsFirstSibling();

            if (Created != null)
            {
                Created(m_editor);
            }
        }

        /// <summary>
        /// Reacts only to closing: once the editor reports it is no longer opened, this handler
        /// detaches itself, destroys the editor's game object, raises Destroyed and nulls m_editor,
        /// so IsCreated turns false.
        /// </summary>
        private void OnIsOpenedChanged()
        {
            if (m_editor != null)
            {
                if (!m_editor.IsOpened)
                {
                    m_editor.IsOpenedChanged -= OnIsOpenedChanged;
                    Destroy(m_editor.gameObject);

                    if (Destroyed != null)
                    {
                        Destroyed(m_editor);
                    }
                    m_editor = null;
                }
            }
        }

        /// <summary>
        /// The bound view calls this when the splash screen finishes. The pending flags choose the
        /// outcome: open the editor, start playing, or show the menu again.
        /// </summary>
        [Binding]
        public void OnSplashScreenLoaded()
        {
            if (m_creatingEditor)
            {
                InstantiateRuntimeEditor();
                IsMenuVisible = false;
            }
            else if (m_enteringPlayMode)
            {
                IsPlaying = true;
                IsMenuVisible = false;
            }
            else
            {
                // No pending request, for example after a project unload, so only the menu comes
                // back.
                IsMenuVisible = true;
            }
        }

        [Binding]
        public void CreateEditor()
        {
            IsMenuControlsVisible = false;
            m_creatingEditor = true;
            SplashScreenText = "Loading...";
        }

        [Binding]
        public void BeginPlay()
        {
            IsMenuControlsVisible = false;
            m_enteringPlayMode = true;
            SplashScreenText = "Loading...";
        }

        [Binding]
        public void EndPlay()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Clears the "Loading..." splash and whichever request flag is set. OnSplashScreenLoaded
        /// therefore sees a flag only if it runs before the project finishes loading.
        /// </summary>
        private void OnLoadProject(object sender, EventArgs e)
        {
            if (m_creatingEditor)
            {
                SplashScreenText = null;
                m_creatingEditor = false;
            }

            if (m_enteringPlayMode)
            {
                SplashScreenText = null;
                m_enteringPlayMode = false;
            }
        }

        private void OnBeforeUnloadProject(object sender, EventArgs e)
        {
            // While an editor instance exists, unloading leaves the splash text and the menu
            // controls unchanged. The same check guards OnUnloadProject.
            if (m_editor != null)
            {
                return;
            }

            SplashScreenText = "Unloading...";
        }

        private void OnUnloadProject(object sender, EventArgs e)
        {
            if (m_editor != null)
            {
                return;
            }

            IsMenuControlsVisible = true;
            SplashScreenText = null;
        }
    }
}
