// Stand-in of the game client, the host of the combat routine: the game's memory as read from a
// scene file (JSON) instead of from the running game. Every answer comes from the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using AEAssist.MemoryApi;
using Common;
using Common.Define;
using Newtonsoft.Json;

namespace Stubs
{
    public class GameScene : IMemApiTarget, IMemApiChatMessage, IMemApiMCH, IMemApiSpell
    {
        public class Unit
        {
            public uint ObjectId;
            public string Name;
            public uint NpcId;
            public Vector3 Position;

            public BattleCharacter ToCharacter()
            {
                return new BattleCharacter { Name = Name, NpcId = NpcId, Position = Position };
            }
        }

        public class SpellInfo
        {
            public uint Id;
            public string Name;
            public bool IsAbility;
        }

        public Unit Player = new Unit();
        public List<Unit> Units = new List<Unit>();
        public int Battery;
        public bool RobotActive;
        public bool DutyRecorderPlayback;
        public List<SpellInfo> Spells = new List<SpellInfo>();

        public static GameScene Load(string path)
        {
            var scene = JsonConvert.DeserializeObject<GameScene>(File.ReadAllText(path));
            scene.Install();

            return scene;
        }

        /// <summary>
        /// Sets Core.Me, registers the scene in Core and fills TargetMgr's units.
        /// </summary>
        public void Install()
        {
            Core.Me = Player.ToCharacter();
            Core.RegisterMemApi(this);
            TargetMgr.Instance.Units.Clear();
            foreach (var unit in Units)
            {
                TargetMgr.Instance.Units[unit.ObjectId] = new CharacterAgent(unit.ToCharacter());
            }
        }

        public void SetTarget(CharacterAgent target)
        {
            Core.Me.Target = target.BattleCharacter;
        }

        public bool InDutyRecorderPlayback()
        {
            return DutyRecorderPlayback;
        }

        public void Toast(string msg)
        {
            Console.WriteLine($"[屏幕中央] {msg}");
        }

        public int GetBattery()
        {
            return Battery;
        }

        public bool Robotactive()
        {
            return RobotActive;
        }

        public string GetName(uint spellId)
        {
            return Spells.FirstOrDefault(spell => spell.Id == spellId)?.Name;
        }

        bool IMemApiSpell.IsAbility(uint spellId)
        {
            return Spells.FirstOrDefault(spell => spell.Id == spellId)?.IsAbility ?? false;
        }
    }
}
