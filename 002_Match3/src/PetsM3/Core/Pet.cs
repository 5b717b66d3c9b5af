/*
 * Empty serializable pet model, used as the model of the Pet asset.
 */
using PetsM3.Core;
using System;
using UnityEngine;

namespace PetsM3.Core
{
    [Serializable]
    public class Pet
    {
    }
}
