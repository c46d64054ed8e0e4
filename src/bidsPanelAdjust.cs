/// <summary>
/// Each frame sets this panel's height to its parent's height but never below 286; only in the
/// taller case is the panel also moved down by half that height, e.g. a parent of 400 gives y =
/// -200.
/// </summary>
public class bidsPanelAdjust : UnityEngine.MonoBehaviour {
	private void Update() {
		UnityEngine.RectTransform rectTransform = GetComponent<UnityEngine.RectTransform>();
		float parentHeight = transform.parent.GetComponent<UnityEngine.RectTransform>().rect.height;
		if (parentHeight < 286f) {
			rectTransform.sizeDelta = new UnityEngine.Vector2(rectTransform.sizeDelta.x, 286f);
		}
		else {
			rectTransform.sizeDelta = new UnityEngine.Vector2(rectTransform.sizeDelta.x, parentHeight);
			rectTransform.anchoredPosition = new UnityEngine.Vector2(rectTransform.anchoredPosition.x, -parentHeight / 2f);
		}
	}
}
