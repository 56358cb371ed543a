using System;

namespace Pegasus
{
    /// <summary>
    /// A date and time that reoccurs each day; stored type names bind to it by name.
    /// </summary>
    [Serializable]
    public class DateTimeReoccurringDaily
    {
    }
}
