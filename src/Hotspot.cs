/*
 * UI hotspot marker that shows a label and a picture and keeps its rotation matched to the camera
 * of its parent canvas. Awake finds any unassigned parts by child name ("Image", "Label",
 * "Background"). Start takes the canvas's world camera, which Update reads every frame. SetImage
 * resizes either the masked image or the background to fit the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hotspot : MonoBehaviour {
	public Text m_label;
	public Image m_image;
	Image m_background;
	Image m_mask;
	Transform transform;
	Canvas m_canvas;
	Camera m_camera;
	Transform m_cameraTransform;
	public int m_hotspotId;
	public Reef.Hotspot m_hotspotData;

	void Awake() {
		transform = GetComponent<Transform>();
		if (m_image == null) {
			m_image = transform.Find("Image").GetComponent<Image>();
		}

		// The Image on the picture's parent acts as the mask; when one is present, SetImage
		// resizes the picture itself instead of the background.
		m_mask = m_image.transform.parent.GetComponent<Image>();

		if (m_label == null) {
			m_label = transform.Find("Label").GetComponent<Text>();
		}

		m_background = transform.Find("Background").GetComponent<Image>();
	}

	void Start() {
		m_canvas = gameObject.GetComponentInParent<Canvas>();
		m_camera = m_canvas.worldCamera;
		m_cameraTransform = m_camera.GetComponent<Transform>();
	}

	public void Init(Reef.Hotspot hotspotData, int hotspotId) {
		m_hotspotData = hotspotData;
		m_hotspotId = hotspotId;
	}

	public void SetLabel(string labelText) {
		m_label.text = labelText;
	}

	public void SetImage(Sprite imageSprite) {
		m_image.preserveAspect = true;
		m_image.sprite = imageSprite;

		if (m_mask != null) {
			Rect imageRect = imageSprite.rect;
			Rect hotspotImageRect = m_image.rectTransform.rect;
			// Only landscape sprites are resized here: the width is multiplied by a factor taken
			// from the current height, and the height is kept.
			if (imageRect.width > imageRect.height) {
				float scale = 16.3f / hotspotImageRect.height;
				hotspotImageRect.width *= scale;
				m_image.rectTransform.sizeDelta = new Vector2(hotspotImageRect.width, hotspotImageRect.height);
			}

		} else if (m_background != null) {
			Rect imageRect = imageSprite.rect;
			// Background height follows the sprite's aspect at the image's current width, e.g. a
			// 200x100 sprite at width 80 gives 40, plus the fixed 35.
			float height = imageRect.height / imageRect.width * m_image.rectTransform.rect.width;

			m_background.rectTransform.sizeDelta = new Vector2(m_background.rectTransform.sizeDelta.x, 35 + height);
		}
	}

	void Update() {
		// Takes the camera's forward direction in world space, so the marker faces the same way
		// the camera looks.
		transform.rotation = Quaternion.LookRotation(m_cameraTransform.TransformVector(Vector3.forward));
	}
}
