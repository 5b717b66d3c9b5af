/*
 * Serializable room model that holds only the number of stars needed for the room.
 */
using PetsM3.Core;
using System;
using UnityEngine;

namespace PetsM3.Core
{
    [Serializable]
    public class Room
    {
        public int requiredStars;
    }
}
