/*
 * Serializable shop item model: name, description, a price in a given currency, and a minimum
 * player level that defaults to 1.
 */
using PetsM3.Core;
using System;
using UnityEngine;

namespace PetsM3.Core
{
    [Serializable]
    public class Item : BelroRel.EData
    {
        public string name;
        public string description;
        public Currency currency;
        public int cost;
        public int requiredLevel = 1;
    }
}
