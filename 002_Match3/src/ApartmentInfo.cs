using System.Collections.Generic;
using System.Linq;
using BinarySerialization;

/// <summary>
/// The player's record of one room: saved as a Dictionary&lt;byte, object&gt; in the save data.
/// </summary>
public class ApartmentInfo
{
    const byte IdKey = 0;
    const byte IsOpenedKey = 1;

    public int id;
    public bool isOpened;

    public object Serialize()
    {
        var data = new Dictionary<byte, object>();
        data[IdKey] = id;
        data[IsOpenedKey] = isOpened;
        return data;
    }

    public void ReadData(object obj)
    {
        var data = (Dictionary<byte, object>)obj;
        id = data.GetInt32(IdKey);
        isOpened = data.GetBool(IsOpenedKey);
    }

    /// <summary>
    /// The game's room with the same id, or null if the game has no such room.
    /// </summary>
    public ApartmentData GetApartmentData()
    {
        return GameData.instance.apartmentsData.FirstOrDefault(t => t.id == id);
    }
}
