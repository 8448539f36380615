/*
 * Supplies small runtime-editor parts: a state contract with created and destroyed events, a base
 * behaviour whose IsOpened flag raises IsOpenedChanged, a static list of exposed objects kept up
 * to date by enable and disable, a one-object selection, a default material and material setter
 * extensions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface IRTEState
    {
        bool IsCreated { get; }
        event Action<object> Created;
        event Action<object> Destroyed;
    }

    public class RTEBase : MonoBehaviour
    {
        public event Action IsOpenedChanged;

        private bool m_isOpened;
        public bool IsOpened
        {
            get { return m_isOpened; }
            set
            {
                // Setting the current value again raises nothing.
                if (m_isOpened != value)
                {
                    m_isOpened = value;
                    IsOpenedChanged?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Makes its object show up in the editor's hierarchy while it is active.
    /// </summary>
    public class ExposeToEditor : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances. An object is listed only while its component is enabled, and
        /// the list keeps the order of enabling.
        /// </summary>
        public static readonly List<ExposeToEditor> Exposed = new List<ExposeToEditor>();

        private void OnEnable() => Exposed.Add(this);

        private void OnDisable() => Exposed.Remove(this);
    }

    public class RuntimeSelection
    {
        public UnityEngine.Object activeObject { get; set; }

        public GameObject activeGameObject
        {
            // Gives null when the selected object is not a GameObject, for example a material.
            get { return activeObject as GameObject; }
            set { activeObject = value; }
        }
    }

    public static class RenderPipelineInfo
    {
        public static readonly Material DefaultMaterial = new Material { name = "Default-Material" };
    }

    public static class MaterialExtensions
    {
        public static void Color(this Material material, Color color) => material.color = color;

        public static void MainTexture(this Material material, Texture texture) => material.mainTexture = texture;
    }
}
