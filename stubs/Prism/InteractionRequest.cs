// Stand-in for Prism.Interactivity.InteractionRequest (Prism is not served here): only what
// TouchRecorder calls. A view subscribes to Raised and shows the context to the user.
using System;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }
        object Content { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }
        public object Content { get; set; }
    }

    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    public class Confirmation : Notification, IConfirmation
    {
        public bool Confirmed { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; private set; }
        public Action Callback { get; private set; }
    }

    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequest<T> : IInteractionRequest where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        /// <summary>
        /// Hands the context to every subscriber; it returns once they have answered it.
        /// </summary>
        public void Raise(T context)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => { }));
        }
    }
}
