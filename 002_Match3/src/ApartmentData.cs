/// <summary>
/// One room of the game (PetsM3.Data.RoomDataJsonData); id is the room's item id in Main.items.
/// </summary>
public class ApartmentData
{
    public int id;
}
