using System;

namespace Battlehub.UIControls.MenuControl
{
    /// <summary>
    /// A class whose [MenuCommand] methods the editor's menu holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuDefinitionAttribute : Attribute { }

    /// <summary>
    /// A menu item by its path; with validate, the method that says whether the item is enabled.
    /// </summary>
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
}
