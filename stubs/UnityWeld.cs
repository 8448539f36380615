// Stand-in for UnityWeld (not the library): the attribute that marks what a scene's bindings may
// reach. The bindings themselves live in scenes, which are not here; the start wires them by hand.
using System;

namespace UnityWeld.Binding
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method)]
    public class BindingAttribute : Attribute { }
}
