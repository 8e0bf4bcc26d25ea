using System;
using System.Collections.Generic;
using System.Numerics;
using Common.Define;

namespace Common
{
    public static class Core
    {
        /// <summary>
        /// The local player, set by the host.
        /// </summary>
        public static BattleCharacter Me;

        private static readonly Dictionary<Type, object> MemApis = new Dictionary<Type, object>();

        /// <summary>
        /// The host registers its memory API object once, under every interface it implements.
        /// </summary>
        public static void RegisterMemApi(object memApi)
        {
            foreach (var type in memApi.GetType().GetInterfaces())
            {
                MemApis[type] = memApi;
            }
        }

        public static T Get<T>()
        {
            return (T)MemApis[typeof(T)];
        }
    }
}

namespace Common.Language
{
    public static class LanguageHelper
    {
        /// <summary>
        /// The text in the user's language. Only the source language exists, so it is the text.
        /// </summary>
        public static string Loc(this string text)
        {
            return text;
        }
    }
}

namespace Common.Define
{
    // 游戏中的角色 (从内存读取)
    public class BattleCharacter
    {
        public string Name { get; set; }

        public uint NpcId { get; set; }

        public Vector3 Position { get; set; }

        public BattleCharacter Target { get; set; }

        public void ClearTarget()
        {
            Target = null;
        }
    }

    public class CharacterAgent
    {
        public CharacterAgent(BattleCharacter battleCharacter)
        {
            BattleCharacter = battleCharacter;
        }

        public BattleCharacter BattleCharacter { get; }

        public string Name => BattleCharacter.Name;

        public uint NpcId => BattleCharacter.NpcId;
    }

    public class TargetMgr
    {
        public static TargetMgr Instance { get; } = new TargetMgr();

        /// <summary>
        /// The units around the player by object id, filled by the host.
        /// </summary>
        public Dictionary<uint, CharacterAgent> Units { get; } = new Dictionary<uint, CharacterAgent>();
    }
}
