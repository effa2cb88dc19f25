using System.Collections.Generic;

namespace Relativity.RSMF
{
    /// <summary>
    /// The custom name/value fields that participants, conversations and events carry.
    /// </summary>
    internal interface IRSMFCustomDataDto
    {
        IReadOnlyDictionary<string, string> custom { get; }

        void AddCustomField(string name, string value);
    }
}
