namespace CallControlSupport
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Runtime.CompilerServices;

    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Fenlario.NET.Sdk.ToolsAndHelpers;


    /// <summary>
    /// Runs queued actions strictly one after another. Concat subscribes to the next FromAsync only
    /// after the previous one completes, and the whole pipeline stops once the lifecycle reports a
    /// disconnect.
    /// </summary>
    internal class ActionSerializer2
    {
        private readonly ILifecycleEvents _lifecycleEvents;
        private readonly Subject<QueuedAction> _queue = new Subject<QueuedAction>();

        public ActionSerializer2(ILifecycleEvents lifecycleEvents)
        {
            _lifecycleEvents = lifecycleEvents;
            _queue.Select(item => Observable.FromAsync(async () => {
                try
                {
                    var task = item.TaskAction();

                    try
                    {
                        // Start throws for tasks that are already running, which is the usual case
                        // for async methods, so the exception is swallowed and the task is simply
                        // awaited.
                        task.Start();
                    }
                    catch (Exception) { }

                    await task;
                    item.SuccessAction();
                }
                catch (Exception e)
                {
                    // Every failure is routed to the caller, so the pipeline goes on with the
                    // next queued action.
                    item.ErrorAction(e);
                }
            })).Concat().TakeUntil(_lifecycleEvents.Disconnected).Subscribe();
        }
        /// <summary>
        /// Queue a Func to be executed after all currently queued task complete,
        /// see also: https://github.com/dotnet/reactive/tree/v4.4.1/Rx.NET/Samples/ConcurrencyAndCoordination
        /// </summary>
        /// <param name="action"></param>
        public Task<Unit> ExecuteAsync(Func<Task> action)
        {
            var tcs = new TaskCompletionSource<Unit>();
            try
            {
                // If the lifecycle is torn down, the action is never queued and the returned task
                // faults at once with that exception.
                _lifecycleEvents.ThrowIfTornDown();
            }
            catch (Exception e)
            {
                tcs.TrySetException(e);
                return tcs.Task;
            }


            var queued = new QueuedAction();
            queued.TaskAction = action;
            queued.SuccessAction = () => tcs.TrySetResult(Unit.Default);
            queued.ErrorAction = (e) => tcs.TrySetException(e);


            // Once the pipeline has stopped after a disconnect, items pushed here are never run
            // and the returned task stays pending.
            _queue.OnNext(queued);
            return tcs.Task;
        }

        private sealed class QueuedAction
        {
            public Func<Task> TaskAction { get; set; }
            public Action SuccessAction { get; set; }
            public Action<Exception> ErrorAction { get; set; }
        }
    }
}
