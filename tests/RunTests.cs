/*
 * xUnit tests that build small trigger trees with the helpers of TimelineTest, run them through
 * AI.Instance.RunTriggerline, and then check timeline variables, battle data, the player's target
 * and the console log. Every test starts from a fresh scene and an empty timeline list set up by
 * the base constructor. Var returns -1 for a variable that was never set, so an expected -1 shows
 * that a step did not run. Passes wraps a node in a sequence, so a true result means the sequence
 * went on past that node.
 */
using System.Diagnostics;
using System.Linq;
using CombatRoutine;
using CombatRoutine.TriggerModel;
using Common;
using Xunit;

namespace Tests
{
    public class RunTests : TimelineTest
    {
        [Fact]
        public void RunsTheTimelineThroughTheStart()
        {
            // Run returns the task's result, which is true once both actions around the 10 ms
            // delay have run.
            Assert.True(Run(Seq(Act(SetVar("a", 1)), new TriggerDelayNode { Delay = 0.01f }, Act(SetVar("b", 2)))));
            Assert.Equal(1, Var("a"));
            Assert.Equal(2, Var("b"));
        }

        [Fact]
        public void SequenceStopsAtAFalseChildUnlessItIgnoresResults()
        {
            // With no conditions, CheckOnce and ReverseResult, this node reports false, as the
            // first assert below shows.
            var fail = new TriggerCondNode { CheckOnce = true, ReverseResult = true };
            Assert.False(Passes(Seq(fail, Act(SetVar("after", 1)))));
            // -1 shows that the sequence stopped at the failing child, so the action after it
            // never ran.
            Assert.Equal(-1, Var("after"));

            // The same failing node is reused, but IgnoreNodeResult lets the sequence run the
            // action anyway and still report true to the outer sequence that Passes builds.
            var ignoring = Seq(fail, Act(SetVar("after", 1)));
            ignoring.IgnoreNodeResult = true;
            Assert.True(Passes(ignoring));
            Assert.Equal(1, Var("after"));
        }

        [Fact]
        public void SelectStopsAtTheFirstTrueChildAndDisabledChildrenAreSkipped()
        {
            var disabled = Act(SetVar("disabled", 1));
            disabled.Enable = false;
            var fail = new TriggerCondNode { CheckOnce = true, ReverseResult = true };
            // The disabled child is skipped and the failing child makes the select move on. The
            // first action stops the select with true, so b is never set. An empty select reports
            // false.
            Assert.True(Passes(new TriggerSelect { Childs = { disabled, fail, Act(SetVar("a", 1)), Act(SetVar("b", 1)) } }));
            Assert.Equal(-1, Var("disabled"));
            Assert.Equal(1, Var("a"));
            Assert.Equal(-1, Var("b"));
            Assert.False(Passes(new TriggerSelect()));
        }

        [Fact]
        public void ParallelBranchWaitsOnAVariableThatTheOtherSets()
        {
            // WaitVar has no CheckOnce, so the first branch keeps checking x until the second
            // branch sets it after its 50 ms delay.
            Run(new TriggerParallel
            {
                Childs =
                {
                    Seq(WaitVar("x", 1), Act(SetVar("y", 1))),
                    Seq(new TriggerDelayNode { Delay = 0.05f }, Act(SetVar("x", 1))),
                },
            });
            Assert.Equal(1, Var("y"));
        }

        [Fact]
        public void MultiTimesRunsItsChildrenTimesOver()
        {
            var action = new TestAction();
            // Both action nodes count into the same TestAction, so 2 nodes times 3 rounds gives 6.
            Assert.True(Passes(new TriggerMultiTimes { Times = 3, Childs = { Act(action), Act(action) } }));
            Assert.Equal(6, action.Count);
        }

        [Fact]
        public void StartingAnotherRunDisposesTheOldOne()
        {
            // RunTriggerline is called directly here instead of through Run, so the context is
            // cleared by hand, as Run does.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // "never" is never set, so this old run waits until something ends it.
            var old = AI.Instance.RunTriggerline(Line("旧", WaitVar("never", 1), Act(SetVar("old", 1))));
            // The old runtime data is kept so that its variables can be checked after the new run
            // has replaced it.
            var oldRuntime = AI.Instance.TriggerlineData;
            Run(Act(SetVar("new", 1)));
            // Starting the new run completed the old task with false, and the old run never
            // reached its second action.
            Assert.True(old.IsCompleted);
            Assert.False(Finish(old));
            Assert.False(oldRuntime.Variable.ContainsKey("old"));
        }

