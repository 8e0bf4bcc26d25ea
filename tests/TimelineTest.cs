/*
 * Base class for timeline tests, with scene setup, tree-building helpers and a loop that drives
 * TimerComponent until a run ends. Run clears the synchronization context, starts the line through
 * AI.Instance.RunTriggerline and hands the task to Finish, which pumps the timer until the task
 * completes. Var reads the variables of whatever run AI.Instance holds now, so it reflects the
 * last run started. Parallel tests are disabled for the assembly because AI.Instance,
 * TriggerLineHelper.TriggerLines and Console.Out are shared statics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using CombatRoutine;
using CombatRoutine.TriggerModel;
using Common.GUI.Tree;
using Common.Helper;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test starts from a new scene and runs timelines through AI's start, driving the frame
    // timer as the host does.
    public abstract class TimelineTest
    {
        /// <summary>
        /// Battery 60 is above the 50 that spell 16501 needs. The two units differ in name, NpcId
        /// and position. IsAbility decides whether a spell goes to the GCD or the off-GCD queue.
        /// </summary>
        protected readonly GameScene Scene = new GameScene
        {
            Battery = 60,
            Units =
            {
                new GameScene.Unit { ObjectId = 1001, Name = "木人", NpcId = 541, Position = new Vector3(5, 0, 0) },
                new GameScene.Unit { ObjectId = 1002, Name = "机兵", NpcId = 9020, Position = new Vector3(20, 0, 0) },
            },
            Spells =
            {
                new GameScene.SpellInfo { Id = 16501, Name = "自走人偶", IsAbility = true },
                new GameScene.SpellInfo { Id = 2866, Name = "分裂弹" },
                new GameScene.SpellInfo { Id = 2874, Name = "整备", IsAbility = true },
            },
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test installs a fresh scene and
        /// drops the timelines that earlier tests registered.
        /// </summary>
        protected TimelineTest()
        {
            Scene.Install();
            TriggerLineHelper.TriggerLines.Clear();
        }

        protected static BattleData Battle => AI.Instance.BattleData;

        protected static bool Run(TriggerLine triggerLine)
        {
            // As in the host, the nodes continue on the thread that drives the timer.
            SynchronizationContext.SetSynchronizationContext(null);
            return Finish(AI.Instance.RunTriggerline(triggerLine));
        }

        protected static bool Finish(Task<bool> run)
        {
            var watch = Stopwatch.StartNew();
            // Each Update fires due timers, which resume waiting nodes on this thread. The 1 ms
            // sleep keeps the loop from spinning, and the 10 s cap stops a run that never ends
            // from hanging the suite.
            while (!run.IsCompleted && watch.ElapsedMilliseconds < 10000)
            {
                TimerComponent.Instance.Update();
                Thread.Sleep(1);
            }

            // The test fails here instead of blocking on Result when the run did not end.
            Assert.True(run.IsCompleted, "the timeline did not finish");
            return run.Result;
        }

        protected static bool Run(params ITreeBaseNode[] childs)
        {
            return Run(Line("测试", childs));
        }

        // Whether the node's result lets the sequence around it go on.
        protected static bool Passes(TriggerNodeBase node)
        {
            // If the node stops the sequence, passed is never set and Var returns -1.
            Run(Seq(node, Act(SetVar("passed", 1))));
            return Var("passed") == 1;
        }

        protected static void LoadShippedTimelines()
        {
            // The path climbs from the test output directory to the repository's example folder.
            TriggerLineHelper.LoadTriggerlines(Path.Combine(AppContext.BaseDirectory, "../../../../example/timelines"));
        }

        protected static TriggerLine Line(string name, params ITreeBaseNode[] childs)
        {
            return new TriggerLine { Name = name, TriggerRoot = new TriggerRoot { Childs = childs.ToList() } };
        }

        protected static TriggerSequence Seq(params ITreeBaseNode[] childs)
        {
            return new TriggerSequence { Childs = childs.ToList() };
        }

        protected static TriggerActionNode Act(params ITriggerAction[] actions)
        {
            return new TriggerActionNode { TriggerActions = actions.ToList() };
        }

        protected static TriggerActionAddVariable SetVar(string name, int value)
        {
            return new TriggerActionAddVariable { VariableName = name, SetVariableVaule = value };
        }

        protected static TriggerCondVariable IsVar(string name, int value)
        {
            return new TriggerCondVariable { VariableName = name, Value = value };
        }

        protected static TriggerCondNode WaitVar(string name, int value, string nodeName = "")
        {
            // Without CheckOnce the node keeps waiting for the value. The name lets the
            // hit-condition nodes find it.
            return new TriggerCondNode { Name = nodeName, TriggerConds = { IsVar(name, value) } };
        }

        protected static int Var(string name)
        {
            // -1 marks a variable that the current run never set.
            return AI.Instance.TriggerlineData.Variable.TryGetValue(name, out int value) ? value : -1;
        }

        protected static string Output(Action action)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Console output is restored even when the action throws, so one failing test
                // cannot keep capturing the log of later ones.
                Console.SetOut(old);
            }

            return writer.ToString();
        }

        /// <summary>
        /// One class serves as both an action and a condition. Count goes up before the throw, so
        /// even failing calls are counted.
        /// </summary>
        protected class TestAction : ITriggerAction, ITriggerCond
        {
            public int Count;
            public bool Throw;

            public string DisplayName => "测试";

            public string Remark { get; set; }

            public bool Draw()
            {
                return false;
            }

            public bool Handle()
            {
                Count++;
                if (Throw) throw new InvalidOperationException("坏的测试节点");
                return true;
            }

            public bool Handle(ITriggerCondParamas condParamas)
            {
                return Handle();
            }
        }
    }
}
