/*
 * Menu commands are found by reflection: on Awake the menu adds one component per [MenuDefinition]
 * class in its own assembly, and Run(path) searches them in that order for a public method tagged
 * with that path. A method tagged with validate true gates the command, which runs only if that
 * validator returns true; the first definition whose command runs ends the search.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Battlehub.UIControls.MenuControl
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuDefinitionAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class MenuCommandAttribute : Attribute
    {
        public string Path { get; private set; }
        public bool Validate { get; private set; }

        public MenuCommandAttribute(string path, bool validate = false)
        {
            Path = path;
            Validate = validate;
        }
    }

    /// <summary>
    /// The editor's menu: creates each [MenuDefinition] class as a component beside it, and runs a
    /// [MenuCommand] by its path.
    /// </summary>
    public class Menu : MonoBehaviour
    {
        private Component[] m_definitions;

        private void Awake()
        {
            // Each marked type must be a Component type with a parameterless constructor, since
            // AddComponent builds and casts it.
            m_definitions = GetType().Assembly.GetTypes().Where(type => type.IsDefined(typeof(MenuDefinitionAttribute)))
                .Select(gameObject.AddComponent).ToArray();
        }

        public bool Run(string path)
        {
            foreach (Component definition in m_definitions)
            {
                ILookup<bool, MethodInfo> methods = definition.GetType().GetMethods()
                    .Where(method => method.GetCustomAttribute<MenuCommandAttribute>()?.Path == path)
                    .ToLookup(method => method.GetCustomAttribute<MenuCommandAttribute>().Validate);
                MethodInfo validate = methods[true].FirstOrDefault();
                // If the first definition's validator returns false, the search moves on to the
                // next definition with the same path; Run returns false when none runs.
                if (methods[false].Any() && (validate == null || (bool)validate.Invoke(definition, null)))
                {
                    methods[false].First().Invoke(definition, null);
                    return true;
                }
            }
            return false;
        }
    }
}