        [Fact]
        public void ActionListDoesEveryAction()
        {
            // The target is cleared first so that the select-enemy action is what sets it.
            Core.Me.Target = null;
            // "9020" is the NpcId of the 机兵 unit in the base scene.
            Run(Act(SetVar("v", 3),
                    new TriggerActionLockSpell { SpellId = 2874, Lock = true },
                    new TriggerActionCastSpell { SpellConfig = { SpellId = 16501 } },
                    new TriggerActionCastSpell { SpellConfig = { SpellId = 2866 } },
                    new TriggerActionHighPrioritySlot { SpellConfig = { SpellId = 2866 } },
                    new TriggerActionHighPrioritySlot { SpellConfig = { SpellId = 2874 } },
                    new TriggerActionReplayOpener(),
                    new TriggerActionSelectenemy { NameorId = "9020" }));
            Assert.Equal(3, Var("v"));
            Assert.Equal(new uint[] { 2874 }, Battle.LockSpellId);
            // Cast actions queue into NextSlot in the order they ran.
            Assert.Equal(new uint[] { 16501, 2866 }, Battle.NextSlot.Spells.Select(spell => spell.Id));
            // 2866 is not an ability in the scene, so it lands in the GCD queue. 2874 is an
            // ability, so it lands in the off-GCD queue.
            Assert.Equal(2866u, Battle.HighPrioritySlots_GCD.Single().Id);
            Assert.Equal(2874u, Battle.HighPrioritySlots_OffGCD.Single().Id);
            // The replay-opener action leaves UsedOpener false.
            Assert.False(Battle.UsedOpener);
            Assert.Equal("机兵", Core.Me.Target.Name);
        }

        [Fact]
        public void Spell16501IsRefusedBelow50BatteryOrWithTheRobotOut()
        {
            var robot = new TriggerActionCastSpell { SpellConfig = { SpellId = 16501 } };
            // The scene starts at 60 battery, so 49 is just below the threshold of 50.
            Scene.Battery = 49;
            Assert.False(robot.Handle());
            Scene.Battery = 50;
            Scene.RobotActive = true;
            Assert.False(robot.Handle());
            // Both refusals left NextSlot null.
            Assert.Null(Battle.NextSlot);
            Scene.RobotActive = false;
            Assert.True(robot.Handle());
            // With 50 battery and no robot out, the cast is queued with a wait of 2500.
            Assert.Equal(2500, Battle.NextSlot.Wait);
        }

        [Fact]
        public void HighPriorityClearEmptiesOnlyTheQueueOfItsSpell()
        {
            new TriggerActionHighPrioritySlot { SpellConfig = { SpellId = 2866 } }.Handle();
            new TriggerActionHighPrioritySlot { SpellConfig = { SpellId = 2874 } }.Handle();
            // Clearing with 16501, an ability, empties the off-GCD queue that holds 2874 and
            // leaves the GCD queue alone. The queue is picked by the spell's kind, not by its id.
            new TriggerActionHighPrioritySlot { SpellConfig = { SpellId = 16501 }, Clear = true }.Handle();
            Assert.Empty(Battle.HighPrioritySlots_OffGCD);
            Assert.Single(Battle.HighPrioritySlots_GCD);
            new TriggerActionHighPrioritySlot { SpellConfig = { SpellId = 2866 }, Clear = true }.Handle();
            Assert.Empty(Battle.HighPrioritySlots_GCD);
        }

        [Fact]
        public void LockAndUnlockSpell()
        {
            new TriggerActionLockSpell { SpellId = 7, Lock = true }.Handle();
            Assert.Contains(7u, Battle.LockSpellId);
            // Lock defaults to false, so this call removes 7 from the list.
            new TriggerActionLockSpell { SpellId = 7 }.Handle();
            Assert.DoesNotContain(7u, Battle.LockSpellId);
        }

