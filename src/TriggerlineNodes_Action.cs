/*
 * Implements the actions that TriggerActionNode runs. They set a timeline variable, force-queue a
 * spell, add to or clear the high-priority GCD/off-GCD queues, lock or unlock a spell, re-enable
 * the opener, or switch target. Each Handle changes shared state on AI.Instance (TriggerlineData
 * or BattleData) and returns whether it acted. Draw returns true when the action drew its own
 * editor, and false to let the generic inspector draw it. Actions implementing ITriggerlineCheck
 * also validate their settings or record data in the check Env.
 */
using System.Collections.Generic;
using System.Numerics;
using AEAssist.MemoryApi;
using AEAssist.View;
using AEAssist.View.DalvaRex;
using Common;
using Common.Define;
using Common.GUI;
using Common.GUI.Tree;
using Common.Helper;
using Common.Language;
using ImGuiNET;
// ReSharper disable StyleCop.SA1600

namespace CombatRoutine.TriggerModel
{
    // 设置变量
    public class TriggerActionAddVariable : ITriggerAction, ITriggerlineCheck
    {
        public string Remark { get; set; }

        public string VariableName { get; set; }

        public int SetVariableVaule { get; set; }

        public string DisplayName => "General/设置变量".Loc();

        public bool Draw()
        {
            return false;
        }

