// Stand-in for UniTask (Cysharp.Threading.Tasks): struct tasks with their async method builders, and Delay, Yield,
// NextFrame, WaitUntil, WaitForEndOfFrame and Timeout run by StandIn.Engine's frame loop on the simulated clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Only Update exists in this stub, while UniTask's PlayerLoopTiming also names the other
    /// player loop stages; every wait here runs on the frame loop's Update list or its end-of-frame
    /// list.
    /// </summary>
    public enum PlayerLoopTiming { Update }
    /// <summary>
    /// This stub has no UnscaledDeltaTime, which UniTask's DelayType has; Timeout below treats
    /// every value other than DeltaTime as the unscaled clock.
    /// </summary>
    public enum DelayType { DeltaTime, Realtime }

    internal class Promise
    {
        internal int State; // 0 pending, 1 succeeded, 2 faulted, 3 canceled
        internal ExceptionDispatchInfo Error;
        internal Action Runner;
        private Action _continuation;

        internal bool IsCompleted => State != 0;
        internal void OnCompleted(Action c) { if (State != 0) c(); else _continuation += c; }
        internal bool TrySetResult() => Finish(1, null);
        internal bool TrySetException(Exception e) => Finish(e is OperationCanceledException ? 3 : 2, ExceptionDispatchInfo.Capture(e));
        internal bool TrySetCanceled(CancellationToken ct) => TrySetException(new OperationCanceledException(ct));
        internal void Check()
        {
            if (State == 0) throw new InvalidOperationException("The task has not completed yet.");
            Error?.Throw();
        }
        internal void Transfer(Action getResult, Action onSuccess)
        {
            try { getResult(); onSuccess(); } catch (Exception e) { TrySetException(e); }
        }
        private bool Finish(int state, ExceptionDispatchInfo error)
        {
            if (State != 0) return false;
            Error = error; State = state;
            var c = _continuation; _continuation = null;
            c?.Invoke();
            return true;
        }
    }

    internal sealed class Promise<T> : Promise
    {
        internal T Result;
        internal bool TrySetResult(T value) { if (State != 0) return false; Result = value; return TrySetResult(); }
    }

    // The frame loop's waiting lists: an item returns true when it is done.
    internal static class PlayerLoop
    {
        internal static List<Func<bool>> Update = new(), EndOfFrame = new();
        internal static void Reset() { Update = new(); EndOfFrame = new(); }
        internal static void Run(List<Func<bool>> list)
        {
            var items = list.ToArray();
            list.Clear();
            var keep = new List<Func<bool>>();
            foreach (var f in items)
            {
                bool done;
                try { done = f(); } catch (Exception e) { Debug.LogException(e); done = true; }
                if (!done) keep.Add(f);
            }
            list.InsertRange(0, keep);
        }
        internal static UniTask Wait(Func<bool> done, CancellationToken ct, List<Func<bool>> list = null)
        {
            if (ct.IsCancellationRequested) return UniTask.FromCanceled(ct);
            var p = new Promise();
            (list ?? Update).Add(() =>
            {
                if (ct.IsCancellationRequested) return p.TrySetCanceled(ct) || true;
                if (!done()) return false;
                p.TrySetResult();
                return true;
            });
            return new UniTask(p);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise _promise;
        internal UniTask(Promise promise) { _promise = promise; }

        public static readonly UniTask CompletedTask = default;
        public Awaiter GetAwaiter() => new(_promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise _p;
            internal Awaiter(Promise p) { _p = p; }
            public bool IsCompleted => _p == null || _p.IsCompleted;
            public void GetResult() => _p?.Check();
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) { if (_p == null) continuation(); else _p.OnCompleted(continuation); }
        }

        public static UniTask FromCanceled(CancellationToken ct = default) { var p = new Promise(); p.TrySetCanceled(ct); return new UniTask(p); }

        /// <summary>
        /// Unlike UniTask, this stub ignores delayTiming and cancelImmediately. A cancelled token
        /// is seen only when the frame loop next checks the wait, so the task ends as cancelled a
        /// frame later rather than at once. UniTask, given cancelImmediately, completes the task as
        /// soon as the token fires.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            double start = Engine.Clock(ignoreTimeScale), secs = delayTimeSpan.TotalSeconds;
            return PlayerLoop.Wait(() => Engine.Clock(ignoreTimeScale) - start >= secs - 1e-6, cancellationToken);
        }

        /// <summary>
        /// Unlike UniTask, this stub ignores timing and cancelImmediately: the predicate and the
        /// token are both checked only on each Update pass of the frame loop.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
            => PlayerLoop.Wait(predicate, cancellationToken);

        public static UniTask NextFrame(CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            int frame = Time.frameCount;
            return PlayerLoop.Wait(() => Time.frameCount > frame, cancellationToken);
        }

        public static YieldAwaitable Yield() => default;
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken, bool cancelImmediately = false)
            => PlayerLoop.Wait(() => true, cancellationToken);

        public static UniTask WaitForEndOfFrame(MonoBehaviour coroutineRunner, CancellationToken cancellationToken = default, bool cancelImmediately = false)
            => PlayerLoop.Wait(() => true, cancellationToken, PlayerLoop.EndOfFrame);

        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) => default;

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var all = tasks.ToArray();
            if (all.Length == 0) return CompletedTask;
            var p = new Promise();
            int left = all.Length;
            foreach (var t in all)
            {
                var aw = t.GetAwaiter();
                aw.UnsafeOnCompleted(() => p.Transfer(aw.GetResult, () => { if (--left == 0) p.TrySetResult(); }));
            }
            return new UniTask(p);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> _promise;
        private readonly T _result;
        public UniTask(T result) { _promise = null; _result = result; }
        internal UniTask(Promise<T> promise) { _promise = promise; _result = default; }

        public Awaiter GetAwaiter() => new(this);
        public static implicit operator UniTask(UniTask<T> self) => new(self._promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;
            internal Awaiter(UniTask<T> task) { _task = task; }
            public bool IsCompleted => _task._promise == null || _task._promise.IsCompleted;
            public T GetResult() { if (_task._promise == null) return _task._result; _task._promise.Check(); return _task._promise.Result; }
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) { if (_task._promise == null) continuation(); else _task._promise.OnCompleted(continuation); }
        }
    }

    public readonly struct YieldAwaitable
    {
        public Awaiter GetAwaiter() => default;
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => PlayerLoop.Update.Add(() => { continuation(); return true; });
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => Thread.CurrentThread.ManagedThreadId == Engine.MainThreadId;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => Engine.Context.Post(_ => continuation(), null);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise _promise;
        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new(_promise);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => _promise?.TrySetResult();
        public void SetException(Exception exception) { _promise ??= new Promise(); _promise.TrySetException(exception); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.OnCompleted(Runner(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.UnsafeOnCompleted(Runner(ref stateMachine));
        // The promise is made before the state machine is boxed, so the box and the caller's copy share it.
        private Action Runner<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            if (_promise.Runner == null) { IAsyncStateMachine box = stateMachine; _promise.Runner = box.MoveNext; }
            return _promise.Runner;
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> _promise;
        private T _result;
        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => _promise != null ? new UniTask<T>(_promise) : new UniTask<T>(_result);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T result) { if (_promise != null) _promise.TrySetResult(result); else _result = result; }
        public void SetException(Exception exception) { _promise ??= new Promise<T>(); _promise.TrySetException(exception); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.OnCompleted(Runner(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.UnsafeOnCompleted(Runner(ref stateMachine));
        private Action Runner<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            if (_promise.Runner == null) { IAsyncStateMachine box = stateMachine; _promise.Runner = box.MoveNext; }
            return _promise.Runner;
        }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task)
        {
            var aw = task.GetAwaiter();
            aw.UnsafeOnCompleted(() => Report(aw.GetResult));
        }
        private static void Report(Action getResult)
        {
            try { getResult(); }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            var p = new Promise<bool>();
            var aw = task.GetAwaiter();
            aw.UnsafeOnCompleted(() =>
            {
                try { aw.GetResult(); p.TrySetResult(false); }
                catch (OperationCanceledException) { p.TrySetResult(true); }
                catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask<bool>(p);
        }

        public static UniTask Timeout(this UniTask task, TimeSpan timeout, DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update, CancellationTokenSource taskCancellationTokenSource = null)
        {
            var aw = task.GetAwaiter();
            if (aw.IsCompleted) return task;
            var p = new Promise();
            aw.UnsafeOnCompleted(() => p.Transfer(aw.GetResult, () => p.TrySetResult()));
            bool unscaled = delayType != DelayType.DeltaTime;
            double start = Engine.Clock(unscaled), secs = timeout.TotalSeconds;
            PlayerLoop.Update.Add(() =>
            {
                if (p.IsCompleted) return true;
                if (Engine.Clock(unscaled) - start < secs) return false;
                taskCancellationTokenSource?.Cancel();
                p.TrySetException(new TimeoutException("Exceed Timeout:" + timeout));
                return true;
            });
            return new UniTask(p);
        }

        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true)
        {
            var p = new Promise();
            Await(task, useCurrentSynchronizationContext, () => p.Transfer(task.GetAwaiter().GetResult, () => p.TrySetResult()));
            return new UniTask(p);
        }

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true)
        {
            var p = new Promise<T>();
            Await(task, useCurrentSynchronizationContext, () =>
            {
                try { p.TrySetResult(task.GetAwaiter().GetResult()); } catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask<T>(p);
        }

        private static void Await(Task task, bool onContext, Action done)
        {
            if (task.IsCompleted) done();
            else task.ConfigureAwait(onContext).GetAwaiter().UnsafeOnCompleted(done);
        }
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>
        /// Unlike UniTask, which reports progress and honours the token, this stub ignores
        /// progress, timing, cancellationToken and cancelImmediately. The task completes only
        /// through the operation's completed event, so a cancelled token leaves it pending.
        /// </summary>
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (asyncOperation.isDone) return UniTask.CompletedTask;
            var p = new Promise();
            asyncOperation.completed += _ => p.TrySetResult();
            return new UniTask(p);
        }
    }
}
