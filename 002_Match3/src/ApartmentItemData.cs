/// <summary>
/// One furniture item or pet of the game (PetsM3.Data.ItemDataJsonData, PetsM3.Data.PetJsonData).
/// </summary>
public class ApartmentItemData
{
    public int id;
}
