/*
 * Defines the nodes of a trigger timeline tree. Composite nodes (root, sequence, select, parallel,
 * repeat) run their enabled children, and leaf nodes wait, check conditions, run actions, clear
 * targets or start another timeline. Every node is started through TriggerNodeBase.Execute.
 * Execute first waits until the runtime allows running, then records the node in RunningNodeStack,
 * awaits the subclass's Run, logs the result and removes the node again. Most composites check the
 * runtime's IsDisposed flag between children so a disposed run stops early. Nodes implementing
 * ITriggerlineCheck report configuration errors into a TriggerlineCheckResult, and OnGUI draws the
 * ImGui editor, where a composite can replace itself through the ref self parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using AEAssist.MemoryApi;
using AEAssist.View;
using AEAssist.View.DalvaRex;
using Common;
using Common.GUI;
using Common.GUI.Tree;
using Common.Helper;
using Common.Language;
using ImGuiNET;
// ReSharper disable StyleCop.SA1600

namespace CombatRoutine.TriggerModel
{
    //行为
    public class TriggerActionNode : TriggerActionBase
    {
        /// <summary>
        /// Actions run in list order by Run and are drawn one after another in OnGUI.
        /// </summary>
        public List<ITriggerAction> TriggerActions = new List<ITriggerAction>();
        public override string DisplayName => "行为".Loc();

        protected override bool OnGUI(ref ITreeBaseNode self, ITreeCompNode treeCompNode)
        {
            // When the base drawing returns true, the action list is not drawn this frame and true
            // is passed up.
            if (base.OnGUI(ref self, treeCompNode))
                return true;

            for (int i = 0; i < TriggerActions.Count; i++)
            {
                // Pushing the index as an ID scope keeps widgets of different actions from sharing
                // ImGui IDs when their labels are identical.
                ImGui.PushID(i);
                ImGui.Text(TriggerActions[i].DisplayName);
                // An action's Draw returns false when it has no editor of its own, and the generic
                // inspector then draws its properties instead.
                if (!TriggerActions[i].Draw())
                    ImGuiHelper.DrawInspector(TriggerActions[i]);
                ImGui.PopID();
            }

            return false;
        }

        /// <summary>
        /// Each action's result is ignored. Once the disposal check at the start passes, the node
        /// returns true even if every action fails or throws.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            if (triggerLineData.IsDisposed)
                return false;
            foreach (var triggerAction in TriggerActions)
            {
                HandleAction(triggerAction);
            }

            return true;
        }

        /// <summary>
        /// An exception thrown by the action is logged and counts as false. The log line shows this
        /// node's type, Id and Name, not the action's.
        /// </summary>
        public bool HandleAction(ITriggerAction action)
        {
            bool ret = false;
            try
            {
                ret = action.Handle();
            }
            catch (Exception e)
            {
                LogHelper.Error(e.ToString());
            }

            LogHelper.Info($"{GetType().Name}  执行行为===> Id: {Id}  Type: {GetType().Name} Name: {Name} Result: {ret}");
            return ret;
        }
    }

    // 模拟Boss上天， 取消选中目标
    public class TriggerClearTarget : TriggerActionBase
    {
        public override string DisplayName => "模拟Boss上天".Loc();

        /// <summary>
        /// Clears the player's current target and always succeeds.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            Core.Me.ClearTarget();
            return true;
        }
    }

    // 清空选中的目标
    public class TriggerClearTargetNode : TriggerActionBase
    {
        public override string DisplayName => "取消选中目标";

        /// <summary>
        /// Same effect as TriggerClearTarget: clears the player's target and returns true.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerRuntime)
        {
            Core.Me.ClearTarget();
            await Task.CompletedTask;

            return true;
        }
    }

    // 清除等待条件
    public class TriggerClearWaitNode : TriggerActionBase
    {
        public override string DisplayName => "清理等待条件".Loc();

        protected override bool OnGUI(ref ITreeBaseNode self, ITreeCompNode treeCompNode)
        {
            if (base.OnGUI(ref self, treeCompNode))
                return true;

            ImGui.Text("此节点会把所有等待中的条件节点完全清理.\n请慎重使用此节点.");

            return false;
        }

        /// <summary>
        /// Asks the runtime to drop every pending wait condition, then always returns true.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerRuntime)
        {
            triggerRuntime.ClearWait();
            await Task.CompletedTask;

            return true;
        }
    }

    // 等待条件节点
    public abstract class TriggerCompBase : TriggerNodeBase, ITreeCompNode
    {
        /// <summary>
        /// Marks the node as a composite; TriggerRoot's constructor runs after this one and
        /// overwrites it with Root.
        /// </summary>
        public TriggerCompBase()
        {
            NodeType = NodeType.Comp;
        }

        [NotDisplay]
        public List<ITreeBaseNode> Childs { get; set; } = new List<ITreeBaseNode>();

        protected override bool OnGUI(ref ITreeBaseNode self, ITreeCompNode treeCompNode)
        {
            if (base.OnGUI(ref self, treeCompNode))
                return true;

            // Each conversion button builds a new composite of the chosen type and writes it into
            // self through the ref parameter. Only Name and the same child instances move over.
            // Id, Enable, Color and type-specific settings such as Times or IgnoreNodeResult take
            // the new object's defaults, and the node gets a fresh GUID. Returning true tells the
            // caller that self was replaced.
            if (ImGui.Button("转换为[并行]".Loc()))
            {
                ITreeCompNode trig                           = self as ITreeCompNode;
                TriggerParallel triggerParallel = new TriggerParallel();
                self = triggerParallel;
                self.Name = trig.Name;

                foreach (var childNode in trig.Childs)
                {
                    triggerParallel.Childs.Add(childNode);
                }

                return true;
            }
            // Keeps the conversion buttons on one row.
            ImGui.SameLine();

            if (ImGui.Button("转换为[序列]".Loc()))
            {
                ITreeCompNode trig  = self as ITreeCompNode;
                TriggerSequence triggerSequence = new TriggerSequence();
                self = triggerSequence;
                self.Name = trig.Name;

                foreach (var childNode in trig.Childs)
                {
                    triggerSequence.Childs.Add(childNode);
                }

                return true;
            }

            ImGui.SameLine();

            if (ImGui.Button("转换为[选择]".Loc()))
            {
                ITreeCompNode trig   = self as ITreeCompNode;
                TriggerSelect triggerSelect = new TriggerSelect();
                self = triggerSelect;
                self.Name = trig.Name;

                foreach (var childNode in trig.Childs)
                {
                    triggerSelect.Childs.Add(childNode);
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// 等待条件
    /// </summary>
    public class TriggerCondNode : TriggerActionBase, ITriggerlineCheck
    {
        /// <summary>
        /// With And, every condition must pass; any other value needs at least one passing
        /// condition.
        /// </summary>
        public TriggerHandleLogicType CondLogicType;

        public List<ITriggerCond> TriggerConds = new List<ITriggerCond>();

        /// <summary>
        /// 只过一次
        /// </summary>
        public bool CheckOnce = false;

        /// <summary>
        /// 反转结果
        /// </summary>
        public bool ReverseResult;

        /// <summary>
        /// The label shows whether the node checks once immediately or waits.
        /// </summary>
        public override string DisplayName => CheckOnce ? "立即检测".Loc() : "等待条件".Loc();

        protected override bool OnGUI(ref ITreeBaseNode self, ITreeCompNode treeCompNode)
        {
            if (base.OnGUI(ref self, treeCompNode))
                return true;

            for (int i = 0; i < TriggerConds.Count; i++)
            {
                ImGui.PushID(i);
                ImGui.Text(TriggerConds[i].GetType().Name);
                ImGuiHelper.DrawInspector(TriggerConds[i]);
                ImGui.PopID();
            }

            return false;
        }

        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            if (triggerLineData.IsDisposed)
                return false;
            // In CheckOnce mode the conditions are evaluated a single time, with null as the
            // parameter object, and ReverseResult flips the outcome. Only this path applies
            // ReverseResult in this method; otherwise the wait is handed to the runtime's
            // WaitCond.
            if (CheckOnce)
            {
                bool ret                        = Check(null);
                if (ReverseResult) ret = !ret;

                return ret;
            }

            return await triggerLineData.WaitCond(this);
        }

        /// <summary>
        /// An empty condition list always passes. With And, the first failing condition returns
        /// false; otherwise the first passing one ends the loop. Example: conditions [false, true]
        /// give false under And and true under the other logic type.
        /// </summary>
        public override bool Check(ITriggerCondParamas condParamas)
        {
            if (TriggerConds.Count > 0)
            {
                if (CondLogicType == TriggerHandleLogicType.And)
                {
                    foreach (var triggerCond in TriggerConds)
                    {
                        if (!HandleCond(triggerCond, condParamas))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    bool atLeastOne = false;
                    foreach (var triggerCond in TriggerConds)
                    {
                        if (HandleCond(triggerCond, condParamas))
                        {
                            atLeastOne = true;

                            break;
                        }
                    }

                    if (!atLeastOne)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A condition that throws is logged and treated as not met.
        /// </summary>
        public bool HandleCond(ITriggerCond cond, ITriggerCondParamas condParamas)
        {
            try
            {
                return cond.Handle(condParamas);
            }
            catch (Exception e)
            {
                LogHelper.Error(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Reports an error when this node sits directly under a parallel or select composite.
        /// </summary>
        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            if (parent is TriggerParallel || parent is TriggerSelect)
            {
                checkResult.AddError(currNode, $"父节点 {parent.Id } 不应该是[并行]或者[选择]");
            }
        }
    }

    // 完成条件
    public class TriggerDebugHitCond : TriggerActionBase
    {
        public override string DisplayName => "完成条件".Loc();

        /// <summary>
        /// The name is handed to the runtime's HitCond when the node runs.
        /// </summary>
        public string NodeName { get; set; } = "";

        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            triggerLineData.HitCond(NodeName);

            return true;
        }
    }

    // 随机延迟
    public class TriggerDebugRandomDelay : TriggerActionBase
    {
        public override string DisplayName => "随机延迟".Loc();

        [LabelName(DisplayName = "延迟")]
        public float Delay { get; set; }

        [LabelName(DisplayName = "浮动下限")]
        public int DeltaMin { get; set; } = -1;

        [LabelName(DisplayName = "浮动上限")]
        public int DeltaMax { get; set; } = 1;

        /// <summary>
        /// The wait is Delay seconds plus an integer offset from RandomInt(DeltaMin, DeltaMax),
        /// added only when DeltaMin &lt;= DeltaMax. It is converted to milliseconds by multiplying
        /// by 1000 and truncating. Example: Delay 2.5 with an offset of 1 gives 3.5 s, or 3500 ms.
        /// The wait's own result is ignored, and only disposal after the wait makes the node return
        /// false.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            float time = Delay;

            if (DeltaMin <= DeltaMax)
            {
                time += RandomHelper.RandomInt(DeltaMin, DeltaMax);
            }

            LogHelper.Info($"{GetType().Name} RandomDelayStart  {(long)(time * 1000)}");

            await TimerComponentSystem.WaitAsync(TimerComponent.Instance, (long)(time * 1000), () => true);

            if (triggerLineData.IsDisposed)
                return false;
            LogHelper.Info($"{GetType().Name} RandomDelayEnd  {(long)(time * 1000)}");

            return true;
        }
    }

    // 随机完成条件
    public class TriggerDebugRandomHitCond : TriggerActionBase
    {
        public          List<string> NodeNameList { get; set; }      = new List<string>();
        public override string       DisplayName => "随机完成条件".Loc();

        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            // An empty list returns false before the random index is drawn.
            if (NodeNameList.Count == 0)
                return false;

            // The index comes from RandomInt(0, Count - 1); with three names that call is
            // RandomInt(0, 2).
            string targetNode = NodeNameList[RandomHelper.RandomInt(0, NodeNameList.Count - 1)];
            triggerLineData.HitCond(targetNode);

            return true;
        }
    }

    /// <summary>
    /// Waits Delay seconds, then returns the timer's result unless the runtime was disposed
    /// meanwhile.
    /// </summary>
    public class TriggerDelayNode : TriggerActionBase, ITriggerlineCheck
    {
        [LabelName(DisplayName = "延迟[秒]")]
        public float Delay { get; set; }

        public override string DisplayName => $"延迟[{Delay:0.00}]秒".Loc();

        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            LogHelper.Info($"{GetType().Name}  Delay Start===> Id: {Id}  Type: {GetType().Name} Name: {Name} Delay(s): {Delay}");
            // Seconds are truncated to whole milliseconds by the int cast, so 0.0015 s becomes 1
            // ms.
            bool ret = await TimerComponentSystem.WaitAsync(TimerComponent.Instance, (int)(Delay * 1000), () => true);
            if (triggerLineData.IsDisposed)
                return false;
            LogHelper.Info($"{GetType().Name}  Delay End===> Id: {Id}  Type: {GetType().Name} Name: {Name} Delay(s): {Delay}");

            return ret;
        }

        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            // The accepted range excludes both ends, so Delay must be greater than 0 and less than
            // 2000 seconds.
            if (Delay <= 0 || Delay >= 2000)
            {
                checkResult.AddError(currNode, $"配置的延迟时间 {Delay} 不在预期 (0~2000秒)"); 
            }
            if (parent is TriggerParallel || parent is TriggerSelect)
            {
                checkResult.AddError(currNode, $"父节点 {parent.Id } 不应该是[并行]或者[选择]");
            }
        }
    }
    
    // 执行另一个时间轴
    public class TriggerExecuteAnotherTrigger : TriggerActionBase, ITriggerlineCheck
    {
        public override string DisplayName => "执行其他时间轴".Loc();

        [LabelName(DisplayName = "时间轴名字(不是文件名)")]
        public string ConfigName { get; set; }

        protected override async Task<bool> Run(ITriggerRuntime triggerData)
        {
            // The lookup is by timeline name, not by file name; an unknown name logs an error and
            // returns false.
            TriggerLine triggerLine = TriggerLineHelper.GetTriggerline(ConfigName);
            if (triggerLine == null)
            {
                LogHelper.PrintError("[加载其他时间轴] 无法找到名为 "+ConfigName+" 的时间轴.");
                return false; 
            }
            
            // Only one dungeon controller can be loaded. A target timeline with its own dungeon
            // config is refused when a controller already exists; otherwise its controller is
            // loaded and started before the target's root runs.
            if (triggerLine.UseDungeonConfig)
            {
                if (AI.Instance.TriggerlineData.DungeonController != null)
                {
                    LogHelper.PrintError("[加载其他时间轴] 当前轴已经加载了副本流程配置,期望加载的时间轴["+ConfigName+"]也有副本流程配置.加载失败.");
                    return false;
                }
                AI.Instance.TriggerlineData.LoadDungeonController(triggerLine);
                AI.Instance.TriggerlineData.RunDungeonController();
            }
            // The other timeline's root runs with this node's runtime, and its result becomes this
            // node's result.
            return await triggerLine.TriggerRoot.Execute(triggerData);
        }
        
        /// <summary>
        /// Validates statically the same problems Run guards against: an empty name, a name with no
        /// timeline, and both the current and the target timeline using dungeon config.
        /// </summary>
        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            if (string.IsNullOrEmpty(ConfigName))
            {
                checkResult.AddError(currNode, $"配置的时间轴名字不能为空"); 
            }
            else
            {
                TriggerLine nextLine = TriggerLineHelper.GetTriggerline(ConfigName);
                if (nextLine == null)
                {
                    checkResult.AddError(currNode, " 无法找到名为 "+ConfigName+" 的时间轴."); 
                }
                else if (triggerLine.UseDungeonConfig && nextLine.UseDungeonConfig)
                {
                    checkResult.AddError(currNode, "当前轴和要加载的轴只能有一个使用副本流程配置");
                }
            }
        }
    }
    public class TriggerIcon
    {
        /// <summary>
        /// Maps composite node types to icon image paths; a type not listed has no entry.
        /// </summary>
        public static Dictionary<Type, string> Type2Icon = new Dictionary<Type, string>()
        {
            {typeof(TriggerRoot), "Resources\\Images\\Triggerline\\icon5.png"},
            {typeof(TriggerSequence), "Resources\\Images\\Triggerline\\icon1.png"},
            {typeof(TriggerParallel), "Resources\\Images\\Triggerline\\icon2.png"},
            {typeof(TriggerSelect),"Resources\\Images\\Triggerline\\icon4.png"},
            {typeof(TriggerMultiTimes),"Resources\\Images\\Triggerline\\icon3.png"},
        };
    }
    /// <summary>
    /// Runs all enabled children in order, Times times over, ignoring their results. With Times 0
    /// nothing runs and true is returned, which Check reports as an error.
    /// </summary>
    public class TriggerMultiTimes : TriggerCompBase, ITriggerlineCheck
    {
        public uint Times { get; set; } = 1;
        public override string DisplayName => $"多次执行 [{Times}]次";

        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            for (uint i = 0; i < Times; i++)
            {
                foreach (var node in Childs)
                {
                    if (triggerLineData.IsDisposed)
                        return false;
                    if (!node.Enable) continue;
                    // Children are expected to be TriggerNodeBase instances; the cast result is
                    // used without a null check.
                    var triggerNodeBase = node as TriggerNodeBase;

                    await triggerNodeBase.Execute(triggerLineData);
                }
            }

            return true;
        }
        public void Check(TriggerCompBase    parent, TriggerNodeBase currNode, TriggerLine triggerLine, Env env,
                          TriggerlineCheckResult checkResult)
        {
            if (Times == 0)
            {
                checkResult.AddError(currNode, $"配置的次数为{Times}"); 
            }
        }
    }

    /// <summary>
    /// Base for every timeline node. Callers use Execute, and subclasses put their behaviour in Run
    /// and optionally in OnGUI.
    /// </summary>
    public abstract class TriggerNodeBase : ITreeBaseNode
    {
        [NotDisplay]
        public abstract string DisplayName { get; }

        protected abstract Task<bool> Run(ITriggerRuntime triggerRuntime);

        [NotDisplay]
        public bool Important { get; set; } = false;

        [NotDisplay]
        public int Id { get; set; }

        [NotDisplay]
        public NodeType NodeType { get; set; }

        /// <summary>
        /// Polls every 500 ms until the runtime may run, returning false if it is disposed while
        /// waiting. The node is then tracked in RunningNodeStack for the duration of Run. During
        /// duty recorder playback, the end of each node is also printed.
        /// </summary>
        public async Task<bool> Execute(ITriggerRuntime triggerRuntime)
        {
            //如果不是正在执行的时间轴 等待时间轴运行
            while (!triggerRuntime.CanRunning())
            {
                if (triggerRuntime.IsDisposed)
                    return false;
                await TimerComponentSystem.WaitAsync(TimerComponent.Instance, 500);
            }

            // Entries are added and removed by node identity. Nodes that finish out of order, such
            // as parallel branches, each remove only themselves.
            triggerRuntime.RunningNodeStack.Add(this);
            LogHelper.Info($"[战斗时间 {AI.Instance.BattleData.CurrBattleTimeInSec } 秒] 节点{Id} {DisplayName} 开始执行 {Name} --  {GetType().Name}");
            bool ret = await Run(triggerRuntime);
            LogHelper.Info($"[战斗时间 {AI.Instance.BattleData.CurrBattleTimeInSec } 秒] 节点{Id} {DisplayName} 执行完毕 结果:{ret} {Name} --  {GetType().Name}");
            if (Core.Get<IMemApiTarget>().InDutyRecorderPlayback())
            {
                LogHelper.Print($"[任务回顾] 战斗时间 {AI.Instance.BattleData.CurrBattleTimeInSec }秒 执行时间轴节点结束 Id {Id}-{DisplayName} : {Name} 结果 {ret}");
            }
            triggerRuntime.RunningNodeStack.Remove(this);

            return ret;
        }

        /// <summary>
        /// The interface call forwards to the protected virtual so subclasses override one method;
        /// a true result means drawing stopped early, as when a composite replaced itself.
        /// </summary>
        bool ITreeBaseNode.OnGUI(ref ITreeBaseNode self, ITreeCompNode compNode)
        {
            return OnGUI(ref self, compNode);
        }

        protected virtual bool OnGUI(ref ITreeBaseNode self, ITreeCompNode treeCompNode)
        {
            return false;
        }

        /// <summary>
        /// A new GUID is generated for every constructed node, including nodes created by composite
        /// conversion.
        /// </summary>
        [NotDisplay]  public string  GUID    { get; set; } = System.Guid.NewGuid().ToString();

        [NotDisplay]  public Vector4 Color      { get; set; } = new Vector4(1f, 1f, 0.4f, 1f);

        /// <summary>
        /// Composite nodes skip children whose Enable is false.
        /// </summary>
        [NotDisplay]  public bool    Enable     { get; set; } = true;

        [NotDisplay]  public string  Name       { get; set; } = string.Empty;
    }
    /// <summary>
    /// 并行节点
    /// </summary>
    public class TriggerParallel : TriggerCompBase
    {
        public override string DisplayName => "并行".Loc();

        /// <summary>
        /// Starts every enabled child at once and waits for all of them. Children's results are
        /// ignored, and the node returns true unless the runtime was disposed.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            if (triggerLineData.IsDisposed)
                return false;
            List<Task> tasks = new List<Task>();
            foreach (var node in Childs)
            {
                if (!node.Enable) continue;
                var triggerNodeBase = node as TriggerNodeBase;
                // Execute is called without await so the children run concurrently; each one still
                // waits on CanRunning itself.
                tasks.Add(triggerNodeBase.Execute(triggerLineData));
            }

            await Task.WhenAll(tasks);
            if (triggerLineData.IsDisposed)
                return false;
            return true;
        }
    }

    // 打印描述信息
    public class TriggerPrintDebugInfoNode : TriggerActionBase
    {
        public string Info { get; set; }   = "";
        public override string  DisplayName => "打印信息".Loc();

        [LabelName(DisplayName = "在屏幕中央提示")]
        public bool Toast { get; set; } = false;

        /// <summary>
        /// Writes Info to the log and, when Toast is set, also shows it on screen; always succeeds.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            LogHelper.Print("时间轴打印",$" {Info}");
            if(Toast) Core.Get<IMemApiChatMessage>().Toast(Info);
            return true;
        }
    }
    // 根节点
    public class TriggerRoot : TriggerCompBase
    {
        /// <summary>
        /// Runs after the TriggerCompBase constructor, so NodeType ends as Root.
        /// </summary>
        public TriggerRoot()
        {
            NodeType = NodeType.Root;
        }

        public override string DisplayName => "Start";

        /// <summary>
        /// Runs enabled children in order and ignores their results; only disposal makes it return
        /// false.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            foreach (var node in Childs)
            {
                if (triggerLineData.IsDisposed)
                    return false;
                if (!node.Enable) continue;
                var triggerNodeBase = node as TriggerNodeBase;

                await triggerNodeBase.Execute(triggerLineData);
            }

            return true;
        }
    }

    // 选择
    public class TriggerSelect : TriggerCompBase
    {
        public override string DisplayName => "选择".Loc();

        /// <summary>
        /// Returns true at the first enabled child that succeeds. When every child fails, or none
        /// is enabled, it returns false.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            foreach (var node in Childs)
            {
                if (triggerLineData.IsDisposed)
                    return false;
                if (!node.Enable) continue;
                var triggerNodeBase = node as TriggerNodeBase;

                if (await triggerNodeBase.Execute(triggerLineData))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// 序列节点
    /// </summary>
    public class TriggerSequence : TriggerCompBase
    {
        public override string DisplayName => IgnoreNodeResult ? "顺序".Loc() : "序列".Loc();

        [LabelName(DisplayName = "顺序模式[子节点false不导致中断]")]
        public bool IgnoreNodeResult { get; set; }

        /// <summary>
        /// Stops with false at the first failing child unless IgnoreNodeResult is set; an empty
        /// list gives true. Example: results [true, false, true] return false after the second
        /// child without running the third, while with IgnoreNodeResult all three run and the node
        /// returns true.
        /// </summary>
        protected override async Task<bool> Run(ITriggerRuntime triggerLineData)
        {
            foreach (var node in Childs)
            {
                if (triggerLineData.IsDisposed)
                    return false;
                if (!node.Enable) continue;
                var triggerNodeBase = node as TriggerNodeBase;

                var ret = await triggerNodeBase.Execute(triggerLineData);
                if (!ret)
                {
                    if (!IgnoreNodeResult) return false;
                }
            }

            return true;
        }
    }
}
