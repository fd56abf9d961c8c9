/*
 * One call on a phone, with both channels, both numbers and its status. SetTalkItem matches calls
 * by Channel.
 */
using Models.Tree.Interfaces;

namespace Models
{
    public class TalkItem : ITalkItem
    {
        public string Channel { get; set; }
        public string OtherChannel { get; set; }
        public string Number { get; set; }
        public string OtherNumber { get; set; }
        public string OtherName { get; set; }
        public EnumCallStatus CallStatus { get; set; }
    }
}
