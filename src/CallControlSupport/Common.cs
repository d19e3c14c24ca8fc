/*
 * Keeps a live list of disconnectable items and supplies shared Rx helpers.
 * DisconnectableCollection reads items from a source stream and rejects nulls and IsEqual
 * duplicates by logging them. It republishes each accepted item and holds the list in a
 * BehaviorSubject that is replaced by a fresh copy on every change. On an item's first disconnect
 * it removes the item and announces it on RemovedItems. AssemblyPathHelper joins the executing
 * assembly's directory with a path read from an assembly attribute. ObservableOperators adds
 * error-raising, condition-switching, retry-delay and sharing operators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace CallControlSupport
{
    /// <summary>
    /// Handles a list of items that remove themselves again once they disconnect
    /// </summary>
    /// <typeparam name="T">Should implement IDisconnectable</typeparam>
    internal class DisconnectableCollection<T> where T : IDisconnectable
    {
        /// <summary>
        /// Items is shared and subscribed in the constructor, so the source is connected at once
        /// and later subscribers see only items that arrive after they subscribe.
        /// </summary>
        public readonly IObservable<T> Items;
        private readonly ISubject<T> removedSubject = new Subject<T>();
        /// <summary>
        /// Every add or remove pushes a new list rather than mutating the current one, so lists
        /// already emitted on ListStream stay unchanged.
        /// </summary>
        private readonly BehaviorSubject<List<T>> _subject = new BehaviorSubject<List<T>>(new List<T>());
        private readonly ILogEventStream logger;

        public IObservable<T> RemovedItems => removedSubject;
        public IObservable<List<T>> ListStream => _subject;

        public DisconnectableCollection(IObservable<T> t, ILogEventStream logger)
        {
            this.logger = logger;

            // Each TryAddItem result is a one-shot sequence: Return for an accepted item, or Empty
            // after a caught error. Switch therefore only flattens them, and a rejected item emits
            // nothing without ending the stream.
            Items = t
                .Select(TryAddItem)
                .Switch()
                .Share();

            // This subscription connects the shared source and sets up removal for each accepted
            // item.
            Items.Subscribe(RegisterItemTillDisconnect, e => ActionHelpers.Log(e));
            RemovedItems.Subscribe(item => ActionHelpers.Log(item), e => ActionHelpers.Log(e));
        }

        /// <summary>
        /// Returns a copy of the current items
        /// </summary>
        public List<T> Snapshot()
        {
            return _subject.Value.GetRange(0, _subject.Value.Count);
        }

        #region 
        private IObservable<T> AddItem(T t)
        {
            if (t == null)
            {
                // This is unexpected so we send an error downstream
                return Observable.Throw<T>(new FenlarioException("Cannot add null items to an ObservableCollection.",
                    ErrorType.SdkUsageError));
            }

            // Duplicates are detected with IsEqual, not reference equality.
            var count = Snapshot().Count(x => x.IsEqual(t));
            if (count > 0)
            {
                return Observable.Throw<T>(
                    new FenlarioException("This item has already been added.", ErrorType.UnexpectedError));
            }

            var newItems = Snapshot();
            newItems.Add(t);
            _subject.OnNext(newItems);

            return Observable.Return(t);
        }

        private T RemoveItem(T t)
        {
            var currentItems = Snapshot();
            // The stored instance is the one returned, which can be a different object from t when
            // IsEqual matches.
            var index = currentItems.FindIndex(x => x.IsEqual(t));

            if (index == -1)
            {
                throw new FenlarioException("Item not found and therefore cannot be removed.",
                    ErrorType.UnexpectedError);
            }

            var item = currentItems[index];
            currentItems.RemoveAt(index);
            _subject.OnNext(currentItems);
            return item;
        }
        #endregion

        private IObservable<T> TryAddItem(T t)
        {
            return AddItem(t).Catch<T, Exception>(LogAndMapError);
        }

        private IObservable<T> LogAndMapError(Exception e)
        {
            LogExtensions.LogException(logger, e, StackLayer.NetLib);
            return Observable.Empty<T>();
        }

        private void RegisterItemTillDisconnect(T t)
        {
            // Removal runs at most once per item. If the item is no longer in the list, the error
            // is logged and nothing is announced on RemovedItems.
            t.OnDisconnect
                .Take(1)
                .Select(_ => RemoveItem(t))
                .Catch<T, Exception>(LogAndMapError)
                .Subscribe(removed => removedSubject.OnNext(removed));
        }
    }

    internal static class AssemblyPathHelper
    {
        public static string GetAssemblyPath<T>(Func<T, string> f) where T : Attribute
        {
            // Use to get the Path from the Attribute
            var assembly = Assembly.GetExecutingAssembly();
            var uriPath = Path.GetDirectoryName(assembly.Location);
            // GetCustomAttribute returns null when the assembly has no T attribute, and f then
            // receives that null.
            var path = f.Invoke(assembly.GetCustomAttribute<T>());
            return Path.Combine(uriPath, path);
        }
    }

    internal static class ObservableOperators
    {
        public static IObservable<T> ThrowIfEmpty<T>(this IObservable<T> t, Exception e)
        {
            // DefaultIfEmpty turns an empty source into default(T). For reference types that null,
            // or any null item, raises e. For value types the null comparison is never true, so
            // nothing is thrown.
            return t.DefaultIfEmpty().Select(x => x == null
                ? Observable
                    .Throw<T>(e)
                : Observable.Return(x)).Switch();
        }

        public static IObservable<Unit> ToUnit<T>(this IObservable<T> t) => t.Select(_ => Unit.Default);

        public static IObservable<T> SwitchOnCondition<T>(this IObservable<bool> t, IObservable<T> whenTrue,
            IObservable<T> whenFalse)
        {
            return t.Select(condition => condition ? whenTrue : whenFalse).Switch();
        }

        public static IObservable<T> ThrowWhen<T>(this IObservable<T> t, Predicate<T> predicate, Func<T, Exception> e)
        {
            // The exception is built from the offending item, and raising it ends the whole
            // sequence.
            return t.Select(item => predicate(item) ? Observable.Throw<T>(e(item)) : Observable.Return(item)).Switch();
        }

        public static Func<IObservable<Exception>, IObservable<long>> CreateRetryDelay(int maxTries = 3,
            int incrementalDelayMs = 500)
        {
            // The shape fits RetryWhen. tryCount starts at 0, so the defaults give delays of
            // 1*1*500=500 ms, 2*2*500=2000 ms and 3*3*500=4500 ms, and the fourth error is
            // rethrown.
            return t => t.SelectMany((e, tryCount) =>
            {
                var nextTry = tryCount + 1;
                return nextTry > maxTries
                    ? Observable.Throw<long>(e)
                    : Observable.Timer(TimeSpan.FromMilliseconds(nextTry * nextTry * incrementalDelayMs));
            });
        }

        /// <summary>
        /// Publishes the sequence in a RefCount'ed subject
        /// </summary>
        public static IObservable<T> Share<T>(this IObservable<T> t)
        {
            // RefCount connects on the first subscriber and disconnects when the last one leaves.
            return t.Publish().RefCount();
        }

        public static IObservable<T> ShareLast<T>(this IObservable<T> t)
        {
            // PublishLast emits only the final value, once the source completes.
            return t.PublishLast().RefCount();
        }

        public static IObservable<T> ShareReplay<T>(this IObservable<T> t, int replayLastN = -1)
        {
            // -1 means replay every value; any other count keeps only that many latest values.
            return replayLastN == -1 ? t.Replay().RefCount() : t.Replay(replayLastN).RefCount();
        }

        public static IObservable<T> ShareAndConnect<T>(this IObservable<T> t)
        {
            // The extra subscription is never disposed, which keeps the ref count above zero so
            // the source stays connected.
            var shared = t.Share();
            shared.Subscribe();
            return shared;
        }

        public static IObservable<T> ShareLastAndConnect<T>(this IObservable<T> t)
        {
            var shared = t.ShareLast();
            shared.Subscribe();
            return shared;
        }

        public static IObservable<T> ShareReplayAndConnect<T>(this IObservable<T> t, int replayLastN = -1)
        {
            var shared = t.ShareReplay(replayLastN);
            shared.Subscribe();
            return shared;
        }
    }
}
