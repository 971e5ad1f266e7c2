using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Draws the particles of the ParticleSystem on its object in the UI with particleSprite.
    /// </summary>
    public class UIParticleSystem : MonoBehaviour
    {
        public Sprite particleSprite;
    }
}
