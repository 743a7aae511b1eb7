/*
 * Declares messages sent through the CommunityToolkit messenger to request navigation between
 * pages and to signal that sending a fax has ended. Each type carries one object payload through
 * ValueChangedMessage, and the messenger routes each one by its type, so the payload can be
 * anything the receiver expects.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace velneTo.Services
{
    /// <summary>
    /// Holds no state or behavior; its constructor does nothing.
    /// </summary>
    class MessageService
    {
        public MessageService()
        {
        }
    }
    //All of messages have an object as paramater, 
    //following the CommunityToolkit ValueChangedMessage pattern
    #region message
    public sealed class NavigateToConfirmationPage : ValueChangedMessage<object>
    {
        public NavigateToConfirmationPage(object value) : base(value)
        {
        }
    }

    public sealed class NavigateToRecipientPage : ValueChangedMessage<object>
    {
        public NavigateToRecipientPage(object value) : base(value)
        {
        }
    }
    
    public sealed class NavigateToSentPage : ValueChangedMessage<object>
    {
        public NavigateToSentPage(object value) : base(value)
        {
        }
    }

    public sealed class SendingFaxProcessEndMessage : ValueChangedMessage<object>
    {
        public SendingFaxProcessEndMessage(object value) : base(value)
        {
        }
    }
        
    public sealed class NavigateToSendFaxPage : ValueChangedMessage<object>
    {
        public NavigateToSendFaxPage(object value) : base(value)
        {
        }
    }
    #endregion message
}
