using System.Collections.Generic;

namespace Welvemex.XliffLib.Model
{
    /// <summary>An XLIFF group: holds properties and other groups.</summary>
    public class PropertyGroup : PropertyContainer
    {
        public PropertyGroup(string name) : base(name)
        {
            Containers = new List<PropertyContainer>();
        }

        public List<PropertyContainer> Containers { get; private set; }
    }
}
