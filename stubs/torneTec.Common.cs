// Stand-in for the platform manager's common library (message handler, STA invoker, steerer and
// event helpers): only the members the DS1006 platform and the other stand-ins call.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace torneTec.Common.MessageHandler
{
    /// <summary>How serious a message is.</summary>
    public enum Severity { Warning, Error }

    /// <summary>The buttons of the dialog that shows a message.</summary>
    public enum DialogFormat { CloseOnly }

    /// <summary>A numbered message with parameters.</summary>
    public class BaseMessage
    {
        private List<object> parameters = new List<object>();

        public BaseMessage(Severity severity)
        {
            Severity = severity;
        }

        public Severity Severity { get; private set; }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public DialogFormat DialogFormat { get; set; }

        /// <summary>The parameters in the order they were added.</summary>
        public IList<object> Parameters
        {
            get { return parameters.AsReadOnly(); }
        }

        /// <summary>The message's text: module, numbers, message and parameters.</summary>
        public string Text
        {
            get
            {
                return string.Format("{0} ({1} {2}-{3}-{4}) {5}: {6}", ModuleName, Severity, MainModuleNumber,
                    SubModuleNumber, MessageCode, GetType().Name, string.Join(", ", parameters));
            }
        }

        public void AddParameter(object parameter)
        {
            parameters.Add(parameter);
        }

        /// <summary>Returns a copy of this message that carries the given module name.</summary>
        public BaseMessage NewMessageWithModuleName(string moduleName)
        {
            BaseMessage message = (BaseMessage)MemberwiseClone();
            message.parameters = new List<object>(parameters);
            message.ModuleName = moduleName;
            return message;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    /// <summary>Shows the messages submitted and keeps them for whoever wants to read them.</summary>
    public class MessageWrapper
    {
        private readonly List<BaseMessage> messages = new List<BaseMessage>();

        /// <summary>The messages submitted so far, oldest first.</summary>
        public IList<BaseMessage> Messages
        {
            get { return messages.AsReadOnly(); }
        }

        public void Submit(BaseMessage message)
        {
            messages.Add(message);
            Console.WriteLine(message.Text);
        }
    }
}

namespace torneTec.Common.Automation
{
    /// <summary>Runs automation calls on an STA thread.</summary>
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();

        public delegate void STACallWrapperVoid<T>(T value);

        /// <summary>True when the caller is not on an STA thread.</summary>
        public bool InvokeRequired
        {
            get { return Thread.CurrentThread.GetApartmentState() != ApartmentState.STA; }
        }

        public T Call<T>(STACallWrapper<T> call)
        {
            T result = default(T);
            Run(() => result = call());
            return result;
        }

        public void Call<T>(STACallWrapperVoid<T> call, T value)
        {
            Run(() => call(value));
        }

        /// <summary>Runs the action on a new STA thread, waits for it and passes its exception on.</summary>
        private static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                error.Throw();
        }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>Answers the questions a process asks while it runs.</summary>
    public interface ISteerer
    {
        object Query(string question, object[] arguments);
    }
}

namespace torneTec.Common.Foundation.Misc
{
    /// <summary>What went wrong when one subscriber of an event was called.</summary>
    public class InvokeExceptionInfo<T>
    {
        public InvokeExceptionInfo(T subscriber, Exception exception)
        {
            Subscriber = subscriber;
            Exception = exception;
        }

        public T Subscriber { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>Raises events subscriber by subscriber.</summary>
    public static class DynamicDelegateInvoker
    {
        /// <summary>
        /// Calls each subscriber of the handler; an exception of type TException thrown by one goes to
        /// onException and the next subscriber is still called.
        /// </summary>
        public static void InvokeEvent<TArgs, TException>(EventHandler<TArgs> handler, object sender, TArgs args,
            Action<InvokeExceptionInfo<EventHandler<TArgs>>> onException) where TException : Exception
        {
            foreach (EventHandler<TArgs> subscriber in handler.GetInvocationList())
            {
                try
                {
                    subscriber(sender, args);
                }
                catch (TException ex)
                {
                    onException(new InvokeExceptionInfo<EventHandler<TArgs>>(subscriber, ex));
                }
            }
        }
    }
}
