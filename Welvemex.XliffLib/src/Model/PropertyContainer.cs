namespace Welvemex.XliffLib.Model
{
    /// <summary>A group or a property; Name is the XLIFF group's or unit's name.</summary>
    public abstract class PropertyContainer
    {
        protected PropertyContainer(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
