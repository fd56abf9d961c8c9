/*
 * Parameterless delegate used for the chat handler's member-typing event.
 */
namespace ViewModels
{
    public delegate void MemberTyping();
}
