namespace Welvemex.XliffLib.Model
{
    /// <summary>
    /// An XLIFF unit: its value is the segment's source when extracted, and a merge fills it with
    /// the unit's target. Value and SourceValue are the same text; TargetValue, when given, is
    /// written as the segment's target.
    /// </summary>
    public class Property : PropertyContainer
    {
        public Property(string name, string value) : base(name)
        {
            SourceValue = value;
        }

        public Property(string name, string sourceValue, string targetValue) : base(name)
        {
            SourceValue = sourceValue;
            TargetValue = targetValue;
        }

        public string SourceValue { get; set; }
        public string TargetValue { get; set; }

        public string Value
        {
            get { return SourceValue; }
            set { SourceValue = value; }
        }
    }
}
