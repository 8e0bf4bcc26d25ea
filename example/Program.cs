// The host's part: loads a scene and a folder of timelines, checks the named timeline, runs it
// through the start while driving the frame timer, then prints what the run left.
using System;
using System.Linq;
using System.Threading;
using CombatRoutine;
using CombatRoutine.TriggerModel;
using Common;
using Common.Helper;
using Stubs;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Exits with 2 on a wrong argument count and 1 when no timeline has the given name. Check
        /// errors are printed but do not stop the run.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("用法: dotnet run --project example -- SCENE TIMELINE_FOLDER TIMELINE_NAME");
                return 2;
            }

            // Loads the scene first, because it sets Core.Me and fills the units and memory API
            // that the timeline reads while it runs.
            GameScene.Load(args[0]);
            TriggerLineHelper.LoadTriggerlines(args[1]);
            TriggerLine triggerLine = TriggerLineHelper.GetTriggerline(args[2]);
            if (triggerLine == null)
            {
                Console.WriteLine($"无法找到名为 {args[2]} 的时间轴.");
                return 1;
            }

            var errors = TriggerLineHelper.Check(triggerLine).Errors;
            Console.WriteLine(errors.Count == 0 ? "检查: 没有错误" : $"检查: {errors.Count} 个错误");
            errors.ForEach(error => Console.WriteLine("  " + error));

            // Waits inside the run finish only from TimerComponent.Update on this thread. Without
            // the loop below calling it, a timeline that waits would never complete.
            var run = AI.Instance.RunTriggerline(triggerLine);
            while (!run.IsCompleted)
            {
                TimerComponent.Instance.Update();
                // About 10 ms per frame, so a wait of 1000 ms takes roughly 100 Update calls.
                Thread.Sleep(10);
            }

            // RunTriggerline created a new BattleData, so this holds only what this run left.
            BattleData battleData = AI.Instance.BattleData;
            Console.WriteLine($"结果: {run.Result}");
            Console.WriteLine($"目标: {Core.Me.Target?.Name ?? "无"}");
            Console.WriteLine($"变量: {string.Join(", ", AI.Instance.TriggerlineData.Variable.Select(v => $"{v.Key}={v.Value}"))}");
            Console.WriteLine($"NextSlot: {(battleData.NextSlot == null ? "无" : $"{battleData.NextSlot.Wait}ms [{string.Join(", ", battleData.NextSlot.Spells.Select(s => s.Id))}]")}");
            Console.WriteLine($"高优先级 GCD: [{string.Join(", ", battleData.HighPrioritySlots_GCD.Select(s => s.Id))}]");
            Console.WriteLine($"高优先级 OffGCD: [{string.Join(", ", battleData.HighPrioritySlots_OffGCD.Select(s => s.Id))}]");
            Console.WriteLine($"锁定技能: [{string.Join(", ", battleData.LockSpellId)}]");
            Console.WriteLine($"UsedOpener: {battleData.UsedOpener}");

            return 0;
        }
    }
}
