using System.Collections;
using UnityEngine;
using PetsM3.Event;
using EventType = PetsM3.Event.EventType;

namespace PetsM3
{
    /// <summary>
    /// Added to each pet by PetAI. Once GameData's feeding time has come it queues the hunger
    /// message and the meal on its pet; a finished meal sets the next feeding time.
    /// </summary>
    public class PetFeeder : MonoBehaviour
    {
        public float eatingTime = 3f;

        PetAI pet;
        bool feedingQueued;
        bool eating;
        Coroutine eatingCo;

        /// <summary>
        /// startFeeding is false when the pet starts and true on the InitFeeding event.
        /// </summary>
        public void Init(PetAI petAI, bool startFeeding)
        {
            pet = petAI;
            if (startFeeding && !feedingQueued && IsNeededToFeed())
            {
                feedingQueued = true;
                pet.AddEventToQueue(EventType.Message, EventName.Feeding);
                pet.AddEventToQueue(EventType.Action, EventName.Feeding);
            }
        }

        public bool IsNeededToFeed()
        {
            return !eating && GameData.instance.IsTimeToFeed();
        }

        /// <summary>
        /// Starts the meal, over after eatingTime.
        /// </summary>
        public void Eat(bool instant)
        {
            feedingQueued = false;
            eating = true;
            pet.anim.animator.SetBool("isEating", true);
            eatingCo = StartCoroutine(EatingCo());
        }

        IEnumerator EatingCo()
        {
            yield return new WaitForSeconds(eatingTime);
            eatingCo = null;
            FinishEating();
        }

        public bool IsEating()
        {
            return eating;
        }

        /// <summary>
        /// Ends the meal (also early, when the pet leaves the room) and sets the next feeding time.
        /// </summary>
        public void FinishEating()
        {
            if (!eating)
            {
                return;
            }
            if (eatingCo != null)
            {
                StopCoroutine(eatingCo);
                eatingCo = null;
            }
            eating = false;
            pet.anim.animator.SetBool("isEating", false);
            GameData.instance.UpdateFeedingTime();
            GameData.instance.Save();
        }
    }
}