        public bool Handle()
        {
            LogHelper.Info($"SetVariable : {VariableName}={SetVariableVaule}");

            // An existing variable is overwritten and a new one is inserted, so after Handle the
            // name always maps to SetVariableVaule.
            if (AI.Instance.TriggerlineData.Variable.ContainsKey(VariableName))
            {
                AI.Instance.TriggerlineData.Variable[VariableName] = SetVariableVaule;
            }
            else
            {
                AI.Instance.TriggerlineData.Variable.TryAdd(VariableName, SetVariableVaule);
            }

            return true;
        }

        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
           // Reports no error; it only records the variable name in env under EnvKey.Var.
           env.AddData(Env.EnvKey.Var, VariableName);
        }
    }

    public class TriggerActionCastSpell : ITriggerAction
    {
        public SpellConfig SpellConfig { get; set; } = new SpellConfig();

        public string Remark { get; set; }

        public string DisplayName => "技能使用/强制使用技能".Loc();

        public bool Draw()
        {
            SpellConfig.OnGUI();

            return true;
        }

        public bool Handle()
        {
            // For spell id 16501 the action is skipped, returning false without queuing, when
            // GetBattery is below 50 or Robotactive is true.
            if (SpellConfig.SpellId == 16501)
            {
                //Robot
                if (Core.Get<IMemApiMCH>().GetBattery() < 50 || Core.Get<IMemApiMCH>().Robotactive())
                {
                    return false;
                }
            }
            // The spell is appended to the pending NextSlot if one exists; otherwise a new Slot
            // constructed with 2500 is created holding it.
            if (AI.Instance.BattleData.NextSlot != null)
            {
                AI.Instance.BattleData.NextSlot.Add(SpellConfig.Create());
            }
            else
            {
                AI.Instance.BattleData.NextSlot = new Slot(2500).Add(SpellConfig.Create());
            }
            return true;
        }
    }

    // 添加 删除 高优先级技能
    public class TriggerActionHighPrioritySlot : ITriggerAction
    {
        public SpellConfig SpellConfig = new SpellConfig();

        public bool Clear = false;
        public string DisplayName => "技能使用/插入高优先级技能".Loc();

        public string Remark { get; set; }

        public bool Draw()
        {
            ImGui.Text("根据技能是Gcd与否,技能会往Gcd队列/OffGcd队列中插入.此时技能会在对应窗口期用,不会卡手.\n" +
                       "注意,这在特定情况下会出现不符合你的预期的情况\n" +
                       "1.当前没有选中敌人时,插入技能完全失效.如果你期望Boss上天也能用技能,请使用'强制使用技能/队列'\n" +
                       "2.ACR自身逻辑限制(比如忍者结印中),这可能会导致你的插入技能被延迟\n" +
                       "3.你自己在某种情况下清空了队列,导致之前插入的但还没来得及释放的技能全部失效");

            // When Clear is ticked the spell editor is hidden, though the stored SpellConfig still
            // decides which queue Handle clears.
            ImGui.Checkbox("清除对应队列中原有的高优先级技能", ref Clear);
            if (!Clear)
                SpellConfig.OnGUI();

            return true;
        }

        /// <summary>
        /// The spell is created even in Clear mode, because IsAbility chooses the queue. An ability
        /// targets the off-GCD queue and anything else the GCD queue, and Clear empties only that
        /// one queue instead of enqueuing.
        /// </summary>
        public bool Handle()
        {
            Spell spell = SpellConfig.Create();

            if (spell.IsAbility())
            {
                if (Clear)
                {
                    AI.Instance.BattleData.HighPrioritySlots_OffGCD.Clear();

                    return true;
                }

                AI.Instance.BattleData.HighPrioritySlots_OffGCD.Enqueue(spell);
            }
            else
            {
                if (Clear)
                {
                    AI.Instance.BattleData.HighPrioritySlots_GCD.Clear();

                    return true;
                }

                AI.Instance.BattleData.HighPrioritySlots_GCD.Enqueue(spell);
            }

            return true;
        }
    }
    // 锁定技能
    public class TriggerActionLockSpell : ITriggerAction, ITriggerlineCheck
    {
        public string Remark { get; set; }

        public uint SpellId { get; set; }

        public bool Lock { get; set; }
        public string DisplayName => "General/锁定技能".Loc();

        public bool Draw()
        {
            return false;
        }

        /// <summary>
        /// Lock adds the id to BattleData.LockSpellId; unlocking removes it. Both paths return
        /// true.
        /// </summary>
        public bool Handle()
        {
            if (Lock)
            {
                LogHelper.Info("LockSpell : " + SpellId);
                AI.Instance.BattleData.LockSpellId.Add(SpellId);
            }
            else
            {
                LogHelper.Info("UnLockSpell : " + SpellId);
                AI.Instance.BattleData.LockSpellId.Remove(SpellId);
            }

            return true;
        }

        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            // An id whose name lookup comes back empty is reported as not found.
            string spellName = Core.Get<IMemApiSpell>().GetName(SpellId);
            if (string.IsNullOrEmpty(spellName))
            {
                checkResult.AddError(currNode, $"配置的{SpellId} 无法找到"); 
            }
        }
    }
    
    // 重新用起手
    public class TriggerActionReplayOpener : ITriggerAction
    {

        public string DisplayName => "General/重新用起手".Loc();

        public string Remark { get; set; }

        public void Check()
        {
        }

        public bool Draw()
        {
            return false;
        }

        public bool Handle()
        {
            // Marks the opener as unused again; always returns true.
            AI.Instance.BattleData.UsedOpener = false;
            return true;
        }
    }
    // 设置目标
    public class TriggerActionSelectenemy : ITriggerAction, ITriggerlineCheck
    {
        public string      Remark   { get; set; } = string.Empty;
        public TargetSelector TargetSelector = new TargetSelector();
        public string             NameorId;
        public string             DisplayName => "General/切换目标".Loc();

        public bool Draw()
        {
            // The Remark property is copied into a local because a property cannot be passed by
            // ref, then written back.
            string remark = Remark;
            ImGuiHelper.LeftInputText("备注", ref remark, 200u, ImGuiInputTextFlags.None);
            Remark = remark;
            TargetSelector.OnGUI();

            // The name-or-id box is shown only when the target selector is disabled, matching how
            // Handle chooses its path.
            if (!TargetSelector.Enable)
            {
                ImGuiHelper.LeftInputText("NameOrId", ref NameorId);
            }

            return true;
        }

        public bool Handle()
        {
            // With the selector enabled, the target is set only when the chosen unit has a
            // BattleCharacter; true is returned either way.
            if (TargetSelector.Enable)
            {
                var target = TargetSelector.GetTarget();
                if(target.BattleCharacter != null) Core.Get<IMemApiTarget>().SetTarget(target);
                return true;
            }
            // Otherwise every unit whose Name or NpcId text equals NameorId is targeted in turn,
            // so the last match in enumeration order ends up targeted. True is returned even when
            // nothing matches.
            foreach (var ch in TargetMgr.Instance.Units.Values)
            {
                if (ch.Name == NameorId || ch.NpcId.ToString() == NameorId)
                {
                    Core.Get<IMemApiTarget>().SetTarget(ch);
                }
            }

            return true;
        }

        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            // An error is reported only when the selector is off and NameorId is empty.
            if (!TargetSelector.Enable && string.IsNullOrEmpty(NameorId))
            {
                checkResult.AddError(currNode, $"配置的 " + DisplayName + " 中的NameOrId 为空");
            }
        }
    }
}
