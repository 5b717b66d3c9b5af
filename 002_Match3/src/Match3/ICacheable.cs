using UnityEngine;

namespace Match3
{
    /// <summary>
    /// An object the level pools by the prefab it was made from; Reset makes it reusable.
    /// </summary>
    public interface ICacheable
    {
        GameObject prefabSource { get; set; }

        void Reset();
    }
}
