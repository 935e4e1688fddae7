// Stand-in for UniRx, which NuGet does not serve: hands on to System.Reactive. Unity's main thread is one EventLoopScheduler thread here.
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        private static readonly IScheduler _mainThread = new EventLoopScheduler(start => new Thread(start) { IsBackground = true, Name = "MainThread" });

        public static IObservable<long> Interval(TimeSpan period)
        {
            return Rx.Interval(period, _mainThread);
        }

        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return Rx.Timer(dueTime, _mainThread);
        }

        public static IObservable<Unit> Start(Action action)
        {
            return Rx.Start(action);
        }

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return Rx.Create(subscribe);
        }

        /// <summary>
        /// UniRx emits once per Unity frame. Here, ticks come on a fixed 1/60-second interval on
        /// the single MainThread scheduler thread, unrelated to any frame loop.
        /// </summary>
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Interval(TimeSpan.FromSeconds(1.0 / 60), _mainThread);
        }

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Timeout(source, dueTime);
        }

        public static T Wait<T>(this IObservable<T> source)
        {
            return Rx.Wait(source);
        }

        public static IObservable<TResult> ContinueWith<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector)
        {
            return Rx.SelectMany(Rx.LastAsync(source), selector);
        }

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            return Rx.ObserveOn(source, _mainThread);
        }
    }
}
