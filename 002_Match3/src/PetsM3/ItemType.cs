/*
 * Three kinds an item can be: furniture, a pet or a room.
 */
namespace PetsM3
{
    public enum ItemType
    {
        Furniture,
        Pet,
        Room
    }
}
