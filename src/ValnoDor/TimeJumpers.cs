/*
 * A dialog where the player picks how many hourglasses to spend, then plays a short animation and
 * grants progress scaled by that count. selected holds the chosen count, and currentTime drives
 * the animation. currentTime starts at 5 (idle), Use resets it to 0, and Update advances it until
 * it reaches 5 again, when the reward is applied and selected returns to 1. Init wires the buttons
 * and shows the dialog. OnEnable and OnDisable attach and detach UpdateQuantity on the hourglass
 * entry of ResourceMap.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
  public class TimeJumpers : MonoBehaviour
  {
    /// <summary>
    /// Increment only raises it while the balance covers the new value, and Decrement never lowers
    /// it below 1.
    /// </summary>
    int selected = 1;
    /// <summary>
    /// Values of 5 or more mean idle, so starting at 5 keeps Update's animation branch off until
    /// Use sets it to 0.
    /// </summary>
    float currentTime = 5f;

    void OnEnable()
    {
      GameState.CurrentState.ResourceMap[Resource.HOURGLASS] += UpdateQuantity;

      // The tutorial step is shown only while that bit of Tutorial.TutorialState is clear.
      if ((Tutorial.TutorialState & 131072) == 0)
      {
        GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowTimeSkipTutorial(1);
      }
    }

    void OnDisable()
    {
      GameState.CurrentState.ResourceMap[Resource.HOURGLASS] -= UpdateQuantity;
    }

    void UpdateQuantity(double value)
    {
      // Use stays enabled only while the balance covers the selection; for example, a balance of 2
      // with 3 selected disables it.
      transform.Find("Dialog/Use Button").GetComponent<Button>().interactable = value >= this.selected;
      // The balance is cast to int for display, so 2.7 shows as 2.
      transform.Find("Dialog/Count").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("TimeJump_Count"), ((int)(value)).ToString());
    }

    public void Init()
    {
      this.selected = 1;
      transform.Find("Dialog/Count Box/Text").GetComponent<TMP_Text>().text = this.selected.ToString();

      Button shopButton = transform.Find("Dialog/Buy Button").GetComponent<Button>();
      // Clearing listeners first means repeated Init calls don't stack handlers that would charge
      // several times per click.
      shopButton.onClick.RemoveAllListeners();
      shopButton.onClick.AddListener(() =>
      {
        GameState.CurrentState.transform.Find("Store Panel").GetComponent<StorePresenter>().SelectTab(3);
        this.gameObject.SetActive(false);
      });

      Button useButton = transform.Find("Dialog/Use Button").GetComponent<Button>();
      useButton.onClick.RemoveAllListeners();
      useButton.onClick.AddListener(() =>
      {
        // A jump still animating takes no second payment until it has granted its progress.
        if (this.currentTime >= 5 && GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value >= this.selected)
        {
          // Payment is taken now, but the reward is granted only when Update finishes the
          // animation.
          GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value -= this.selected;
          this.currentTime = 0;
        }
      });

      Button incrementButton = transform.Find("Dialog/Increment").GetComponent<Button>();
      incrementButton.onClick.RemoveAllListeners();
      incrementButton.onClick.AddListener(() =>
      {
        if (GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value >= (this.selected + 1))
        {
          this.selected++;
          transform.Find("Dialog/Count Box/Text").GetComponent<TMP_Text>().text = this.selected.ToString();
          UpdateQuantity(GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value);
        }
      });

      Button decrementButton = transform.Find("Dialog/Decrement").GetComponent<Button>();
      decrementButton.onClick.RemoveAllListeners();
      decrementButton.onClick.AddListener(() =>
      {
        if (this.selected > 1)
        {
          this.selected--;
          transform.Find("Dialog/Count Box/Text").GetComponent<TMP_Text>().text = this.selected.ToString();
          UpdateQuantity(GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value);
        }
      });

      this.gameObject.SetActive(true);
    }

    void Update()
    {
      if (currentTime < 5)
      {
        // Time runs at double speed, so the five units take about 2.5 real seconds.
        float deltaTime = Time.deltaTime * 2f;

        Transform overlay = transform.Find("Overlay");
        Transform overlayImage = overlay.Find("Image");
        Transform image = transform.Find("Dialog/Image");

        float x = 0;

        if ((currentTime + deltaTime) < 5)
        {
          // x ramps up over the first unit, holds at 1, and ramps down over the last unit; for
          // example, currentTime 4.5 gives 0.5. On the final frame x stays 0.
          x = currentTime < 1 ? currentTime : (currentTime > 4 ? (5 - currentTime) : 1);
        }

        float percent = Utilities.CubicEaseInOut(x, 0, 1, 1);
        float y = -0.506288f * Utilities.Erf((1.76777f - 0.707107f * currentTime)) + 0.5f;

        // The overlay is hidden and the static image restored on the frame that reaches five.
        bool isAnimating = (currentTime + deltaTime) < 5;
        overlay.gameObject.SetActive(isAnimating);
        overlayImage.gameObject.SetActive(isAnimating);
        image.gameObject.SetActive(!isAnimating);

        // Fires exactly once, on the frame that crosses five; progress is 900 per item, e.g. 3
        // items give 2700, for the game and the Cativities alike.
        if ((currentTime + deltaTime) >= 5)
        {
          Utilities.Popups.CalculateProgress(900 * selected, OfflineProgress.ProgressType.TimeSkip);
          GameState.CurrentState.transform.Find("Cativities").GetComponent<Cativities>().TimeJump(900 * selected);
          GameState.CurrentState.QueueSave();

          // After the reward, the selection resets to 1 and the labels refresh against the new
          // balance.
          this.selected = 1;
          this.UpdateQuantity(GameState.CurrentState.ResourceMap[Resource.HOURGLASS].Value);
          this.transform.Find("Dialog/Count Box/Text").GetComponent<TMP_Text>().text = this.selected.ToString();
        }

        // percent scales the image up to 1.5x, lifts it by up to 40 units, and raises overlay
        // alpha up to 0.4. The spin is -y times 1080 degrees.
        overlayImage.localScale = Vector3.one * (1 + 0.5f * percent);
        overlayImage.localPosition = new Vector3(2, 60.4f + 40 * percent, 0);
        overlayImage.localEulerAngles = new Vector3(0, 0, -y * 360 * 3);
        Color c = overlay.GetComponent<Image>().color;
        overlay.GetComponent<Image>().color = new Color(c.r, c.g, c.b, percent * 0.4f);
        // Advancing after the completion check makes the crossing frame push currentTime to 5 or
        // more, so the reward cannot repeat until Use resets it.
        currentTime += deltaTime;
      }
    }
  }
}
