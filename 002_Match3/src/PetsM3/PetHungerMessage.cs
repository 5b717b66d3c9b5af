using UnityEngine;

namespace PetsM3
{
    /// <summary>
    /// The bubble with which a hungry pet asks for food.
    /// </summary>
    public class PetHungerMessage : PetMessage
    {
        /// <summary>
        /// Shows the bubble for duration seconds and returns that time.
        /// </summary>
        public static float Show(Transform target, float duration, out PetMessage message)
        {
            message = Create<PetHungerMessage>("UI/PetHungerMessage", target, duration);
            return duration;
        }
    }
}
