/*
 * Holds the timeline model and its two passes. TriggerLineHelper loads timelines from JSON, finds
 * them by name, and checks them without running: it walks the enabled nodes depth first and
 * gathers each node's own checks and those of its actions and conditions. One Env is shared by the
 * whole walk and records what earlier nodes set. TriggerlineData is the runtime a run executes
 * against. It holds variables and the running stack, plus condition waits that the frame timer
 * polls and that HitCond, ClearWait or disposal can end early.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.GUI.Tree;
using Common.Helper;
using Newtonsoft.Json;

namespace CombatRoutine.TriggerModel
{
    public abstract class TriggerActionBase : TriggerNodeBase
    {
        public TriggerActionBase()
        {
            // Every action node marks itself Action, which the tree editor can read through
            // NodeType.
            NodeType = NodeType.Action;
        }

        /// <summary>
        /// Passes by default; a subclass overrides this to gate its action.
        /// </summary>
        public virtual bool Check(ITriggerCondParamas condParamas)
        {
            return true;
        }
    }

    public interface ITriggerAction
    {
        string DisplayName { get; }

        string Remark { get; set; }

        /// <summary>
        /// False when the action has no editor of its own, so the inspector draws it.
        /// </summary>
        bool Draw();

        bool Handle();
    }

    // 事件参数. 程序中没有事件, 运行时传入null
    public interface ITriggerCondParamas
    {
    }

    public interface ITriggerCond
    {
        bool Handle(ITriggerCondParamas condParamas);
    }

    public enum TriggerHandleLogicType
    {
        And,
        Or,
    }

    public interface ITriggerlineCheck
    {
        void Check(TriggerCompBase parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                   TriggerlineCheckResult checkResult);
    }

    // 检测变量
    public class TriggerCondVariable : ITriggerCond, ITriggerlineCheck
    {
        public string VariableName { get; set; }

        public int Value { get; set; }

        /// <summary>
        /// An unset variable is false rather than 0, so Value 0 with no variable set does not
        /// match.
        /// </summary>
        public bool Handle(ITriggerCondParamas condParamas)
        {
            // Reads the runtime currently installed in AI.Instance, not the runtime the node is
            // running under.
            return AI.Instance.TriggerlineData.Variable.TryGetValue(VariableName, out int value) && value == Value;
        }

        public void Check(TriggerCompBase parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            // Env holds only what nodes earlier in the walk recorded. A setter that is disabled or
            // placed later does not count, as CheckTests shows.
            if (!env.HasData(Env.EnvKey.Var, VariableName))
            {
                checkResult.AddError(currNode, $"变量 {VariableName} 在此之前没有被设置");
            }
        }
    }

    public class TriggerLine
    {
        public string Name { get; set; }

        public bool UseDungeonConfig { get; set; }

        /// <summary>
        /// The default keeps TriggerRoot non-null when the JSON has no root.
        /// </summary>
        public TriggerRoot TriggerRoot { get; set; } = new TriggerRoot();
    }

    // 检查时间轴时的环境
    public class Env
    {
        public enum EnvKey
        {
            Var,
        }

        /// <summary>
        /// One set per key, so adding the same variable name twice keeps one entry.
        /// </summary>
        private readonly Dictionary<EnvKey, HashSet<string>> data = new Dictionary<EnvKey, HashSet<string>>();

        public void AddData(EnvKey key, string value)
        {
            if (!data.TryGetValue(key, out var values))
            {
                values = new HashSet<string>();
                data[key] = values;
            }

            values.Add(value);
        }

        public bool HasData(EnvKey key, string value)
        {
            return data.TryGetValue(key, out var values) && values.Contains(value);
        }
    }

    public class TriggerlineCheckResult
    {
        public List<string> Errors { get; } = new List<string>();

        public void AddError(TriggerNodeBase node, string msg)
        {
            // Gives lines such as "节点8 多次执行 [0]次: 配置的次数为0", which CheckTests matches word for
            // word.
            Errors.Add($"节点{node.Id} {node.DisplayName}: {msg}");
        }
    }

    public static class TriggerLineHelper
    {
        /// <summary>
        /// LoadTriggerlines replaces the whole list, and tests also add to it directly.
        /// </summary>
        public static List<TriggerLine> TriggerLines = new List<TriggerLine>();

        /// <summary>
        /// Loads every *.json of the folder as a timeline, each node keeping its class.
        /// </summary>
        public static void LoadTriggerlines(string folder)
        {
            // With Auto, JSON "$type" entries restore each node as its concrete class even where
            // the field is declared as a base type or interface.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            TriggerLines = Directory.GetFiles(folder, "*.json")
                                    .Select(file => JsonConvert.DeserializeObject<TriggerLine>(File.ReadAllText(file), settings))
                                    .ToList();
        }

        // By the timeline's Name, not its file name.
        public static TriggerLine GetTriggerline(string name)
        {
            // When names repeat, the first loaded wins; with no match the result is null.
            return TriggerLines.FirstOrDefault(line => line.Name == name);
        }

        public static TriggerlineCheckResult Check(TriggerLine triggerLine)
        {
            var checkResult = new TriggerlineCheckResult();
            // A single Env serves the whole walk, so a variable set in an earlier sibling subtree
            // counts for every later node.
            Check(triggerLine.TriggerRoot, triggerLine, new Env(), checkResult);

            return checkResult;
        }

        // Depth first over the enabled nodes, in child order.
        private static void Check(TriggerCompBase parent, TriggerLine triggerLine, Env env,
                                  TriggerlineCheckResult checkResult)
        {
            foreach (var child in parent.Childs)
            {
                // Skipping a disabled node also skips its whole subtree and anything it would
                // record in Env.
                if (!child.Enable) continue;
                var node = child as TriggerNodeBase;
                var checks = new List<ITriggerlineCheck>();
                // Checks run in this order: the node itself, then its actions, then its
                // conditions, and errors are listed in that order.
                if (node is ITriggerlineCheck nodeCheck) checks.Add(nodeCheck);
                if (node is TriggerActionNode actionNode) checks.AddRange(actionNode.TriggerActions.OfType<ITriggerlineCheck>());
                if (node is TriggerCondNode condNode) checks.AddRange(condNode.TriggerConds.OfType<ITriggerlineCheck>());
                foreach (var check in checks)
                {
                    // The parent is passed so a check can judge where the node stands, as the
                    // tests do for waits inside a parallel or select.
                    check.Check(parent, node, triggerLine, env, checkResult);
                }

                // Recurses only after the node's own checks, so those checks do not see anything
                // its children record.
                if (node is TriggerCompBase compNode)
                    Check(compNode, triggerLine, env, checkResult);
            }
        }
    }

    public interface ITriggerRuntime
    {
        bool IsDisposed { get; }

        List<TriggerNodeBase> RunningNodeStack { get; }

        bool CanRunning();

        Task<bool> WaitCond(TriggerCondNode node);

        void HitCond(string nodeName);

        void ClearWait();
    }

    // 时间轴运行时
    public class TriggerlineData : ITriggerRuntime
    {
        /// <summary>
        /// Pending condition waits, one completion source each, which HitCond and ClearWait
        /// complete.
        /// </summary>
        private readonly List<(TriggerCondNode Node, TaskCompletionSource<bool> Done)> waits =
            new List<(TriggerCondNode Node, TaskCompletionSource<bool> Done)>();

        public bool IsDisposed { get; private set; }

        public List<TriggerNodeBase> RunningNodeStack { get; } = new List<TriggerNodeBase>();

        public ConcurrentDictionary<string, int> Variable { get; } = new ConcurrentDictionary<string, int>();

        public DungeonController DungeonController { get; private set; }

        // A disposed runtime ends its waits with false.
        public void Dispose()
        {
            // Sets the flag before clearing, so code resumed by ClearWait already sees IsDisposed
            // true.
            IsDisposed = true;
            ClearWait();
        }

        public bool CanRunning()
        {
            // A runtime counts as running only while AI holds it, so a replaced runtime stops even
            // before it is disposed.
            return AI.Instance.TriggerlineData == this;
        }

        public void LoadDungeonController(TriggerLine triggerLine)
        {
            DungeonController = new DungeonController(triggerLine);
        }

        public void RunDungeonController()
        {
            DungeonController.Run();
        }

        /// <summary>
        /// The node's Check is polled each frame: true when it passes, true at once on HitCond
        /// with the node's name, false on ClearWait or disposal.
        /// </summary>
        public async Task<bool> WaitCond(TriggerCondNode node)
        {
            var done = new TaskCompletionSource<bool>();
            waits.Add((node, done));
            // long.MaxValue means time never ends the poll. It ends when the check returns false,
            // which TimerComponent.Update reports as false once done is finished or
            // node.Check(null) passes.
            Task<bool> poll = TimerComponentSystem.WaitAsync(TimerComponent.Instance, long.MaxValue,
                                                             () => !done.Task.IsCompleted && !node.Check(null));
            // If done finishes first, the poll stays in the timer list until the next Update,
            // where its check sees done complete and removes it.
            await Task.WhenAny(done.Task, poll);
            // Tuple equality compares the completion source by reference, so only this call's
            // entry is removed.
            waits.Remove((node, done));

            // The poll ends first only when the condition passed; disposal ends the wait through ClearWait.
            return !done.Task.IsCompleted || done.Task.Result;
        }

        public void HitCond(string nodeName)
        {
            // Copies first because completing a source can run the awaiting code inline, which
            // removes entries from waits during the loop.
            foreach (var wait in waits.Where(wait => wait.Node.Name == nodeName).ToList())
            {
                // TrySetResult ignores waits that are already complete instead of throwing.
                wait.Done.TrySetResult(true);
            }
        }

        public void ClearWait()
        {
            // Copied for the same reason as in HitCond, since continuations may remove entries
            // during the loop.
            foreach (var wait in waits.ToList())
            {
                wait.Done.TrySetResult(false);
            }
        }
    }
}
