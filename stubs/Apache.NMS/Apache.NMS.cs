// Replacement for Apache.NMS (the .NET Messaging API, not served on NuGet), holding only the
// interfaces and members this program calls to receive text messages from a queue (and what
// SessionUtil needs to name one), and those the CarEWallet stand-in calls to send one.
// The implementation is in Apache.NMS.ActiveMQ.cs.
using System;

namespace Apache.NMS
{
    public interface IConnectionFactory
    {
        IConnection CreateConnection();
    }

    public interface IConnection : IDisposable
    {
        bool IsStarted { get; }

        ISession CreateSession();

        void Start();
    }

    public interface ISession : IDisposable
    {
        IQueue GetQueue(string name);

        ITopic GetTopic(string name);

        IMessageConsumer CreateConsumer(IDestination destination);

        IMessageProducer CreateProducer(IDestination destination);

        ITextMessage CreateTextMessage(string text);
    }

    public interface IDestination
    {
    }

    public interface IQueue : IDestination
    {
        string QueueName { get; }
    }

    public interface ITopic : IDestination
    {
        string TopicName { get; }
    }

    public interface IMessageConsumer : IDisposable
    {
        /// <summary>The next message, or null if none arrives within <paramref name="timeout"/>.</summary>
        IMessage Receive(TimeSpan timeout);
    }

    public interface IMessageProducer : IDisposable
    {
        void Send(IMessage message);
    }

    public interface IMessage
    {
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; set; }
    }

    public interface IBytesMessage : IMessage
    {
        byte[] Content { get; set; }
    }
}

namespace Apache.NMS.Util
{
    public class SessionUtil
    {
        private const string QueuePrefix = "queue://";
        private const string TopicPrefix = "topic://";

        /// <summary>The destination named <paramref name="destinationName"/>: a queue unless the name starts with topic://.</summary>
        public static IDestination GetDestination(ISession session, string destinationName)
        {
            if (destinationName.StartsWith(TopicPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return session.GetTopic(destinationName.Substring(TopicPrefix.Length));
            }
            if (destinationName.StartsWith(QueuePrefix, StringComparison.OrdinalIgnoreCase))
            {
                destinationName = destinationName.Substring(QueuePrefix.Length);
            }
            return session.GetQueue(destinationName);
        }
    }
}
