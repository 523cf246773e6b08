/*
 * Keeps a two-button overlay next to the selected figure. Each frame, while a target is set, it
 * reads the position, the enabled buttons and the button offsets from the target's ControlsConfig.
 * It uses the horizontal layout when the angle is a multiple of 180 or control rotation is
 * disabled, and the vertical layout otherwise. It then moves the buttons away from the canvas's
 * right or top edge. Visibility is faded through the CanvasGroup, and the rotate and mirror
 * handlers pass clicks to the target only while visible.
 */
using UnityEngine;
using DG.Tweening;

public class CFigControls : MonoBehaviour {
	/// <summary>
	/// A high sibling index makes the controls draw above the other canvas children.
	/// </summary>
	private const int SIBLING_CTRLS = 200;

	Canvas canvas;
	CanvasGroup cg;
	CFigure target;
	RectTransform rt;
	RectTransform trt;
	private bool isVisible = true;
	/// <summary>
	/// Filled in Start from the first two children, so their order in the prefab decides which
	/// button is which.
	/// </summary>
	private GameObject[] btns = new GameObject[2];

	public CFigure getTarget(){
		return this.target;
	}

	public void setTarget(CFigure target){
		this.target = target;
		this.trt = target.GetComponent<RectTransform>();
	}

	public bool getIsVisible(){
		return this.isVisible;
	}

	// Use this for initialization
	void Start () {
		this.canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
		this.rt = this.canvas.GetComponent<RectTransform>();
		this.cg = this.GetComponent<CanvasGroup>();

		this.btns[0] = this.transform.GetChild(0).gameObject;
		this.btns[1] = this.transform.GetChild(1).gameObject;
	}

	// Update is called once per frame
	void Update () {
		this.updateControls();
	}

	public void show(bool visible){
		CUtility.Log("call show visible:" + visible); 
		// The flag changes at once while the fade runs, so clicks are refused as soon as hiding
		// starts.
		if (this.isVisible != visible){
			this.cg.DOFade((visible == false)? 0 : 1, 0.2f);
			this.isVisible = visible;
		}
	}

	private void updateControls(){
		if(this.target != null){
			this.transform.SetSiblingIndex(SIBLING_CTRLS); //make controls upper then others 
			this.transform.DOMoveZ(5f, 0);
			ControlsConfig cc = this.target.getControlsPosition();
			this.btns[0].SetActive(cc.enabledControls[0]);
			this.btns[1].SetActive(cc.enabledControls[1]);
			this.transform.position = cc.pos;
			// An angle of 0 or 180 takes the horizontal offsets; an angle of 90 takes the vertical
			// ones unless disableCtrlRotate is set.
			if ((cc.angle % 180) == 0 || cc.disableCtrlRotate) {
				this.btns[0].transform.localPosition = cc.ctrl_hor_pos[0];
				this.btns[1].transform.localPosition = cc.ctrl_hor_pos[1];
			} else {
				this.btns[0].transform.localPosition = cc.ctrl_vert_pos[0];
				this.btns[1].transform.localPosition = cc.ctrl_vert_pos[1];
			}
			if (cc.scale < 1f) {
				if ((cc.angle % 180) == 0 || cc.disableCtrlRotate) {
					this.transform.localPosition += (Vector3)cc.scaleDeltaPos[0];
					// This is the distance from the controls to the canvas's right edge. Example:
					// a canvas width of 1920 and x of 900 give 60, which is under 110. With a
					// button x of 80, the group then shifts left by 125 to 775.
					float delta = ((this.rt.rect.size.x) / 2) - this.transform.localPosition.x;
					if (delta < 110){
						Vector2 p = this.transform.localPosition;
						p.x -= cc.ctrl_hor_pos[0].x + 45; //x ctrl + button
						this.transform.localPosition = p;
					}
				} else {
					this.transform.localPosition += (Vector3)cc.scaleDeltaPos[1];
					// Same check against the top edge, for the vertical layout.
					float delta = ((this.rt.rect.size.y) / 2) - this.transform.localPosition.y;
					if (delta < 110){
						Vector2 p = this.transform.localPosition;
						p.y -= cc.ctrl_vert_pos[0].y + 45; //y ctrl + button
						this.transform.localPosition = p;
					}
				}
			}else{
				// At full scale, only the button offsets of the layout in use are mirrored to the
				// other side of the figure, instead of moving the whole group.
				float x2 = (this.rt.rect.size.x / 2) - this.transform.localPosition.x;
				// Only the button offsets are flipped here, so (80,0) becomes (-80,0).
				if (x2 < 110 && ((cc.angle % 180) == 0 || cc.disableCtrlRotate)) {
					this.btns[0].transform.localPosition = new Vector2(-cc.ctrl_hor_pos[0].x, cc.ctrl_hor_pos[0].y);
					this.btns[1].transform.localPosition = new Vector2(-cc.ctrl_hor_pos[1].x, cc.ctrl_hor_pos[1].y);
				}
				float y2 = (this.rt.rect.size.y / 2) - this.transform.localPosition.y;
				// The vertical mirror applies only when the vertical layout is in use.
				if (y2 < 110 && (cc.angle % 180) != 0 && !cc.disableCtrlRotate) {
					this.btns[0].transform.localPosition = new Vector2(cc.ctrl_vert_pos[0].x, -cc.ctrl_vert_pos[0].y);
					this.btns[1].transform.localPosition = new Vector2(cc.ctrl_vert_pos[1].x, -cc.ctrl_vert_pos[1].y);
				}
			}
			
		}
	}

	public void onRotateClick(){
		CUtility.Log("call onRotateClick"); 
		if (this.target != null && this.isVisible){
			this.target.rotateFigure();
		}
	}

	public void onMirrorClick(){
		CUtility.Log("call onMirrorClick"); 
		if (this.target != null && this.isVisible){
			this.target.flipFigure();
		}
	}
}
