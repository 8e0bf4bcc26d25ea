/*
 * Keeps one battle's state in the AI singleton. RunTriggerline swaps in a fresh BattleData and a
 * fresh runtime, can start the dungeon flow, then runs the timeline's root against the new
 * runtime. Timeline actions leave their results in BattleData: the next slot, the priority queues,
 * the locked spells and the opener flag. BattleData also times the battle from the moment it is
 * created. Spell and Slot only hold ids and waits, and Spell asks the registered memory API
 * whether its id is an ability.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AEAssist.MemoryApi;
using CombatRoutine.TriggerModel;
using Common;

namespace CombatRoutine
{
    public class AI
    {
        /// <summary>
        /// Program reads BattleData and TriggerlineData from this instance after the run has
        /// finished.
        /// </summary>
        public static AI Instance { get; } = new AI();

        /// <summary>
        /// Replaced on every RunTriggerline, so any reference kept from an earlier run points to
        /// stale data.
        /// </summary>
        public BattleData BattleData = new BattleData();

        /// <summary>
        /// Null until the first RunTriggerline. TriggerCondVariable.Handle reads it without a null
        /// check.
        /// </summary>
        public TriggerlineData TriggerlineData;

        /// <summary>
        /// Runs a timeline at battle start, on a new runtime. The old runtime is disposed, which
        /// ends its run.
        /// </summary>
        public async Task<bool> RunTriggerline(TriggerLine triggerLine)
        {
            TriggerlineData?.Dispose();
            BattleData = new BattleData();
            TriggerlineData runtime = new TriggerlineData();
            TriggerlineData = runtime;
            if (triggerLine.UseDungeonConfig)
            {
                // Must come before RunDungeonController, which calls Run on the controller this
                // creates.
                runtime.LoadDungeonController(triggerLine);
                runtime.RunDungeonController();
            }

            return await triggerLine.TriggerRoot.Execute(runtime);
        }
    }

    public class BattleData
    {
        /// <summary>
        /// Captured when the object is built, so battle time counts from the RunTriggerline that
        /// created it.
        /// </summary>
        private readonly long startTick = Environment.TickCount64;

        /// <summary>
        /// Integer division truncates, so 2999 ms gives 2.
        /// </summary>
        public long CurrBattleTimeInSec => (Environment.TickCount64 - startTick) / 1000;

        public Slot NextSlot;

        public Queue<Spell> HighPrioritySlots_GCD = new Queue<Spell>();

        public Queue<Spell> HighPrioritySlots_OffGCD = new Queue<Spell>();

        public HashSet<uint> LockSpellId = new HashSet<uint>();

        public bool UsedOpener;
    }

    public class Spell
    {
        public Spell(uint id)
        {
            Id = id;
        }

        public uint Id { get; }

        public bool IsAbility()
        {
            // Core.Get indexes a dictionary, so without a registered IMemApiSpell this throws
            // KeyNotFoundException.
            return Core.Get<IMemApiSpell>().IsAbility(Id);
        }
    }

    /// <summary>
    /// The spells to cast together within Wait ms.
    /// </summary>
    public class Slot
    {
        public Slot(int wait)
        {
            Wait = wait;
        }

        public int Wait { get; }

        public List<Spell> Spells { get; } = new List<Spell>();

        /// <summary>
        /// Returns the same slot so calls chain: new Slot(500).Add(a).Add(b) holds two spells to
        /// cast within 500 ms.
        /// </summary>
        public Slot Add(Spell spell)
        {
            Spells.Add(spell);
            return this;
        }
    }
}
