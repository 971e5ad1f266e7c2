using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// A set of sprites kept on a bundle prefab, looked up by index.
    /// </summary>
    public class SpriteBank : MonoBehaviour
    {
        public Sprite[] Sprites;

        public Sprite[] GetAllSprites()
        {
            return Sprites;
        }
    }
}
