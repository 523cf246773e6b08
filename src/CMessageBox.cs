using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class CMessageBox : MonoBehaviour {

	public delegate void MethodOnShow ();
	public event MethodOnShow onShow;
	public delegate void MethodOnHide ();
	public event MethodOnHide onHide;

	Text msgText;
	CanvasGroup cg;
	Sequence seq;

	// Use this for initialization
	void Start () {
		cg = GetComponent<CanvasGroup>();
		msgText = transform.Find ("msgText").GetComponent<Text>();
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Hides at once, without fading.
	/// </summary>
	public void hide() {
		hide (false);
	}

	public void hide(bool useFade) {
		CUtility.Log ("call hide useFade:" + useFade);
		// Stops a running show sequence so its fade-in and delayed auto-hide cannot run after this.
		seq.Kill();
		if (useFade) {
			// The fade is kept in seq too, so a show during it stops the fade and its move off screen.
            seq = DOTween.Sequence().Append(cg.DOFade (0, 0.3f)).OnComplete (() => {
                // Moves off screen only after the fade ends.
                transform.localPosition = new Vector2 (0, 1650);
            });
		} else {
			cg.alpha = 0;
			transform.localPosition = new Vector2 (0, 1650);
		}

		// Fires right away, even when the fade is still running.
		if (onHide != null) {
			onHide ();			
		}
	}

	/// <summary>
	/// Shows the box with its current text until hide is called.
	/// </summary>
	public void show() {
		show (null, -1f);
	}

	public void show(string text) {
		show (text, -1f);
	}

	public void show(string text, float dur) {
		CUtility.Log ("call show text:" + text);
		transform.position = Vector2.zero;
		transform.SetSiblingIndex (510);
		transform.DOMoveZ (1, 0, false);

		if (text != null) {
			msgText.text = text;
		}

		seq.Kill();
		seq = DOTween.Sequence();
		seq.Append (cg.DOFade (1, 0.3f));
		// A dur of zero or less keeps the box up until hide is called.
		if (dur > 0) {
			CUtility.Log ("plane hide");
			seq.AppendInterval(dur).OnComplete (() => {
                hide (true);
			});
		}

		if (onShow != null) {
			onShow ();			
		}
	}
}
