/*
 * Asset pairing a pet model with the PetAnimator used for it.
 */
using PetsM3.Core;
using UnityEngine;

namespace PetsM3.Data
{
    [CreateAssetMenu()]
    public class Pet : ScriptableObject
    {
        public PetsM3.Core.Pet model;
        public PetAnimator animator;
    }
}
