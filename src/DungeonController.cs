// A plain stand-in: the real dungeon controller walks the character through a dungeon, which
// needs the game itself. This one only says that the line's dungeon flow started.
using CombatRoutine.TriggerModel;
using Common.Helper;

namespace CombatRoutine
{
    public class DungeonController
    {
        private readonly TriggerLine triggerLine;

        public DungeonController(TriggerLine triggerLine)
        {
            this.triggerLine = triggerLine;
        }

        public void Run()
        {
            LogHelper.Info($"副本流程开始: {triggerLine.Name}");
        }
    }
}
