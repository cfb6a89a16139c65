using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices
{
    /// <summary>
    /// Service behavior (App.config: behaviorExtensions "taskResult") for Mono's WCF, which does not await the Task&lt;T&gt; operations
    /// of IMPPAServices: each such operation answers with the result of its awaited Task, typed T, as .NET's WCF does.
    /// </summary>
    public class TaskResultBehavior : BehaviorExtensionElement, IServiceBehavior
    {
        public override Type BehaviorType => typeof(TaskResultBehavior);

        protected override object CreateBehavior() => new TaskResultBehavior();

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Rewrites each operation's reply description from Task<T> to T, so the reply is built
            // for the plain result TaskResultInvoker returns. Operations with only one message
            // have no reply and are skipped.
            foreach (var operation in serviceDescription.Endpoints.SelectMany(e => e.Contract.Operations))
            {
                var returnValue = operation.Messages.Count > 1 ? operation.Messages[1].Body.ReturnValue : null;
                if (returnValue != null && ResultType(returnValue.Type) != null)
                    returnValue.Type = ResultType(returnValue.Type);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Collected before the host opens and captured by the Opened handler below, which sums
            // their throttles.
            var dispatchers = serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>().ToList();
            foreach (var operation in dispatchers.SelectMany(c => c.Endpoints).SelectMany(e => e.DispatchRuntime.Operations))
                operation.Invoker = new TaskResultInvoker(operation.Invoker);

            // Mono's dispatcher blocks a pool thread for each open channel (waiting for its next request, or for the task of a call that waits)
            // and one accepting the next channel, and its pool adds threads beyond its minimum only slowly: once the host is open (and the
            // throttle sets how many channels it opens), the minimum grows by as many, so that the timers, the site sockets and the tasks
            // those calls wait for get their threads at once.
            serviceHostBase.Opened += (sender, e) =>
            {
                ThreadPool.GetMinThreads(out int workers, out int completionPorts);
                // Example: MaxConcurrentSessions 100 and MaxConcurrentCalls 16 raise the minimum
                // by 17 threads for that dispatcher.
                ThreadPool.SetMinThreads(workers + dispatchers.Sum(c => 1 + Math.Min(c.ServiceThrottle.MaxConcurrentSessions, c.ServiceThrottle.MaxConcurrentCalls)), completionPorts);
            };
        }

        private static Type ResultType(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? type.GetGenericArguments()[0] : null;

        /// <summary>
        /// Reports itself as synchronous so the dispatcher calls Invoke, which blocks on the task.
        /// Results that are not Task&lt;T&gt; pass through unchanged.
        /// </summary>
        private class TaskResultInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _invoker;

            public TaskResultInvoker(IOperationInvoker invoker)
            {
                _invoker = invoker;
            }

            public bool IsSynchronous => true;

            public object[] AllocateInputs() => _invoker.AllocateInputs();

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                var result = _invoker.Invoke(instance, inputs, out outputs);
                var task = result as Task;
                if (task == null || ResultType(task.GetType()) == null)
                    return result;
                if (!task.IsCompleted)
                    AcceptNextChannel(OperationContext.Current.EndpointDispatcher.ChannelDispatcher.Listener);
                // Read through reflection because T differs per operation. Result blocks until the
                // task ends and rethrows a fault as AggregateException.
                return task.GetType().GetProperty("Result").GetValue(task);
            }

            // Mono's HTTP channel listener opens the channel of the next request only when the current one is closed, after its reply:
            // while this call waits for its task, its accept handle lets the next request in, so other callers are answered side by side.
            private static void AcceptNextChannel(IChannelListener listener)
            {
                (listener.GetType().GetField("accept_channel_handle", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(listener) as EventWaitHandle)?.Set();
            }

            /// <summary>
            /// Not reached, because the dispatcher uses the Begin/End pair only for invokers whose
            /// IsSynchronous is false.
            /// </summary>
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
        }
    }
}
