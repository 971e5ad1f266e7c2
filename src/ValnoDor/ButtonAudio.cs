using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Holds the click sound of the button on its object.
    /// </summary>
    public class ButtonAudio : MonoBehaviour
    {
        public AudioClip OnMouseClick;
    }
}