        [Fact]
        public void SwitchTargetBySelectorOrByNameOrNpcId()
        {
            // With only the selector enabled, the target becomes 木人 in this scene.
            new TriggerActionSelectenemy { TargetSelector = { Enable = true } }.Handle();
            Assert.Equal("木人", Core.Me.Target.Name);
            new TriggerActionSelectenemy { NameorId = "机兵" }.Handle();
            Assert.Equal("机兵", Core.Me.Target.Name);
            // "541" is 木人's NpcId, so numbers match NpcIds as well as names.
            new TriggerActionSelectenemy { NameorId = "541" }.Handle();
            Assert.Equal("木人", Core.Me.Target.Name);
            // A name that matches no unit leaves the current target in place.
            new TriggerActionSelectenemy { NameorId = "无人" }.Handle();
            Assert.Equal("木人", Core.Me.Target.Name);

            // The scene is installed again after its units are removed. The selector still reports
            // true, but there is nothing to target.
            Scene.Units.Clear();
            Scene.Install();
            Assert.True(new TriggerActionSelectenemy { TargetSelector = { Enable = true } }.Handle());
            Assert.Null(Core.Me.Target);
        }

        [Fact]
        public void ThrowingActionIsLoggedAndTheRestStillRun()
        {
            // The exception message is logged, and the next action in the same node still runs, so
            // the node passes.
            string log = Output(() => Assert.True(Passes(Act(new TestAction { Throw = true }, SetVar("after", 1)))));
            Assert.Contains("坏的测试节点", log);
            Assert.Equal(1, Var("after"));
        }

        [Fact]
        public void CheckOnceWithReverse()
        {
            // The unset variable reads as not equal to 1, so the single check fails, and reversing
            // the result makes it pass.
            Assert.False(Passes(new TriggerCondNode { CheckOnce = true, TriggerConds = { IsVar("unset", 1) } }));
            Assert.True(Passes(new TriggerCondNode { CheckOnce = true, ReverseResult = true, TriggerConds = { IsVar("unset", 1) } }));
        }

        [Fact]
        public void AndNeedsEveryConditionOrNeedsOneAndAThrowingConditionIsNotMet()
        {
            // a is set to 1 first so that the second condition holds.
            Run(Act(SetVar("a", 1)));
            var node = new TriggerCondNode { TriggerConds = { new TestAction { Throw = true }, IsVar("a", 1) } };
            // With And, the throwing condition counts as not met and its message is logged.
            string log = Output(() => Assert.False(node.Check(null)));
            Assert.Contains("坏的测试节点", log);
            // With Or, the second condition alone is enough. Once it checks for 2, neither
            // condition holds.
            node.CondLogicType = TriggerHandleLogicType.Or;
            Assert.True(node.Check(null));
            node.TriggerConds[1] = IsVar("a", 2);
            Assert.False(node.Check(null));
        }

        [Fact]
        public void DelayAndRandomDelayWaitTheirTime()
        {
            var watch = Stopwatch.StartNew();
            Run(new TriggerDelayNode { Delay = 0.1f });
            // Delay is in seconds, so 0.1 gives at least 100 ms. The 900 ms upper bound leaves
            // room for timer polling.
            Assert.InRange(watch.ElapsedMilliseconds, 100, 900);

            watch.Restart();
            // The delta of -1 brings 1.1 s down to 0.1 s, inside the same range.
            Run(new TriggerDebugRandomDelay { Delay = 1.1f, DeltaMin = -1, DeltaMax = -1 });
            Assert.InRange(watch.ElapsedMilliseconds, 100, 900);

            watch.Restart();
            // With DeltaMin above DeltaMax, the wait still fits 100 to 900 ms, so no full second
            // is added.
            Run(new TriggerDebugRandomDelay { Delay = 0.1f, DeltaMin = 1, DeltaMax = 0 });
            Assert.InRange(watch.ElapsedMilliseconds, 100, 900);
        }

        [Fact]
        public void HitCondFinishesTheWaitingConditionWithTrue()
        {
            // The hit node finds the waiting condition by its node name "等待" and finishes it with
            // true, so its branch goes on to set hit.
            Run(new TriggerParallel
            {
                Childs =
                {
                    Seq(WaitVar("never", 1, "等待"), Act(SetVar("hit", 1))),
                    new TriggerDebugHitCond { NodeName = "等待" },
                },
            });
            Assert.Equal(1, Var("hit"));
        }

