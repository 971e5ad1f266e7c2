using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// Bubble over the kitty that shows the emote of the last action for a short while.
    /// </summary>
    public class Emote : MonoBehaviour
    {
        public enum EmoteType
        {
            Date,
            Talk,
            Gift,
            Treat,
            LevelUp
        }

        /// <summary>
        /// One sprite per EmoteType, in its order.
        /// </summary>
        public Sprite[] Emotes;

        private const float ShowTime = 2.0f;
        private float timeLeft;

        public void SetEmote(Kitty kitty, EmoteType type)
        {
            GetComponent<Image>().sprite = Emotes[(int)type];
            timeLeft = ShowTime;
            gameObject.SetActive(true);
        }

        void Update()
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
