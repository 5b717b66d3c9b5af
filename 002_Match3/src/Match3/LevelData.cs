using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// A level as stored in JSON: cells in row-major order (index x + y * 12, null for holes),
    /// goals, spawn odds, portals, the move or time limit and the fan schedule.
    /// </summary>
    public class LevelData
    {
        public class SpawnInfo
        {
            public int levelObjectId;
            public int probability;
        }

        public List<LevelCellData> cells;
        public List<LevelTargetData> levelTargets;
        public List<SpawnInfo> spawningInfo;
        public List<LevelPortalData> portals;
        public bool isByTime;
        public int stepsOrSeconds;
        public int fansStartSteps;
        public int fansPeriod;

        /// <summary>
        /// Creates the lists the JSON did not hold, so a new or partly read level is usable.
        /// </summary>
        public void Init()
        {
            if (cells == null)
            {
                cells = new List<LevelCellData>();
            }
            if (levelTargets == null)
            {
                levelTargets = new List<LevelTargetData>();
            }
            if (spawningInfo == null)
            {
                spawningInfo = new List<SpawnInfo>();
            }
            if (portals == null)
            {
                portals = new List<LevelPortalData>();
            }
        }

        public string Serialize()
        {
            return this.ToJSON();
        }

        public static int CoordsToIndex(int x, int y)
        {
            return x + y * Level.width;
        }

        public static void IndexToCoords(int index, out int x, out int y)
        {
            x = index % Level.width;
            y = index / Level.width;
        }
    }
}
