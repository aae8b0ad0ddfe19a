// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, Text with a size estimate, Image, RawImage); nothing is drawn.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        internal static Material s_defaultMaterial;
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_defaultMaterial != null ? s_defaultMaterial : (s_defaultMaterial = new Material(Shader.Find("UI/Default")));
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // Inside the rectangle, inside every enabled mask above, and no CanvasGroup above (up to one that ignores its parents) blocks raycasts.
        internal bool Raycast(Vector2 screenPoint, Camera cam)
        {
            // Only masks, rect masks and canvas groups can reject the point here. Unity asks every
            // ICanvasRaycastFilter on the way up, so an Image's alpha hit-test threshold, for one,
            // is not applied in this stub.
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, cam)) return false;
            bool groups = true;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Behaviour>())
                {
                    if (!c.enabled) continue;
                    if ((c is Mask || c is RectMask2D) && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, screenPoint, cam)) return false;
                    if (groups && c is CanvasGroup g)
                    {
                        if (!g.blocksRaycasts) return false;
                        groups = !g.ignoreParentGroups;
                    }
                }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }

        // An estimate without font metrics: a character is half the font size wide, a line 1.15 font sizes high; lines wrap at the rectangle's width.
        public virtual float preferredWidth => Lines().Max(l => l.Length) * m_FontSize * 0.5f;
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width;
                return Lines().Sum(l => width > 0f ? Mathf.Max(1, Mathf.CeilToInt(l.Length * m_FontSize * 0.5f / width)) : 1) * m_FontSize * 1.15f;
            }
        }
        string[] Lines() => Regex.Replace(m_Text, "</?(b|i|size|color)(=[^>]*)?>", "").Split('\n');
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
