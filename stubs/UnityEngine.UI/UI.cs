// Stands in for UnityEngine.UI (uGUI): Graphic, Image, Text, Selectable, Button, ScrollRect, layout groups,
// LayoutElement, LayoutRebuilder, Mask, Outline. State only: nothing is laid out or drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>
        /// uGUI hands back one shared default material when none is set, but this stub makes a
        /// separate one for each graphic on first read and keeps it.
        /// </summary>
        public virtual Material material { get => m_Material ??= new Material("Default UI Material"); set => m_Material = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public struct ColorBlock
    {
        public Color disabledColor { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    /// <summary>Nothing presses it by itself: a host presses it with onClick.Invoke() (listeners are not copied by Instantiate).</summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] float m_VerticalNormalizedPosition;
        /// <summary>Unset: the child "Content".</summary>
        public RectTransform content { get => m_Content ??= (RectTransform)transform.Find("Content"); set => m_Content = value; }
        /// <summary>
        /// Stored and clamped here; uGUI derives it from the content's bounds within the viewport.
        /// </summary>
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
    }

    public abstract class LayoutGroup : UIBehaviour { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1f;
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty here: uGUI recomputes the layout under the root at once, while this stub leaves
        /// all sizes and positions as they were set.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class Mask : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
    }

    public class Outline : Shadow { }
}
