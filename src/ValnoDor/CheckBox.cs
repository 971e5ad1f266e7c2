using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// A box that a click on its button ticks or clears.
    /// </summary>
    public class CheckBox : MonoBehaviour
    {
        public bool Checked { get; set; }

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => Checked = !Checked);
        }
    }
}
