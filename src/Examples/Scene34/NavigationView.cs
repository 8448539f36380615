/*
 * Pieces for a scene-list example. NavigationView keeps at most one splash on screen, driven by
 * its SplashText property. SceneItem is a bindable pair of ID and name. SceneItemsSource presents
 * a fixed array of SceneItems to a tree view as a flat, single-level list. The array is copied
 * once at construction. Its add, insert, remove, expand, collapse and select methods do nothing,
 * and only the root reports children.
 */
using Battlehub.RTCommon;
using Battlehub.RTCommon.EditorTreeView;
using Battlehub.RTCommon.EditorTreeView.Components;
using Battlehub.RTEditor.Models;
using Battlehub.UIControls;
using Battlehub.UIControls.Binding;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Battlehub.RTEditor.Examples.Scene34
{
    public class NavigationView : MonoBehaviour
    {
        [SerializeField]
        private Splash m_splashPrefab = null;
  
        private Splash m_splash;

        public UnityEngine.Events.UnityEvent SplashLoaded;
        private string m_splashText;
        /// <summary>
        /// Assigning the same text does nothing; any other value hides the current splash first,
        /// and null leaves no splash shown.
        /// </summary>
        public string SplashText
        {
            get { return m_splashText; }
            set
            {
                if(m_splashText != value)
                {
                    m_splashText = value;
                    if(m_splash != null)
                    {
                        m_splash.Hide();
                        m_splash = null;
                    }

                    if(m_splashText != null)
                    {
                        m_splash = Instantiate(m_splashPrefab);
                        m_splash.name = "Splash";
                        // SplashLoaded is raised from the splash's callback; the null-conditional
                        // call skips it when no listener is attached.
                        m_splash.Show(() => SplashLoaded?.Invoke(), m_splashText, close: false);
                    } 
                }
            }
        }
    }


    [Binding]
    public class SceneItem
    {
        public ID ID
        {
            get;
            private set;
        }

        /// <summary>
        /// Only Name is marked for binding; ID is used in code alone.
        /// </summary>
        [Binding]
        public string Name
        {
            get;
            private set;
        }

        public SceneItem(ID id, string name)
        {
            ID = id;
            Name = name;
        }
    }

    
    public class SceneItemsSource : IHierarchicalData<SceneItem>, INotifyHierarchicalDataChanged
    {
        private SceneItem[] m_scenes;

        public SceneItemsSource(IEnumerable<SceneItem> scenes)
        {
            // ToArray takes a snapshot, so later changes to the passed sequence are not seen.
            m_scenes = scenes.ToArray();
        }

        public event System.EventHandler<HierarchicalDataChangedEventArgs> HierarchicalDataChanged;

        public void Add(SceneItem parent, SceneItem item)
        {
            
        }

        public void Collapse(SceneItem item)
        {
        }

        public void Expand(SceneItem item)
        {
        }

        /// <summary>
        /// A null parent stands for the root and gets every scene; any real item returns null
        /// because items have no children.
        /// </summary>
        public IEnumerable<SceneItem> GetChildren(SceneItem parent)
        {
            if(parent == null)
            {
                return m_scenes;
            }

            return null;
        }

        public HierarchicalDataFlags GetFlags()
        {
            return HierarchicalDataFlags.None;
        }

        public HierarchicalDataItemFlags GetItemFlags(SceneItem item)
        {
            return HierarchicalDataItemFlags.Selectable;
        }

        public SceneItem GetParent(SceneItem item)
        {
            return null;
        }

        public bool HasChildren(SceneItem parent)
        {
            // Matches GetChildren: only the root can have children, and only when the array is
            // non-empty.
            return parent == null && m_scenes.Any();
        }

        public int IndexOf(SceneItem parent, SceneItem item)
        {
            if(parent == null)
            {
                // Array.IndexOf uses Equals, which SceneItem does not override, so lookup is by
                // reference; returns -1 if absent.
                return System.Array.IndexOf(m_scenes, item);
            }

            return -1;
        }

        public void Insert(SceneItem parent, SceneItem item, int index)
        {
   
        }

        public void Remove(SceneItem parent, SceneItem item)
        {
         
        }

        public void Select(IEnumerable<SceneItem> items)
        {
   
        }

        private void Use()
        {
            HierarchicalDataChanged?.Invoke(this, new HierarchicalDataChangedEventArgs());
        }
    }

}
