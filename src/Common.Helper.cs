using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Common.Helper
{
    public static class LogHelper
    {
        public static void Info(string msg)
        {
            Console.WriteLine($"[Info] {msg}");
        }

        public static void Error(string msg)
        {
            Console.WriteLine($"[Error] {msg}");
        }

        public static void Print(string msg)
        {
            Console.WriteLine($"[Print] {msg}");
        }

        public static void Print(string title, string msg)
        {
            Console.WriteLine($"[Print] [{title}] {msg}");
        }

        public static void PrintError(string msg)
        {
            Console.WriteLine($"[PrintError] {msg}");
        }
    }

    public static class RandomHelper
    {
        /// <summary>
        /// A whole number from min to max, both ends included.
        /// </summary>
        public static int RandomInt(int min, int max)
        {
            return Random.Shared.Next(min, max + 1);
        }
    }

    /// <summary>
    /// The frame timer. The host calls Update once a frame, and the waits whose time has come
    /// complete inside that call, on the host's thread.
    /// </summary>
    public class TimerComponent
    {
        public static TimerComponent Instance { get; } = new TimerComponent();

        internal readonly List<TimerComponentSystem.Wait> Waits = new List<TimerComponentSystem.Wait>();

        public void Update()
        {
            // Waits added while the finished ones continue are first checked on the next frame.
            foreach (var wait in Waits.ToArray())
            {
                bool ok = wait.Check == null || wait.Check();
                if (!ok || Stopwatch.GetElapsedTime(wait.Start).TotalMilliseconds >= wait.Time)
                {
                    Waits.Remove(wait);
                    wait.Done.SetResult(ok);
                }
            }
        }
    }

    public static class TimerComponentSystem
    {
        internal class Wait
        {
            public long Start;
            public long Time;
            public Func<bool> Check;
            public TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Waits time ms. Each frame of the wait calls check; a false ends the wait at once with
        /// false. Otherwise the wait ends with true.
        /// </summary>
        public static Task<bool> WaitAsync(TimerComponent self, long time, Func<bool> check = null)
        {
            var wait = new Wait { Start = Stopwatch.GetTimestamp(), Time = time, Check = check };
            self.Waits.Add(wait);
            return wait.Done.Task;
        }
    }
}
