/*
 * Runs the fans once the board has been still for a while, and holds player input for that time.
 * CreateEnableFansAction plays a sound and registers the action as an input locker. Process then
 * waits, starts every fan once, and polls until no fan is working, when it removes the lock and
 * raises OnFansEnableEnded.
 */
using UnityEngine;

namespace Match3
{
    internal class EnableFansLevelAction : ILevelAction
    {
        bool activated;
        int countUpdatesInactive;

        public bool Process()
        {
            // Any gem in action or locked cell resets the quiet count, so three calls in a row
            // must find the board still.
            if (Level.instance._gemsInAction.Count > 0 || Level.instance._lockedCells.Count > 0)
            {
                countUpdatesInactive = 0;
                return false;
            }
            countUpdatesInactive++;
            if (countUpdatesInactive < 3)
            {
                return false;
            }
            // If the level is already complete before the fans start, the action ends without
            // running them.
            if (!activated && Level.instance.levelCompleted)
            {
                return true;
            }
            if (!activated)
            {
                activated = true;
                for (int i = 0; i < FansController.instance.fans.Count; i++)
                {
                    FansController.instance.fans[i].InitWork();
                }
            }
            bool anyWorks = false;
            for (int i = 0; i < FansController.instance.fans.Count; i++)
            {
                if (FansController.instance.fans[i].isWorks)
                {
                    anyWorks = true;
                }
            }
            if (!anyWorks)
            {
                Level.instance.inputLockers.Remove(this);
                SimpleEvents.Raise("OnFansEnableEnded");
                return true;
            }
            return false;
        }

        internal static EnableFansLevelAction CreateEnableFansAction()
        {
            Level.instance.PlaySound(Level.instance.levelAudios.enableFans, 1);
            EnableFansLevelAction action = new EnableFansLevelAction();
            Level.instance.inputLockers.Add(action);
            return action;
        }
    }
}
