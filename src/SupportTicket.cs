/*
 * Collects an e-mail and a message from the dialog, checks that both are filled in, then makes two
 * chained server calls. The first links the e-mail as a support account, and only if it succeeds
 * is the message sent as a ticket. Submit is disabled while the calls run and re-enabled on either
 * error, which also opens the Error panel. Success activates the Success child. OnEnable clears
 * only the message and re-enables Submit.
 */
using ObdaRo;
using ObdaRoShared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SupportTicket : MonoBehaviour
{
  void OnEnable()
  {
    transform.Find("Dialog/Message Container/InputField").GetComponent<TMP_InputField>().text = string.Empty;
    transform.Find("Dialog/Submit").GetComponent<Button>().interactable = true;
  }

  public void SubmitTicket()
  {
    string email = transform.Find("Dialog/E-mail Container/InputField").GetComponent<TMP_InputField>().text;
    string message = transform.Find("Dialog/Message Container/InputField").GetComponent<TMP_InputField>().text;

    // The e-mail is checked first. If both fields are empty, only the e-mail warning appears, and
    // the message warning keeps its previous state.
    if (string.IsNullOrEmpty(email))
    {
      transform.Find("Dialog/E-mail Container/Warning").gameObject.SetActive(true);
      return;
    }
    else
    {
      transform.Find("Dialog/E-mail Container/Warning").gameObject.SetActive(false);
    }

    if (string.IsNullOrEmpty(message))
    {
      transform.Find("Dialog/Message Container/Warning").gameObject.SetActive(true);
      return;
    }
    else
    {
      transform.Find("Dialog/Message Container/Warning").gameObject.SetActive(false);
    }

    // Disabling here blocks further clicks while the requests are pending. Each error path turns
    // it back on; after success it stays off until OnEnable runs again.
    this.transform.Find("Dialog/Submit").GetComponent<Button>().interactable = false;

    LinkSupportAccountRequest linkSupportAccount = new LinkSupportAccountRequest
    {
      Email = email,
    };

    ObdaRoClient.Instance.LinkSupportAccount(linkSupportAccount, (response) =>
    {
      if (response.Error != null)
      {
        DisplayError("Received error " + response.Error.ErrorType.ToString() + " from server.");
        this.transform.Find("Dialog/Submit").GetComponent<Button>().interactable = true;
        return;
      }

      SubmitSupportTicketRequest ticket = new SubmitSupportTicketRequest
      {
        Subject = "KC In-Game",
        Message = message
      };

      // Nesting this call in the link callback means a ticket is sent only after the link
      // succeeded. It uses the message read before the first request, so edits made during the
      // wait are not sent.
      ObdaRoClient.Instance.SubmitSupportTicket(ticket, (ticketResponse) =>
      {
        if (ticketResponse.Error != null)
        {
          DisplayError("Received error " + ticketResponse.Error.ErrorType.ToString() + " from server.");
          this.transform.Find("Dialog/Submit").GetComponent<Button>().interactable = true;
          return;
        }

        this.transform.Find("Success").gameObject.SetActive(true);
      });
    });
  }

  /// <summary>
  /// Sets the text before showing the panel. Callers re-enable Submit themselves.
  /// </summary>
  void DisplayError(string message)
  {
    this.transform.Find("Error/Dialog/Error").GetComponent<TMP_Text>().text = message;
    this.transform.Find("Error").gameObject.SetActive(true);
  }
}
