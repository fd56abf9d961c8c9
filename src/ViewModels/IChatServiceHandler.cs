/*
 * Declares the chat handler: it creates the chat service from a server list, then sends, edits,
 * deletes and marks messages read, invites, kicks and renames, and raises events for typing, new
 * or edited messages and loaded employee images. As an IHandler it also has Start and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BackendService.WCF.DataService.Contracts;
using Chat.Services.Contracts;
using Chat.Services.Contracts.Callback;

namespace ViewModels
{
    /// <summary>
    /// Handles the connection to the chat service
    /// </summary>
    public interface IChatServiceHandler : IHandler
    {
        string ConnectedAddress { get; }
        IWCFClient<IDuplexChatService, IChatCallback> ChatServiceClient { get; set; }

        void CreateChatService(Dictionary<string, int> serverList);
        void MessagesRead(List<Guid> messageIDs);
        /// <summary>
        /// chatID is nullable, so a chat can be requested from its user IDs alone.
        /// </summary>
        Models.Chat GetChat(List<int> userIDs, int? chatID);
        void SendMessage(int chatID, string message);
        /// <summary>
        /// An attachment is sent as a file name plus its raw bytes.
        /// </summary>
        void SendAttachment(int chatID, string filename, byte[] data);
        void EditMesasge(Guid messageID, string newMessage);
        void IntiveToChat(int chatID, int userID);
        void KickFromChat(int chatID, int userID);
        void SetChatName(int chatID, string newName);
        void GetChatMessages(int chatID, DateTime from);
        void DeleteMessage(Guid messageID);
        /// <summary>
        /// The only awaitable member; it yields the attachment's raw bytes.
        /// </summary>
        Task<byte[]> DownloadAttachment(int attachmentID);
        void StartTyping(int chatID);
        void StopTyping(int chatID);
        void GetEmployeeImage(int userID);

        event MemberTyping MemberTypingEvent;
        event RaiseProperties RaisePropertiesEvent;
        event EditedMessage EditedMessageEvent;
        event EmployeeImageLoaded EmployeeImageLoadedEvent;
        event NewChatMessage NewChatMessageEvent;
    }
}
