/*
 * Pairs an Achievement with a stage number, with no behaviour of its own.
 */
using UnityEngine;

class NewAchievement
{
    public Achievement achievement;
    public int stage;
}
