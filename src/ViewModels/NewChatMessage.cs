/*
 * Delegate carrying one ChatMessage, used for the chat handler's new-message event.
 */
using Models;

namespace ViewModels
{
    public delegate void NewChatMessage(ChatMessage message);
}
