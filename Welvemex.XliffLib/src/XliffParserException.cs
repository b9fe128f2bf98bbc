using System;

namespace Welvemex.XliffLib
{
    /// <summary>A returned XLIFF file that can't be read back, such as a unit with no target.</summary>
    public class XliffParserException : Exception
    {
        public XliffParserException(string unitId, string message) : base(message)
        {
            UnitId = unitId;
        }

        public string UnitId { get; private set; }
    }
}
