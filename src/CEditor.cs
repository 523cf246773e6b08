/*
 * Runs a task editor scene. Buttons add figure prefabs and swap board prefabs on the canvas, and
 * the layout is written to or read from JSON task files in a folder picked from a dropdown. Start
 * looks up the scene objects by name and puts the shared CGame into editor mode. The other
 * handlers use those cached references, so Start must run first. Board rows, board Y and the
 * scaling flag are kept both in fields and in taskCfg. Saving copies the fields back into taskCfg
 * before adding the figure list. Figures are found only among the canvas's direct children, by the
 * mask in their name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Text.RegularExpressions;
using DG.Tweening;

public class CEditor : MonoBehaviour {
	/// <summary>
	/// Prefix that marks figure objects; the text after it is the figure number, so Figure_7 gives
	/// 7.
	/// </summary>
	private static string FIGURE_NAME_MASK = "Figure_";

	public Canvas canvas;
	public string tasks_path = "Assets/Resources/tasks/";
	private CGame cGame;
	private GameObject board;
	private CMessageBox cMsgBox;
	private Dropdown ddFoldersList;
	private Toggle tglFigScaling;
	private InputField inpBoardYpos;
	private InputField inpTaskFilename;
	/// <summary>
	/// Row count saved as "rows"; it matches the number in the loaded board prefab's name.
	/// </summary>
	private int boardRows = 3;
	private int boardY;
	private JSONObject taskCfg;
	private bool isF2pressed;
	private bool isF3pressed;


	// Use this for initialization
	void Start () {
		this.board = GameObject.Find("Board");
		this.cGame = Camera.main.GetComponent<CGame>();
		this.cGame.setIsEditorMode(true);
		this.cMsgBox = GameObject.Find("MessageBox").GetComponent<CMessageBox>();
		this.ddFoldersList = GameObject.Find("ddFoldersList").GetComponent<Dropdown>();
		this.inpTaskFilename = GameObject.Find("inpTaskFilename").GetComponent<InputField>();
		this.tglFigScaling = GameObject.Find("tglFigScaling").GetComponent<Toggle>();
		this.inpBoardYpos = GameObject.Find("inpBoardYpos").GetComponent<InputField>();
		// The field starts from the text the input shows in the scene; int.Parse throws if that
		// text is not a whole number.
		this.boardY = int.Parse(this.inpBoardYpos.text);
		this.taskCfg = new JSONObject();
		// taskCfg starts with only the scaling flag; rows, y and figs are added as the handlers
		// run or on save.
		this.taskCfg.SetField("scaling", this.tglFigScaling.isOn);

		this.getFoldersList();
	}
	
	// Update is called once per frame
	void Update () {

	}
	
	void LateUpdate(){
		// Key presses are ORed into the flags and handled in the same call. F2 saves and F3 opens,
		// through the same handlers as the buttons.
		this.isF2pressed |= Input.GetKeyDown(KeyCode.F2);
		this.isF3pressed |= Input.GetKeyDown(KeyCode.F3);
		if(this.isF2pressed){
			CUtility.Log("F2 PRESS");
			this.onSaveButtonClick();
			this.isF2pressed = false;
		}
		if(this.isF3pressed){
			CUtility.Log("F3 PRESS");
			this.onOpenButtonClick();
			this.isF3pressed = false;
		}
	}

	private GameObject getBoard(){
		// A destroyed board compares equal to null in Unity, so after a replacement the board is
		// looked up again by name.
		if(this.board == null){
			this.board = GameObject.Find("Board");
		}
		return this.board;
	}

	public void onHomeClick(){
		CUtility.Log("call onHomeClick");
		Initiate.Fade("Menu", Color.black, 3f);
	}

	public void onChangeYpos(){
		CUtility.Log("call onChangeYpos");
		this.getBoard();
		int newY;
		// Text that is not a whole number leaves the board, the field and taskCfg unchanged.
		if(!int.TryParse(this.inpBoardYpos.text, out newY)){
			return;
		}
		this.boardY = newY;
		float lastY, dY;
		lastY = this.board.transform.localPosition.y;
		// Figures move by the same amount as the board, so their offsets from it stay fixed.
		// Example: with the board at y 0 and a new value of 50, dY is -50 and each figure's y
		// rises by 50.
		dY = lastY - this.boardY;
		// A zero-duration tween moves the board at once.
		this.board.transform.DOLocalMoveY(this.boardY, 0f);
		this.taskCfg.SetField("y", this.boardY);
		foreach (Transform child in this.canvas.transform) {
			if(child.name.Contains(FIGURE_NAME_MASK)){
				child.localPosition = new Vector2(child.localPosition.x, child.localPosition.y - dY);
			}
		}
	}

	public void onChangeBoardSize(GameObject obj){
		CUtility.Log("call onChangeBoardSize obj:" + obj);
		this.board = GameObject.Find("Board");
		Destroy(this.board);
		// The button name carries the row count: btnBoard4 loads prefabs/boards/Board_4 and sets
		// rows to 4.
		string nums = obj.name.Replace("btnBoard", string.Empty);
		GameObject res_obj = (GameObject) Resources.Load("prefabs/boards/Board_" + nums, typeof(GameObject));
		GameObject newShape = Instantiate(res_obj);
		newShape.name = "Board";
		newShape.transform.SetParent(this.canvas.transform);
		// The new board sits at the canvas origin, so the Y input is reset to show 0.
		newShape.transform.localPosition = new Vector2(0,0);
		newShape.transform.localScale = Vector3.one;
		this.board = newShape;
		this.inpBoardYpos.text = "0";
		this.boardRows = int.Parse(nums);
		this.taskCfg.SetField("rows", this.boardRows);
	}

	public void onButtonClick(GameObject obj){
		CUtility.Log("call onButtonClick obj:" + obj);
		// A button named btn5 spawns prefabs/figures/Figure_5. The name is set without the clone
		// suffix, so createFiguresList can parse the number back out of it.
		string nums = obj.name.Replace("btn", string.Empty);
		GameObject res_obj = (GameObject) Resources.Load("prefabs/figures/" + FIGURE_NAME_MASK + nums, typeof(GameObject));
		GameObject newShape = Instantiate(res_obj);
		newShape.name = FIGURE_NAME_MASK + nums;
		newShape.transform.SetParent(this.canvas.transform);
		// The world position, not the local one, is set to zero here.
		newShape.transform.position = Vector3.zero;
		newShape.transform.localScale = Vector3.one;
	}

	public void onDelFigureClick(){
		CUtility.Log("call onDelFigureClick");
		CFigure fig = this.cGame.getCurFigure();
        if (fig != null){
            Destroy(fig.transform.gameObject);
            // The controls are hidden only when a figure was selected, since they were following
            // that figure.
            this.cGame.getFigControls().show(false);
        }
	}

    public void onClearTaskFilename(){
        GameObject gObj = GameObject.Find("inpTaskFilename");
        InputField inp = gObj.GetComponent<InputField>();
        inp.text = string.Empty;
    }

	public JSONObject createFiguresList(){
		CUtility.Log("call createFiguresList");
		JSONObject res = new JSONObject();
		Vector2 pos;
		Vector3 rot;
		JSONObject jfigCfg = null;

		this.getBoard();
		foreach (Transform child in this.canvas.transform) {
			if(child.name.Contains(FIGURE_NAME_MASK)){
				jfigCfg = new JSONObject();
				// The stored offset is board minus figure: a board at (0,100) and a figure at
				// (30,40) give (-30,60).
				pos = this.board.transform.localPosition - child.localPosition;
				rot = child.rotation.eulerAngles;
				jfigCfg.SetField("n", int.Parse(child.name.Replace(FIGURE_NAME_MASK, string.Empty)));
				// Vector ToString gives "(x, y)"; removing the brackets and spaces leaves a
				// comma-separated "x,y" string.
				jfigCfg.SetField("pos", pos.ToString().Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty));
				jfigCfg.SetField("rot", rot.ToString().Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty));
				res.Add(jfigCfg);
			}
		}
		return res;
	}

	public void onSaveButtonClick(){
		CUtility.Log("call onSaveButtonClick");
		string msg = string.Empty;
		bool scaling = this.tglFigScaling.isOn;
		CUtility.Log("scaling: " + scaling);

		string fileExt = ".json";
		string filename = this.inpTaskFilename.text;
		// An empty name saves nothing and only shows a warning.
		if(filename.Length>0){
			this.taskCfg.SetField("rows", this.boardRows);
			this.taskCfg.SetField("y", this.boardY);
			this.taskCfg.SetField("scaling", this.tglFigScaling.isOn);
			this.taskCfg.SetField("figs", this.createFiguresList());
			// The extension is added only if it appears nowhere in the name, so "task1" becomes
			// "task1.json".
			if(!filename.Contains(fileExt)){
				filename += fileExt;
			}
			string dir = this.ddFoldersList.options[this.ddFoldersList.value].text;
			// The path is tasks_path, then the folder chosen in the dropdown, then the file name;
			// an existing file is overwritten.
			System.IO.File.WriteAllText(this.tasks_path + dir + @"/" + filename, this.taskCfg.ToString());
			msg = "Task file " + filename + " saved";
		}else{
			msg = "Warning!!!\n\nTask filename is empty!";
		}
		this.cMsgBox.show(msg, 1f);
	}

	public void onOpenButtonClick(){
	CUtility.Log("call onOpenButtonClick");
		string fileExt = ".json";
		string filename = this.inpTaskFilename.text;
		if(filename.Length>0){
			if(!filename.Contains(fileExt)){
				filename += fileExt;
			}
			// The board and figures come from the file as in play; the editor's fields then take
			// its values, so that saving again writes the same task.
			string dir = this.ddFoldersList.options[this.ddFoldersList.value].text;
			this.cGame.loadTaskFromText(System.IO.File.ReadAllText(this.tasks_path + dir + @"/" + filename));
			JSONObject cfg = this.cGame.getTaskCfg();
			this.board = this.cGame.board;
			// GetField results are used without checks, so the file must contain the rows, y and
			// scaling keys.
			this.boardRows = (int)cfg.GetField("rows").i;
			this.boardY = (int)cfg.GetField("y").i;
			this.inpBoardYpos.text = this.boardY.ToString();
			this.tglFigScaling.isOn = cfg.GetField("scaling").b;
		}else{
			this.cMsgBox.show("Warning!!!\n\nTask filename is empty!", 1f);
		}
	}

	private void selectFolderByName(string name){
		CUtility.Log("call selectFolderByName name:" + name);
		int index = 0;
		// Selects the first option whose text matches exactly; with no match the dropdown stays as
		// it was.
		foreach (Dropdown.OptionData option in this.ddFoldersList.options){
			if(option.text == name){
				this.ddFoldersList.value = index;
				break;
			}
			++index;
		}
	}

	public void getFoldersList(){
		CUtility.Log("call getFoldersList");
		List<string> folders = new List<string>();
		string[] dirs = System.IO.Directory.GetDirectories(this.tasks_path);
		// The greedy pattern removes everything up to the last forward slash, so
		// "Assets/Resources/tasks/easy" becomes "easy".
		string pattern = "^.*/";
		string folder = string.Empty;
		Regex rgx = new Regex(pattern);

		foreach (string d in dirs) {
			folder = rgx.Replace(d, string.Empty);
			folders.Add(folder);
		}
		// The dropdown is rebuilt from the folders on disk, replacing any options set in the
		// scene.
		this.ddFoldersList.options.Clear();
		foreach (string folderName in folders) {
			this.ddFoldersList.options.Add (new Dropdown.OptionData(folderName));
		}
		this.ddFoldersList.value = 3;
	}
}
