/*
 * Shows a player id by filling it into the label's own startup text, used as a format template, or
 * hides the label when the id is null or empty.
 */
using TMPro;
using UnityEngine;

public class SwitchAccountWarning : MonoBehaviour
{
    [SerializeField]
    private TMP_Text txt_PlayerId;
    private string defaultText;

    private void Awake()
    {
        // The template is captured once, so repeated calls format from the template and not from
        // an already filled text.
        defaultText = txt_PlayerId.text;
    }

    public void SetPlayerId(string playerId)
    {
        if (string.IsNullOrEmpty(playerId))
        {
            txt_PlayerId.enabled = false;
        }
        else
        {
            txt_PlayerId.enabled = true;
            txt_PlayerId.text = string.Format(defaultText, playerId);
        }
    }
}
