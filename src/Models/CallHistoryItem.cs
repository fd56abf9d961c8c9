using System;
using Models.Enums;

namespace Models
{
    /// <summary>
    /// A call in the caller history: the other party and how the call was taken.
    /// </summary>
    public class CallHistoryItem
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public SpeakingEnum CallType { get; set; }
        public DateTime Time { get; set; }
    }
}