        [Fact]
        public void RandomHitCondFinishesOneOfTheListedConditions()
        {
            // The choice is random, so it is repeated 10 times to check that exactly one branch
            // fires each time.
            for (int i = 0; i < 10; i++)
            {
                // After one wait is hit, TriggerClearWaitNode ends the other wait, so the parallel
                // can finish.
                Run(new TriggerParallel
                {
                    Childs =
                    {
                        Seq(WaitVar("never", 1, "a"), Act(SetVar("a", 1))),
                        Seq(WaitVar("never", 1, "b"), Act(SetVar("b", 1))),
                        Seq(new TriggerDebugRandomHitCond { NodeNameList = { "a", "b" } }, new TriggerClearWaitNode()),
                    },
                });
                Assert.Equal(1, (Var("a") == 1 ? 1 : 0) + (Var("b") == 1 ? 1 : 0));
            }

            // An empty name list reports false.
            Assert.False(Passes(new TriggerDebugRandomHitCond()));
        }

        [Fact]
        public void ClearTargetNodesAndClearWait()
        {
            foreach (var clear in new TriggerNodeBase[] { new TriggerClearTarget(), new TriggerClearTargetNode() })
            {
                // Targeting the player gives each clear node a target to remove.
                Core.Me.Target = Core.Me;
                Run(clear);
                Assert.Null(Core.Me.Target);
            }

            // Clearing the wait ends the waiting condition without making it true, so after stays
            // -1.
            Run(new TriggerParallel
            {
                Childs = { Seq(WaitVar("never", 1), Act(SetVar("after", 1))), new TriggerClearWaitNode() },
            });
            Assert.Equal(-1, Var("after"));
        }

        [Fact]
        public void RunsAnotherTimelineByNameAndRefusesAMissingOneOrTwoDungeonConfigs()
        {
            // This line becomes TriggerLines[0], which is the entry the dungeon case below marks.
            TriggerLineHelper.TriggerLines.Add(Line("其他", Act(SetVar("other", 1))));
            Assert.True(Passes(new TriggerExecuteAnotherTrigger { ConfigName = "其他" }));
            Assert.Equal(1, Var("other"));

            Assert.False(Passes(new TriggerExecuteAnotherTrigger { ConfigName = "不存在" }));

            // When both the running line and the target line use a dungeon config, the call is
            // refused. The start message is logged, other is not set, and the sequence stops
            // before passed.
            TriggerLineHelper.TriggerLines[0].UseDungeonConfig = true;
            var line = Line("副本", Seq(new TriggerExecuteAnotherTrigger { ConfigName = "其他" }, Act(SetVar("passed", 1))));
            line.UseDungeonConfig = true;
            string log = Output(() => Run(line));
            Assert.Contains("副本流程开始: 副本", log);
            Assert.Equal(-1, Var("other"));
            Assert.Equal(-1, Var("passed"));
        }

        [Fact]
        public void PrintsInfoWithAToastAndTheDutyRecorderLine()
        {
            // Duty recorder playback adds the [任务回顾] line to the printed output.
            Scene.DutyRecorderPlayback = true;
            string log = Output(() => Run(new TriggerPrintDebugInfoNode { Info = "注意", Toast = true }));
            Assert.Contains("[时间轴打印]  注意", log);
            Assert.Contains("[屏幕中央] 注意", log);
            Assert.Contains("[任务回顾]", log);
        }

        [Fact]
        public void LoadsTheTimelinesOfAFolderByTheirName()
        {
            // "演示" resolves and "demo" does not. The asserts then check the node types that the
            // loader rebuilt from the shipped tree.
            LoadShippedTimelines();
            TriggerLine demo = TriggerLineHelper.GetTriggerline("演示");
            Assert.Null(TriggerLineHelper.GetTriggerline("demo"));
            var first = Assert.IsType<TriggerSequence>(demo.TriggerRoot.Childs[0]);
            Assert.IsType<TriggerActionAddVariable>(Assert.IsType<TriggerActionNode>(first.Childs[0]).TriggerActions[0]);
            Assert.IsType<TriggerCondVariable>(Assert.IsType<TriggerCondNode>(((TriggerSequence)((TriggerParallel)demo.TriggerRoot.Childs[1]).Childs[0]).Childs[0]).TriggerConds[0]);
        }
    }
}
