using System.Collections.Generic;
using BinarySerialization;
using UnityEngine;

/// <summary>
/// The player's record of one bought item or pet. roomId -1 (or any id that is no room) keeps it in
/// the inventory. uid is given anew each session when the item is placed, so it is not saved.
/// </summary>
public class ApartmentItemInfo
{
    const byte IdKey = 0;
    const byte RoomIdKey = 1;
    const byte PositionXKey = 2;
    const byte PositionYKey = 3;
    const byte PositionZKey = 4;
    const byte MirrorKey = 5;
    const byte ScaleKey = 6;
    const byte GuidKey = 7;

    public int uid;
    public int id;
    public int roomId = -1;
    public Vector3 position;
    public bool mirror;
    public float scale = 1f;
    public string guid;

    /// <summary>
    /// Gives a pet its lasting identity.
    /// </summary>
    public void SetGUID()
    {
        guid = System.Guid.NewGuid().ToString();
    }

    public object Serialize()
    {
        var data = new Dictionary<byte, object>();
        data[IdKey] = id;
        data[RoomIdKey] = roomId;
        data[PositionXKey] = position.x;
        data[PositionYKey] = position.y;
        data[PositionZKey] = position.z;
        data[MirrorKey] = mirror;
        data[ScaleKey] = scale;
        data[GuidKey] = guid;
        return data;
    }

    public void ReadData(object obj)
    {
        var data = (Dictionary<byte, object>)obj;
        id = data.GetInt32(IdKey);
        roomId = data.GetInt32(RoomIdKey);
        position = new Vector3(data.GetFloat(PositionXKey), data.GetFloat(PositionYKey), data.GetFloat(PositionZKey));
        mirror = data.GetBool(MirrorKey);
        scale = data.GetFloat(ScaleKey);
        guid = data[GuidKey] as string;
    }
}
