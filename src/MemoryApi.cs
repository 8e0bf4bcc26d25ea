using Common.Define;

// The game client's memory, as the host program hands it in (see Core.RegisterMemApi).
namespace AEAssist.MemoryApi
{
    public interface IMemApiTarget
    {
        void SetTarget(CharacterAgent target);

        bool InDutyRecorderPlayback();
    }

    public interface IMemApiChatMessage
    {
        void Toast(string msg);
    }

    public interface IMemApiMCH
    {
        int GetBattery();

        bool Robotactive();
    }

    public interface IMemApiSpell
    {
        /// <summary>
        /// Empty or null when the game has no such spell.
        /// </summary>
        string GetName(uint spellId);

        bool IsAbility(uint spellId);
    }
}
