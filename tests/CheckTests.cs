/*
 * Tests TriggerLineHelper.Check by building small timelines with the TimelineTest helpers and
 * counting the errors. The cases cover delay bounds, waits placed inside a parallel or select,
 * references to other timelines and the dungeon config, zero repeat counts, unknown spells, the
 * target selector, and whether a variable is set before it is read.
 */
using System.Linq;
using CombatRoutine.TriggerModel;
using Common.GUI.Tree;
using Xunit;

namespace Tests
{
    public class CheckTests : TimelineTest
    {
        /// <summary>
        /// Returns the check errors of a timeline named 检查 that holds the given children.
        /// </summary>
        private static string[] Errors(params ITreeBaseNode[] childs)
        {
            return TriggerLineHelper.Check(Line("检查", childs)).Errors.ToArray();
        }

        [Fact]
        public void ChecksTheShippedTimelines()
        {
            LoadShippedTimelines();
            Assert.Empty(TriggerLineHelper.Check(TriggerLineHelper.GetTriggerline("演示")).Errors);
            var errors = TriggerLineHelper.Check(TriggerLineHelper.GetTriggerline("错误示例")).Errors;
            // The error timeline must give exactly ten errors, with one message matched word for
            // word, so changing AddError's format breaks this test.
            Assert.Equal(10, errors.Count);
            Assert.Contains("节点8 多次执行 [0]次: 配置的次数为0", errors);
        }

        [Fact]
        public void DelayOutsideItsRangeAndWaitingInsideAParallelOrSelect()
        {
            // Together these pin the delay range: 0 and 2000 each give an error, 1999 gives none,
            // and Delay 1 inside the parallel gives only the parallel's error.
            Assert.Single(Errors(new TriggerDelayNode { Delay = 0 }));
            Assert.Single(Errors(new TriggerDelayNode { Delay = 2000 }));
            Assert.Empty(Errors(new TriggerDelayNode { Delay = 1999 }));
            Assert.Single(Errors(new TriggerParallel { Childs = { new TriggerDelayNode { Delay = 1 } } }));
            // A condition node errs inside a select but not inside a sequence.
            Assert.Single(Errors(new TriggerSelect { Childs = { new TriggerCondNode() } }));
            Assert.Empty(Errors(Seq(new TriggerCondNode())));
        }

        [Fact]
        public void OtherTimelineMustBeNamedAndFoundWithOneDungeonConfigAtMost()
        {
            TriggerLineHelper.TriggerLines.Add(Line("其他"));
            Assert.Single(Errors(new TriggerExecuteAnotherTrigger()));
            Assert.Single(Errors(new TriggerExecuteAnotherTrigger { ConfigName = "不存在" }));
            Assert.Empty(Errors(new TriggerExecuteAnotherTrigger { ConfigName = "其他" }));

            TriggerLineHelper.TriggerLines[0].UseDungeonConfig = true;
            var line = Line("副本", new TriggerExecuteAnotherTrigger { ConfigName = "其他" });
            line.UseDungeonConfig = true;
            // Both this line and the referenced one use the dungeon config, which gives one error.
            Assert.Single(TriggerLineHelper.Check(line).Errors);
        }

        [Fact]
        public void MultiTimesZeroUnknownSpellAndEmptyNameOrIdWithTheSelectorOff()
        {
            Assert.Single(Errors(Seq(new TriggerMultiTimes { Times = 0 })));
            // 99999 must be unknown to the registered scene and 2874 known, because the check asks
            // for the spell's name.
            Assert.Single(Errors(Act(new TriggerActionLockSpell { SpellId = 99999 })));
            Assert.Empty(Errors(Act(new TriggerActionLockSpell { SpellId = 2874 })));
            Assert.Single(Errors(Act(new TriggerActionSelectenemy())));
            Assert.Empty(Errors(Act(new TriggerActionSelectenemy { TargetSelector = { Enable = true } })));
        }

        [Fact]
        public void VariableReadBeforeAnEnabledNodeSetsIt()
        {
            // Reading before setting in the same order errs, a disabled setter does not count, and
            // an earlier top-level setter covers a nested read.
            Assert.Single(Errors(Seq(WaitVar("v", 1), Act(SetVar("v", 1)))));
            var disabled = Act(SetVar("v", 1));
            disabled.Enable = false;
            Assert.Single(Errors(disabled, Seq(WaitVar("v", 1))));
            Assert.Empty(Errors(Act(SetVar("v", 1)), Seq(WaitVar("v", 1))));
        }
    }
}
