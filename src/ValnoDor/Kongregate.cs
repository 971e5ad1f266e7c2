using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// The game's own component over the Kongregate SDK, added to the SDK's manager object.
    /// This is not a Kongregate web build, so prices are shown in dollars.
    /// </summary>
    public class Kongregate : MonoBehaviour
    {
        public static bool IsKongregate()
        {
            return false;
        }

        public static void SubmitStat(string statName, int value)
        {
            KongregateAPI.GetAPI().Stats.Submit(statName, value);
        }
    }
}
