// Stand-in for Microsoft.Practices.Prism.Modularity (Prism for WPF): IModule and ModuleAttribute.
// There is no module catalog here: the program's Bootstrapper resolves each module class from the
// container and calls Initialize() in the order it needs.
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}
