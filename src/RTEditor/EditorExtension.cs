/*
 * A behaviour base that ties OnInit and OnCleanup to the editor state it resolves from IOC in
 * Awake, so IRTEState must be registered before Awake runs. It subscribes to Created and Destroyed
 * and runs OnInit at once if the editor already exists. The m_isInitialized flag keeps each OnInit
 * paired with one OnCleanup.
 */
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTEditor
{
    /// <summary>
    /// OnInit runs once the editor exists, OnCleanup once when it goes or when the extension is
    /// destroyed after OnInit, never twice.
    /// </summary>
    public class EditorExtension : MonoBehaviour
    {
        private IRTEState m_state;
        private bool m_isInitialized;

        protected virtual void Awake()
        {
            m_state = IOC.Resolve<IRTEState>();
            m_state.Created += OnEditorCreated;
            m_state.Destroyed += OnEditorDestroyed;
            if (m_state.IsCreated)
            {
                OnEditorCreated(null);
            }
        }

        protected virtual void OnDestroy()
        {
            m_state.Created -= OnEditorCreated;
            m_state.Destroyed -= OnEditorDestroyed;
            // Runs OnCleanup only if OnInit ran and cleanup has not happened yet.
            OnEditorDestroyed(null);
        }

        private void OnEditorCreated(object editor)
        {
            if (!m_isInitialized)
            {
                m_isInitialized = true;
                OnInit();
            }
        }

        private void OnEditorDestroyed(object editor)
        {
            if (m_isInitialized)
            {
                m_isInitialized = false;
                // Once cleaned up, a later Created no longer reaches this instance, so OnInit runs
                // at most once.
                m_state.Created -= OnEditorCreated;
                OnCleanup();
            }
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnCleanup()
        {
        }
    }
}
