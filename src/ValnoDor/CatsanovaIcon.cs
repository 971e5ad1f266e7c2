using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
  public class CatsanovaIcon : MonoBehaviour
  {
    private Image fillImage;
    private TMP_Text levelText;
    private RectTransform kitty;
    private RectTransform[] stars;
    public bool Animatable;
    private float animationTime = 5.0f;
    private Transform starTransform;

    private float currentTime;
    private float startValue;
    private float targetValue;

    private bool animationEnabled;

    /// <summary>
    /// Looks up the child objects "Fill", "Level", "Kitty" and "Stars" by name, so each must exist.
    /// Resource handlers are attached only after the game reports it has loaded.
    /// </summary>
    private void Start()
    {
      fillImage = transform.Find("Fill").GetComponent<Image>();
      levelText = transform.Find("Level").GetComponent<TMP_Text>();
      kitty = transform.Find("Kitty").GetComponent<RectTransform>();
      starTransform = transform.Find("Stars");
      stars = new RectTransform[starTransform.childCount];
      for (int i = 0; i < stars.Length; i++)
        stars[i] = starTransform.GetChild(i).GetComponent<RectTransform>();

      GameState.CurrentState.GameLoaded += OnUniverseReady;
    }

    public void Enable()
    {
      // Only icons marked Animatable show the notification or replay the star burst.
      if (!Animatable)
        return;
      animationEnabled = true;
      Animate();
      transform.Find("Notification").gameObject.SetActive(true);
    }

    public void Disable()
    {
      animationEnabled = false;
      transform.Find("Notification").gameObject.SetActive(false);
    }

    private void Update()
    {
      if (startValue != targetValue)
      {
        currentTime += Time.deltaTime;

        float progress = Utilities.Easing.CubicEaseInOut(currentTime, 0.00f, 1.0f, 1.0f);
        progress = Mathf.Min(1.0f, progress);
        // The tween runs for one unit of currentTime, about one second.
        if (currentTime >= 1.0f)
        {
          progress = 1.0f;
          // Setting startValue to targetValue ends the tween; the fill keeps targetValue because
          // progress is 1.
          startValue = targetValue;
        }

        fillImage.fillAmount = startValue + (targetValue - startValue) * progress;
      }
      // While enabled, the burst restarts once animationTime passes 3, so it replays about every
      // three seconds. Once disabled, time advances only until the current burst finishes.
      if (animationEnabled && animationTime > 3.0f)
        Animate();
      else if (animationEnabled || animationTime < 0.73333335f)
        animationTime += Time.deltaTime;
      // The burst is 0.7333 seconds at 30 frames per second, so frames 0 to 21 play before the
      // stars are hidden.
      if (animationTime < 0.73333335f)
        UpdateAnimation((int)(animationTime * 30));
      else if (starTransform.gameObject.activeSelf)
        starTransform.gameObject.SetActive(false);
    }

    public void Animate()
    {
      animationTime = 0;
      starTransform.gameObject.SetActive(true);
    }

    private void UpdateAnimation(int frame)
    {
      // Cases 12–13 are frames 2–3, where the kitty grows slightly. Cases 14–15 are frames 4–5,
      // where it shrinks slightly before returning to normal size.
      switch (frame + 10)
      {
        case 12:
        case 13:
          kitty.localScale = new Vector3(1.067f, 1.067f, 1.0f);
          break;
        case 14:
        case 15:
          kitty.localScale = new Vector3(0.97f, 0.97f, 1.0f);
          break;
        default:
          kitty.localScale = new Vector3(1.0f, 1.0f, 1.0f);
          break;
      }

      // Stars pulse between 0.7 and 1.3 in scale; inverseSpread cancels the parent's growth by
      // spread so the stars keep their own size while spreading out.
      float starScale = 1 + 0.3f * Mathf.Sin(frame / 2.1f);
      // Stars stay fully opaque through frame 4 (1.5 − 4/8 = 1), then fade to invisible by frame
      // 12.
      float alpha = Mathf.Min(1.0f, Mathf.Max(0.0f, 1.5f - frame / 8.0f));
      // The star group widens steadily, reaching double size at frame 12.
      float spread = 1 + frame / 12.0f;
      float inverseSpread = 1.0f / spread;
      float angle = 30 * frame / 12.0f;
      starTransform.localScale = new Vector3(spread, spread, 1.0f);
      for (int i = 0; i < stars.Length; i++)
      {
        var star = stars[i];
        star.localScale = new Vector3(starScale * inverseSpread, starScale * inverseSpread, 1.0f);
        star.GetComponent<Image>().color = new Color(1, 1, 1, alpha);
        // The first three stars turn one way and the rest turn the other, 30 degrees apart from
        // rest at frame 12.
        star.localEulerAngles = new Vector3(0, 0, i < 3 ? -angle : angle);
      }
    }

    private void OnDestroy()
    {
      GameState.CurrentState.GameLoaded -= OnUniverseReady;
      GameState.CurrentState.ResourceMap[Resource.LEVELREQUIREMENT] -= OnRequirementUpdate;
      GameState.CurrentState.ResourceMap[Resource.LEVEL] -= OnLevelUpdate;
    }

    private void OnEnable()
    {
      // Setting currentTime to 1 makes any pending tween jump to its target on the next Update.
      currentTime = 1;
    }

    private void OnUniverseReady(bool ready)
    {
      if (ready)
      {
        GameState.CurrentState.GameLoaded -= OnUniverseReady;
        GameState.CurrentState.ResourceMap[Resource.LEVELREQUIREMENT] += OnRequirementUpdate;
        GameState.CurrentState.ResourceMap[Resource.LEVEL] += OnLevelUpdate;
        currentTime = 1;
      }
    }
    private void OnRequirementUpdate(double requirementCount)
    {
      // The fill tracks progress toward the level after the one already collected.
      int collectedLevel = (int)GameState.CurrentState.ResourceMap[Resource.LEVEL].Value;
      if (collectedLevel + 1 < GameState.Universe.CatsanovaLength)
      {
        var nextCatsanova = GameState.Universe.Catsanova(collectedLevel + 1);
        // For example, 3 of 6 required gives p = 0.5, so the fill target is 0.14 + 0.36 = 0.5. The
        // fill stays within 0.14 to 0.86 until the level is reached.
        float p = (float)requirementCount / nextCatsanova.Value.RequirementLength;
        SetFillTarget(0.14f + p * 0.72f);
        if (p == 1.0f)
          Enable();
        else
          Disable();
      }
      else
      {
        // Past the last entry, the fill is shown full.
        SetFillTarget(1.0f);
      }
    }

    private void SetFillTarget(float target)
    {
      targetValue = target;
      startValue = fillImage.fillAmount;
      // Decreasing targets snap at once, while increasing ones animate from the current fill.
      currentTime = targetValue < startValue ? 1 : 0;
    }

    private void OnLevelUpdate(double lvl)
    {
      // Shows the level plus one, so a stored 0 displays as "1".
      levelText.text = (((int)lvl) + 1).ToString();
    }
  }
}
