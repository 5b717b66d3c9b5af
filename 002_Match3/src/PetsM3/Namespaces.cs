// Namespaces that GameData imports and that hold nothing used.
namespace MyExtensions
{
}

namespace PetsM3.Attitudes
{
}

namespace PetsM3.PetStates
{
}
