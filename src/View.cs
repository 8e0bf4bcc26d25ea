/*
 * Holds two editor pieces for timeline actions. SpellConfig edits a spell id, shows the game's
 * name for it through the registered memory API, and builds a Spell from it. TargetSelector is an
 * on/off switch; its GetTarget picks the unit nearest the player from TargetMgr's units.
 */
using System.Linq;
using System.Numerics;
using AEAssist.MemoryApi;
using Common;
using Common.Define;
using CombatRoutine;
using ImGuiNET;

namespace AEAssist.View
{
    public class SpellConfig
    {
        public uint SpellId { get; set; }

        public void OnGUI()
        {
            // The uint is edited as an int, so ids above int.MaxValue show as negative.
            int spellId = (int)SpellId;
            // A negative entry is ignored and the old id is kept.
            if (ImGui.InputInt("技能Id", ref spellId) && spellId >= 0)
                SpellId = (uint)spellId;
            ImGui.SameLine();
            // An unknown spell shows an empty text, because a null name falls back to "".
            ImGui.Text(Core.Get<IMemApiSpell>().GetName(SpellId) ?? "");
        }

        public Spell Create()
        {
            return new Spell(SpellId);
        }
    }
}

namespace AEAssist.View.DalvaRex
{
    public class TargetSelector
    {
        public bool Enable;

        public void OnGUI()
        {
            ImGui.Checkbox("使用目标选择器(最近的单位)", ref Enable);
        }

        /// <summary>
        /// The unit nearest to the player. With no unit, an agent whose BattleCharacter is null.
        /// </summary>
        public CharacterAgent GetTarget()
        {
            // Needs Core.Me and every unit's BattleCharacter to be set. Units at equal distance
            // keep the dictionary's enumeration order, since OrderBy is stable.
            return TargetMgr.Instance.Units.Values
                            .OrderBy(unit => Vector3.Distance(unit.BattleCharacter.Position, Core.Me.Position))
                            .FirstOrDefault() ?? new CharacterAgent(null);
        }
    }
}
