/*
 * Classifies an EScript by its components. A Pet component (resolving to PetsM3.Data.Pet here)
 * takes priority, then RoomData; anything else counts as ItemData.
 */
using BelroRel;
using PetsM3.Data;
using UnityEngine;

namespace PetsM3.Data
{
    public static class EScriptExtender
    {
        public static System.Type GetDataType(this EScript data)
        {
            var type = typeof(ItemData);
            if (data.GetCom<Pet>() != null)
                type = typeof(Pet);
            else if (data.GetCom<RoomData>())
                type = typeof(RoomData);
            return type;
        }
    }
}
