using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Application-wide message bus. A message reaches every action registered for exactly its
    /// type and an equal token, synchronously on the sender's thread; with no receiver it is
    /// dropped.
    /// </summary>
    public class Messenger
    {
        private static readonly Messenger _default = new Messenger();

        private readonly List<Registration> _registrations = new List<Registration>();

        public static Messenger Default
        {
            get { return _default; }
        }

        public void Register<T>(object recipient, Action<T> action, object token)
        {
            lock (_registrations)
            {
                _registrations.Add(new Registration { MessageType = typeof(T), Token = token, Action = action });
            }
        }

        public void Send<T>(T message, object token)
        {
            List<Registration> receivers;
            lock (_registrations)
            {
                receivers = _registrations.Where(r => r.MessageType == typeof(T) && Equals(r.Token, token)).ToList();
            }
            foreach (var receiver in receivers)
            {
                ((Action<T>)receiver.Action)(message);
            }
        }

        private class Registration
        {
            public Type MessageType;
            public object Token;
            public Delegate Action;
        }
    }
}
