// Stand-in for Matcha.BackgroundService (not served here): each periodic task added runs on a background thread,
// every Interval, for as long as its StartJob() returns true.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Matcha.BackgroundService
{
    public interface IPeriodicTask
    {
        TimeSpan Interval { get; }
        Task<bool> StartJob();
    }

    public static class BackgroundAggregator
    {
        // On Android this hands the activity to the service; nothing to hand over here.
        public static void Init(object activity) { }
    }

    public class BackgroundAggregatorService
    {
        readonly Dictionary<Type, Func<IPeriodicTask>> tasks = new Dictionary<Type, Func<IPeriodicTask>>();
        CancellationTokenSource running;

        public static BackgroundAggregatorService Instance { get; } = new BackgroundAggregatorService();

        public static void Add<T>(Func<T> create) where T : IPeriodicTask
        {
            lock (Instance.tasks)
                Instance.tasks[typeof(T)] = () => create();
        }

        public static void StartBackgroundService() => Instance.Start();
        public static void StopBackgroundService() => Instance.Stop();

        public void Clear()
        {
            lock (tasks)
                tasks.Clear();
        }

        public void Start()
        {
            lock (tasks)
            {
                if (running != null)
                    return;
                running = new CancellationTokenSource();
                foreach (var create in tasks.Values)
                    Run(create, running.Token);
            }
        }

        public void Stop()
        {
            lock (tasks)
            {
                running?.Cancel();
                running = null;
            }
        }

        static void Run(Func<IPeriodicTask> create, CancellationToken token) => Task.Run(async () =>
        {
            try
            {
                var task = create();
                do
                    await Task.Delay(task.Interval, token);
                while (!token.IsCancellationRequested && await task.StartJob());
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Console.WriteLine("[segundo plano] " + e.GetType().Name + ": " + e.Message);
            }
        });
    }
}
