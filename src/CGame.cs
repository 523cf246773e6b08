/*
 * Runs the puzzle board scene. Start reads the level, the stage name and the task name from
 * PlayerPrefs, links each dialog's show and hide callbacks to the pause flags, then loads the task
 * JSON and builds the board and its shuffled figures. OnGUI turns mouse input and the first touch
 * into a ClickState plus a screen position. Update reads that state each frame to capture, drag
 * and drop figures, and rechecks overlaps after each drop. Hints cost coins saved in PlayerPrefs,
 * and an interstitial ad adds coins back. Finishing is detected by raycasting from every cached
 * board cell. Each figure's JSON entry gets "target" and "rot" fields when it is created, and
 * hints and solvePuzzle read them later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// Main class for board scene (game process)
/// </summary>
public class CGame : MonoBehaviour, IPointerDownHandler {

    /// <summary>
    /// Resource path prefixes are joined with a number. For example, PREFAB_BOARDS + 7 loads the
    /// seven-row board prefab, and PREFAB_FIGURES + 4 loads the prefab for figure 4.
    /// </summary>
    private static string PREFAB_BOARDS = "prefabs/boards/Board_";
    private static string PREFAB_FIGURES = "prefabs/figures/Figure_";
    private static string FIGURES_IMAGES = "figures/figure_";
    /// <summary>
    /// Play figures are named "Figure_" plus their number, and Contains on this prefix is how
    /// canvas children and raycast hits are recognised as figures. Hint ghosts use "hintFigure",
    /// which has no underscore, so the prefix does not match them.
    /// </summary>
    private static string FIGURE_NAME_MASK = "Figure_";
    private static string FIGURE_HINT_NAME = "hintFigure";

    /// <summary>
    /// PlayerPrefs key that keeps the coin balance between sessions. Start reads it, and each coin
    /// change writes it back.
    /// </summary>
    private static string PREF_COINS_KEY = "coins";

    /// <summary>
    /// FIGURES_POS_MARGIN is the gap kept from the edges in generateRndFigurePos.
    /// FIGURES_ROW_SPACING is the extra vertical gap between rows in placeFiguresOnBoard.
    /// </summary>
    private const int FIGURES_POS_MARGIN = 50;
    private const int FIGURES_ROW_SPACING = 30;
    /// <summary>
    /// Coins given after an interstitial when the ads config has no "award_coins" field.
    /// </summary>
    private const int COINS_AWARD_COUNT = 3;
    
    private const int COLS_NUM = 5;
    private const int ROWS_NUM = 11;

    /// <summary>
    /// Sibling order decides UI draw order. A captured figure is moved to the high index so it
    /// draws above the others while dragged, and it returns to the low index when dropped.
    /// </summary>
    private const int SIBLING_ACTIVE = 100;
    private const int SIBLING_INACTIVE = 20;

    public Canvas canvas;
    public GameObject board;
    //ещё не подогнанные фигурки
    public int badFiguresCnt = 0;

    public GameObject btnMusic;
    public GameObject btnEffects;
    
    /// <summary>
    /// Set to true for half a second after figures are created, by the clearDisableFindNearCell
    /// coroutine.
    /// </summary>
    public bool disableFindNearCell = true;

    /// <summary>
    /// Canvas rectangle cached in Start. The drag limits in Update and the row layout widths are
    /// measured against it.
    /// </summary>
    private Rect crect;

    public bool isEditorMode = false;
    /// <summary>
    /// isPaused blocks pointer handling in Update and stops the timer counting. isFinished is set
    /// only by the finish dialog and makes Escape go to the level list.
    /// </summary>
    public bool isPaused;
    public bool isFinished;
    
    /// <summary>
    /// Remembers whether the figure controls were visible when a pausing dialog opened, so that
    /// dialog's onHide can restore the same state.
    /// </summary>
    bool figCtrlsVisible = false;

    /// <summary>
    /// levelNum is 1-based and comes from "curLevel". It is compared with the list's "_lastLevel"
    /// value both to auto-solve levels already passed and to record progress.
    /// </summary>
    int levelNum = 0;
    int gameTime = 0;

    CBoard cBoard = null;
    
    /// <summary>
    /// cFigure is the figure taken by the current press. curFigure is the figure marked active, and
    /// a second press on it deactivates it. oldHintFigure is the last figure a hint was charged
    /// for.
    /// </summary>
    CFigure cFigure = null;
    CFigure curFigure = null;
    CFigure oldHintFigure = null;
    CFigControls cFigControls = null;
    
    /// <summary>
    /// cells holds the board cell objects gathered by cacheBoardCells. figsList holds the figures
    /// of the current task in their shuffled creation order.
    /// </summary>
    ArrayList cells = new ArrayList();
    List<GameObject> figsList = new List<GameObject>();

    /// <summary>
    /// Input state that OnGUI writes and Update consumes: the click phase and the last pointer
    /// position in screen pixels.
    /// </summary>
    bool leftMouseDown = false;
    ClickState click;
    Vector3 pos;
    
    /// <summary>
    /// startPos is the figure's position at capture, used to ignore tiny moves. dpos is the offset
    /// from the pointer to the figure at capture, so the figure does not jump to the pointer.
    /// </summary>
    Vector2 startPos;

    Vector3 dpos;
    
    /// <summary>
    /// Figure currently being dragged, or null when nothing is held.
    /// </summary>
    GameObject obj = null;
    
    Text timer = null;
    Text txtCoins = null;
    JSONObject taskCfg = null;
    String backScene = null;
    
    #region dialogs
    /// <summary>
    /// cMsgBox is the finish dialog, cMsgBox2 the pause menu opened by the home button, and the
    /// other two are the hint-offer and no-connection dialogs.
    /// </summary>
    CMessageBox cMsgBox = null;
    CMessageBox cMsgBox2 = null;
    CMessageBox cHintDialog = null;
    CMessageBox cNoConnectionDialog = null;
    
    #endregion

    /// <summary>
    /// Handle of the current timer coroutine. Each run of coGameTimer starts the next run and
    /// stores it here.
    /// </summary>
    IEnumerator coTimer = null;
    private ClickManager clickManager;
    int coins = 0;
    public CBoard getBoard() {
        return cBoard;
    }
    public CFigure getCurFigure() {
        return curFigure;
    }
    public CFigControls getFigControls() {
        return cFigControls;
    }
    public JSONObject getTaskCfg() {
        return taskCfg;
    }
    public Boolean getIsEditorMode() {
        return isEditorMode;
    }
    public void setIsEditorMode(Boolean value) {
        isEditorMode = value;
    }
    public void OnPointerDown(PointerEventData data) {
    }
    /// <summary>
    /// Several steps must come before loadTask. cFigControls must be found because deleteAllFigures
    /// calls show on it. crect must be cached because placeFiguresOnBoard reads its width.
    /// </summary>
    void Start () {
        // Used only to detect double presses, which rotate the captured figure.
        clickManager = new ClickManager();
        clickManager.IsDebug = true;

        // Moves the main panel down by the banner height so the banner does not cover it.
        float margin = CConstants.BANNER_HEIGHT;
        GameObject.Find("Panel").transform.localPosition = new Vector2(0, -margin);
        
        // Editor mode skips the level labels and the timer coroutine, so the timer text is only
        // looked up and written in play mode.
        if(!isEditorMode) {
            timer = GameObject.Find("txtTime/Val").GetComponent<Text>();

            backScene = PlayerPrefs.GetString("backScene");
            levelNum = PlayerPrefs.GetInt("curLevel");

            GameObject.Find("txtTask/Val").GetComponent<Text>().text = levelNum.ToString();
            
            String stageName = PlayerPrefs.GetString("stageName");
            GameObject.Find("txtStage/Val").GetComponent<Text>().text = stageName;

            coTimer = coGameTimer();
            StartCoroutine(coTimer);
        }

        string taskConf = PlayerPrefs.GetString("taskConf");
        if(!isEditorMode) {
            GameObject.Find("txtConfigName").GetComponent<Text>().text = taskConf;
        }

        cFigControls = GameObject.Find("figControls").GetComponent<CFigControls>();
        
        crect = canvas.GetComponent<RectTransform>().rect;
        
        #region dialogs
        cMsgBox = GameObject.Find("MessageBox").GetComponent<CMessageBox>();
        // The finish dialog also sets isFinished. Update checks isFinished before isPaused, so
        // while this dialog is open Escape leads to the level list instead of closing dialogs.
        cMsgBox.onShow += () => { isPaused = true; isFinished = true; };
        cMsgBox.onHide += () => { isPaused = false; isFinished = false; };
        
        cMsgBox2 = GameObject.Find("MessageBox2").GetComponent<CMessageBox>();
        // Each pausing dialog hides the figure controls on show and restores their earlier
        // visibility on hide.
        cMsgBox2.onShow += () => { isPaused = true; figCtrlsVisible = cFigControls.getIsVisible(); cFigControls.show(false); };
        cMsgBox2.onHide += () => { isPaused = false; cFigControls.show(figCtrlsVisible); };

        cHintDialog = GameObject.Find("hintDialog").GetComponent<CMessageBox>();
        cHintDialog.onShow += () => { isPaused = true; figCtrlsVisible = cFigControls.getIsVisible(); cFigControls.show(false); };
        cHintDialog.onHide += () => { isPaused = false; cFigControls.show(figCtrlsVisible); };


        cNoConnectionDialog = GameObject.Find("noConnectionDialog").GetComponent<CMessageBox>();
        cNoConnectionDialog.onShow += () => { isPaused = true; figCtrlsVisible = cFigControls.getIsVisible(); cFigControls.show(false); };
        cNoConnectionDialog.onHide += () => { isPaused = false; cFigControls.show(figCtrlsVisible); };
        #endregion
        // Subscribed here and removed in OnDestroy, so the singleton ads manager does not keep
        // calling into a destroyed scene.
        AdsManager.instance.onInterstitialShow += onInterstitialFinish;
        
        // The task file name comes from the "taskConf" pref, for example "tasks/" + taskConf.
        loadTask("tasks/" + taskConf);
        
        cacheBoardCells();
        isPaused = false;
        
        switchSoundStatusIcon(btnMusic, AudioManager.instance.musicVolume > 0);
        switchSoundStatusIcon(btnEffects, AudioManager.instance.sfxVolume > 0);
        
        // The configured start amount is used only as the PlayerPrefs default, so it applies only
        // when no coin balance has been saved yet.
        int coinsCnt = CConstants.START_COINS_COUNT;
        if (AdsManager.instance.cfg.GetField("start_coins") != null){
            coinsCnt = (int)AdsManager.instance.cfg.GetField("start_coins").i;
        }
        coins = PlayerPrefs.GetInt(PREF_COINS_KEY, coinsCnt);
        txtCoins = GameObject.Find("txtCoins/Val").transform.GetComponent<Text>();
        txtCoins.text = ""+coins;
        
        // Makes sure the stage list exists, because onNextLevelClick indexes into it.
        checkAppConfigStage();
    }
    
    /// <summary>
    /// General event-OnGUI 
    /// </summary>
    void OnGUI(){
        // GetMouseButtonDown stays true for the whole frame, while OnGUI can run several times per
        // frame. The guards stop the same phase from being set again within that frame.
        if (Input.GetMouseButtonDown(0) && click != ClickState.Began){
            leftMouseDown = true;
            click = ClickState.Began;
            pos = Input.mousePosition;
        }else if (Input.GetMouseButtonUp(0) && click != ClickState.Ended){
            leftMouseDown = false;
            click = ClickState.Ended;
            pos = Input.mousePosition;
        }

        // A drag is only recognised from MouseDrag GUI events while the left button is known to be
        // held.
        if (leftMouseDown && Event.current.type == EventType.MouseDrag){
            click = ClickState.Moved;
            pos = Input.mousePosition;
        }
        
        // When a touch exists it overrides the mouse state. A stationary phase leaves click
        // unchanged but still updates the position.
        if (Input.touchCount > 0){
                var t = Input.GetTouch(0);
                switch (t.phase){
                    case TouchPhase.Began: 
                        click = ClickState.Began;
                        break;
                    case TouchPhase.Moved:
                        click = ClickState.Moved;
                        break;
                    case TouchPhase.Ended: 
                        click = ClickState.Ended;
                        break;
                }
                pos = t.position;
        }
    }
    
    void OnDestroy() {
        CUtility.Log("call OnDestroy");
        AdsManager.instance.onInterstitialShow -= onInterstitialFinish;
    }
    
    void Update () {
        // Pointer position converted to canvas space. It is computed every frame even when no
        // phase uses it.
        var t = (Vector3)canvas.WorldToCanvas(Camera.main.ScreenToWorldPoint(pos));
        // If the level is finished, Escape opens the level list. If the game is paused, Escape
        // closes every dialog that could be open. Otherwise it opens the pause menu.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            if(isFinished) {
                onLevelsListClick();
            }else if(isPaused){
                onCloseHintDialogClick();
                onCloseNoConnectionDialogClick();
                onResumeClick();
            }else{
                onBtnHomeClick();
            }
        }

        if(!isPaused) {
            // Began and Ended are handled once and then reset to None. Moved stays set, so the
            // drag keeps following the pointer every frame until OnGUI reports another phase.
            switch (click) {
                case ClickState.Began:
                    Debug.Log("BEGAN POS:" + pos + " t:" + t);
                    Ray ray = Camera.main.ScreenPointToRay(pos);
                    RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction, Mathf.Infinity);
                    Debug.Log("Found hits " + hits.Length);
                    foreach(RaycastHit2D hit in hits) {
                        GameObject tg = hit.transform.gameObject;
                        Debug.Log(tg.name);
                        // Hits are checked in the returned order. A UI button hit stops the scan,
                        // so a figure under a button is not captured.
                        if(tg.tag.Equals("UI_BUTTONS")) {
                            break;
                        }
                        // A figure is hit through its child named "fill_...", and the figure root
                        // is two levels above that child. Only the first such hit is captured,
                        // because obj is no longer null after it.
                        if(obj == null && tg.name.Contains("fill_")) {
                            obj = tg.transform.parent.parent.gameObject;
                            CUtility.Log("Captured " + obj + " pos: " + obj.transform.localPosition);
                            obj.transform.SetParent(canvas.transform);
                            // Keeps the pointer on the same point of the figure during the drag.
                            dpos = obj.transform.localPosition - t;
                            obj.transform.SetSiblingIndex(SIBLING_ACTIVE);
                            obj.transform.DOMoveZ(1, 0);

                            cFigure = obj.GetComponent<CFigure>();
                            startPos = obj.transform.localPosition;
                            cFigure.clearAllFillers();

                            if ((cFigure != null) && (clickManager.DoubleClick())) {
                                cFigure.rotateFigure();
                            }

                            // Pressing the active figure again deactivates it and sets curFigure
                            // to null. Pressing another figure deactivates the old one and
                            // activates the new one. For example, if A is active and B is pressed,
                            // A turns off and B turns on.
                            if (cFigure != curFigure && curFigure != null) {
                                curFigure.makeActiveFigure(false);
                            }

                            if (cFigure == curFigure) {
                                cFigure.makeActiveFigure(false);
                                curFigure = null;
                            }else{
                                curFigure = cFigure;
                                cFigure.makeActiveFigure(true);
                            }

                            break;
                        }
                    }
                    click = ClickState.None;
                    break;
                case ClickState.Moved:
                    Debug.Log("MOVED " + obj + " POS: " + pos + " t: " + t);
                    if(obj != null) {
                        Vector3 newpos = (t + dpos);
                        // The move is accepted only if the new centre stays more than 40 units
                        // from each canvas half-extent. For example, with a canvas 1080 wide and x
                        // = 520, the distance is 540 - 520 = 20, so the move is rejected. The
                        // figure must also be more than 5 units from startPos, so small jitter
                        // after a press is not a drag.
                        Vector2 borderDist = new Vector2((crect.width / 2) - (Mathf.Abs(newpos.x)), (crect.height / 2) - (Mathf.Abs(newpos.y)));
                        float moveDist = Vector2.Distance(startPos, newpos);
                        CUtility.Log("borderDist:" + borderDist + " moveDist:" + moveDist);
                        
                        if(borderDist.x > 40 && borderDist.y > 40 && moveDist > 5) {
                            obj.transform.localPosition = newpos;
                            cFigure.isSelected = true;
                            cFigure.isMoving = true;
                        }
                    }
                    break;
                case ClickState.Ended:
                    Debug.Log("ENDED POS:" + pos);
                    // Locked figures are not dropped, but obj is cleared either way. The drop
                    // restores draw order and depth, snaps to the nearest cell and checks the
                    // board bounds. Controls are shown only if the figure was really dragged, and
                    // then overlaps are recounted for all figures.
                    if(obj != null && !cFigure.getLocked()){
                        obj.transform.SetSiblingIndex(SIBLING_INACTIVE);
                        obj.transform.DOMoveZ(0, 0);

                        cFigure.findNearBoardCell(true);
                        cFigure.isMoving = false;
                        cFigure.checkOutOfBoard();
                        if(cFigure.isSelected) {
                            cFigControls.show(true);
                        }
                        checkFiguresOverlap();
                    }
                    obj = null;
                    click = ClickState.None;
                    break;
            }
        }
    }
    
    public void onBtnHomeClick() {
        CUtility.Log("call onBtnHomeClick");
        AudioManager.instance.PlaySound("pop");
        cMsgBox2.show("", -1f);
    }

    public void onBtnHintClick() {
        CUtility.Log("call onBtnHintClick");
        AudioManager.instance.PlaySound("pop");
        Transform fig;
        float move_delta = 0f;
        float rot_delta = 0f;
        // With coins, the figures are scanned in shuffled order and only the first one not in
        // place gets a hint. A figure counts as in place when it is within 35 units of its target
        // and within 0.03 in normalized rotation distance.
        if (coins > 0){
            for(int i = 0; i < figsList.Count; i++) {
                fig = figsList[i].transform;
                if(fig.name.Contains(FIGURE_NAME_MASK)) {
                    move_delta = 35f;
                    rot_delta = 0.03f;
                    CFigure figComp = fig.gameObject.GetComponent<CFigure>();
                    Vector2 curpos = fig.localPosition;
                    Vector3 currot = fig.localRotation.eulerAngles;
                    
                    Vector2 target = CUtility.parseStringToVector2(figComp.data.GetField("target").ToString());
                    Vector3 trot = CUtility.parseStringToVector3(figComp.data.GetField("rot").ToString());
                    
                    // Figures 9 and 10 compare the world position of their "center" child against
                    // "target2", which is captured at creation. World units are used here, so the
                    // limit is 0.4.
                    if(figComp.number == 9 || figComp.number == 10) {
                        curpos = fig.Find("center").position;
                        target = CUtility.parseStringToVector2(figComp.data.GetField("target2").ToString());
                        move_delta = 0.4f;
                    }

                    trot = figComp.normalizeRotation(trot);
                    currot = figComp.normalizeRotation(currot);

                    float moveDistance = Vector2.Distance(curpos, target);
                    float rotDistance = Vector3.Distance(currot, trot); 
                    CUtility.Log(fig.name + " DISTANCE:" + moveDistance + " ROT_DIST:" + rotDistance);
                    
                    if(moveDistance > move_delta || rotDistance > rot_delta) {
                        // While that figure's ghost is still alive, nothing new is shown, but the
                        // scan still stops at this figure.
                        if(GameObject.Find(FIGURE_HINT_NAME + figComp.number) == null) {
                            figComp.makeActiveFigure(true);
                            createImageObject(figComp.data);

                            // A coin is charged only when the hint is for a different figure than
                            // the last charged one. Asking again for the same figure after its
                            // ghost fades costs nothing.
                            if(oldHintFigure != figComp) {
                                coins -= 1;
                                txtCoins.text = "" + coins;
                                PlayerPrefs.SetInt(PREF_COINS_KEY, coins);
                                AudioManager.instance.PlaySound("magic");
                            }
                            oldHintFigure = figComp;
                        }
                        break;
                    }
                }
            }

        } else {
            // Without coins, no-connection dialog is shown when the connection type is an empty
            // string. Otherwise the ads config is initialised if it is not loaded yet, and then
            // the hint offer dialog is shown.
            String ctype = AdsManager.instance.getConnectionType();
            if(ctype.Length == 0) {
                cNoConnectionDialog.show();
            } else {
                CUtility.Log("Connection detected");
                if(!AdsManager.instance.isExtConfigLoaded) {
                    AdsManager.instance.Init();
                }
                cHintDialog.show("");
            }
        }
    }

    public void onReloadClick() {
        CUtility.Log("call onReloadClick");
        // The "reload" flag tells createTask in the reloaded scene not to auto-solve this level.
        // createTask then resets the flag to 0.
        PlayerPrefs.SetInt("reload", 1);
        AudioManager.instance.PlaySound("pop");
        Initiate.Fade("Board", Color.black, 3f);
    }
    
    public void onResumeClick() {
        CUtility.Log("call onResumeClick");
        AudioManager.instance.PlaySound("pop");
        cMsgBox2.hide(true);
    }

    public void onLevelsListClick() {
        CUtility.Log("call onLevelsListClick");
        AudioManager.instance.PlaySound("pop");
        Initiate.Fade(backScene, Color.black, 3f);
    }
    /// <summary>
    /// event on Next Level button
    /// </summary>
    public void onNextLevelClick() {
        CUtility.Log("call onNextLevelClick");
        AudioManager.instance.PlaySound("pop");
        // Levels are 1-based and the stage list is 0-based, so level n + 1 reads stage[n]. For
        // example, level 3 of 10 loads stage[3] and stores curLevel 4. After the last level the
        // menu scene is loaded instead.
        int levelsCount = PlayerPrefs.GetInt("levelsCount", 0);
        int nextLevel = levelNum + 1;
        if(nextLevel <= levelsCount) {
            String taskConf = CAppConfig.stage[nextLevel - 1];
            PlayerPrefs.SetInt("curLevel", nextLevel);
            PlayerPrefs.SetString("taskConf", taskConf);
            onReloadClick();
        } else {
            Initiate.Fade("Menu", Color.black, 3f);
        }
    }

    public void onMusicSwitchClick() {
        CUtility.Log("call onMusicSwitchClick");
        AudioManager.instance.PlaySound("pop");
        
        // Works as a toggle. When music is turned back on, the "musicVolume2" pref is used, or 1
        // if that pref is absent.
        float status = AudioManager.instance.musicVolume;
        if (status > 0){
            status = 0f;
        }else{
            status = PlayerPrefs.GetFloat("musicVolume2", 1f);
        }
        AudioManager.instance.SetVolume(AudioManager.MUSIC_VOLUME_NAME, status);
        switchSoundStatusIcon(btnMusic, status > 0);
    }
    
    public void onSfxSwitchClick() {
        CUtility.Log("call onSfxSwitchClick");
        AudioManager.instance.PlaySound("pop");
        
        // Same toggle as music, but it uses the effects volume and the "sfxVolume2" pref.
        float status = AudioManager.instance.sfxVolume;
        if (status > 0){
            status = 0f;
        }else{
            status = PlayerPrefs.GetFloat("sfxVolume2", 1f);
        }
        AudioManager.instance.SetVolume(AudioManager.SFX_VOLUME_NAME, status);
        switchSoundStatusIcon(btnEffects, status > 0);
    }

    /// <summary>
    /// The button has two child images. "Image" is opaque when sound is on and "Image1" is opaque
    /// when it is off, so exactly one is visible.
    /// </summary>
    private void switchSoundStatusIcon(GameObject btn, Boolean isOn) {
        CUtility.Log("call switchSoundStatusIcon btn:" + btn);
        String image = "Image";
        Image img = btn.transform.Find(image).gameObject.GetComponent<Image>();
        var imgColor = img.color;
        imgColor.a = !isOn ? 0 : 1;
        img.color = imgColor;
        
        image = "Image1";
        img = btn.transform.Find(image).gameObject.GetComponent<Image>();
        imgColor = img.color;
        imgColor.a = isOn ? 0 : 1;
        img.color = imgColor;
    }

    public void onCloseHintDialogClick() {
        CUtility.Log("call onCloseHintDialogClick");
        cHintDialog.hide();
    }
    public void onShowAdHintDialogClick() {
        CUtility.Log("call onShowAdHintDialogClick");
        cHintDialog.hide();
        // The coins for watching are added by onInterstitialFinish, which is subscribed to the
        // manager's onInterstitialShow event in Start.
        AdsManager.instance.showInterstitialForScene("hint");
    }
    public void onCloseNoConnectionDialogClick() {
        CUtility.Log("call onCloseNoConnectionDialogClick");
        cNoConnectionDialog.hide();
    }
   
    /// <summary>
    /// Create prefab of figure
    /// </summary>
    GameObject createImageObject(JSONObject json) {
        CUtility.Log("call createImageObject json:" + json.ToString());
        int number = (int)json.GetField("n").i;
        GameObject obj = Resources.Load<GameObject>(PREFAB_FIGURES + number);
        GameObject figure = GameObject.Instantiate(obj);
        // The name is hintFigure plus the figure number, and onBtnHintClick looks it up by this
        // name to avoid stacking ghosts.
        figure.name = FIGURE_HINT_NAME + json.GetField("n").i;
        
        figure.transform.SetParent(canvas.transform);
        figure.transform.localScale = Vector2.one;
        
        // The ghost hint is placed at the solved position and rotation, drawn semi-transparent,
        // and has no fills and does not snap, so it cannot be captured or overlap anything.
        figure.transform.localPosition = CUtility.parseStringToVector2(json.GetField("target").ToString());
        Vector3 rot = CUtility.parseStringToVector3(json.GetField("rot").ToString());
        figure.transform.eulerAngles = rot;
        CFigure figComp = figure.GetComponent<CFigure>();
        figComp.setElementColor(figComp.getFigure(), "FFFFFF77");
        figComp.destroyFills();
        figComp.setDisableFindNearCell(true);
        
        // The ghost waits 3 seconds, fades over 0.3 seconds and then destroys itself, so it lasts
        // about 3.3 seconds.
        Sequence moveSequence = DOTween.Sequence();
        var img = figComp.getFigure().GetComponent<Image>();
        
        moveSequence.AppendInterval(3);
        moveSequence.Append(img.DOFade(0, 0.3f).OnComplete(() => {
            Destroy(figure);
        }));
        
        return figure;
    }
    
    /// <summary>
    /// Create prefab of figure
    /// </summary>
    GameObject createImageObject2(JSONObject json) {
        CUtility.Log("call createImageObject");
        // Builds a plain red-tinted Image from a frame texture at the figure's target. For figure
        // 4 the path is "figures/figure_4/fig_4_frame2". The image is sized to the texture pixels
        // and pivots at its centre.
        string imgFile = FIGURES_IMAGES + json.GetField("n").i + "/fig_" + json.GetField("n").i + "_frame2" ;
        GameObject obj = new GameObject();
        obj.name = FIGURE_HINT_NAME + json.GetField("n").i;
        Texture2D tex = Resources.Load<Texture2D>(imgFile);     
        Image img = obj.AddComponent<Image>();
        img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        img.color = Color.red;
        RectTransform rTran = obj.GetComponent<RectTransform>();
        obj.transform.SetParent(canvas.transform);
        
        rTran.sizeDelta = new Vector2(tex.width, tex.height);
        rTran.localScale = Vector2.one;
        rTran.localPosition = CUtility.parseStringToVector2(json.GetField("target").ToString());
        
        Vector3 rot = CUtility.parseStringToVector3(json.GetField("rot").ToString());
        obj.transform.eulerAngles = rot;
        
        return obj;
    }

    public void loadTask(String filename) {
        CUtility.Log("call loadTask filename:" + filename);
        // Parses the file into taskCfg before building, so getTaskCfg returns the config of the
        // current task.
        taskCfg = CUtility.loadCfgFile(filename);
        createTask(taskCfg);
    }
    
    public void loadTaskFromText(String cfgText) {
        CUtility.Log("call loadTaskFromText cfgText:" + cfgText);
        taskCfg = new JSONObject(cfgText);
        createTask(taskCfg);
    }
    
    public void createTask(JSONObject taskCfg) {
        CUtility.Log("call createTask taskCfg:" + taskCfg);
        // The order matters: old figures are removed, then the board is built, and then figures
        // are created, because their targets are computed from the board position.
        deleteAllFigures(); 
        createBoard(taskCfg);
        createTaskFigures(taskCfg);
        int reload = PlayerPrefs.GetInt("reload", 0);
        
        String listName = PlayerPrefs.GetString("listName");
        int lastLevel = PlayerPrefs.GetInt(listName + "_lastLevel", 1);
        // Levels the player has already passed are shown solved unless the scene was reloaded. For
        // example, with lastLevel 5, level 3 is auto-solved and level 5 is not.
        if(levelNum < lastLevel && reload == 0) {
            solvePuzzle();
        }
        PlayerPrefs.SetInt("reload", 0);
    }

    public void solvePuzzle() {
        CUtility.Log("call solvePuzzle");
        foreach (GameObject figObj in figsList) {
            Transform fig = figObj.transform;
            // Puts every figure at its stored target and rotation, and resets its scale to 1.
            if(fig.name.Contains(FIGURE_NAME_MASK)) {
                CFigure figComp = fig.gameObject.GetComponent<CFigure>();
                Vector2 target = CUtility.parseStringToVector2(figComp.data.GetField("target").ToString());
                Vector3 trot = CUtility.parseStringToVector3(figComp.data.GetField("rot").ToString());
                
                fig.localScale = Vector3.one;
                fig.localPosition = target;
                fig.eulerAngles = trot;
            }
        }
    }
    
    public void createBoard(JSONObject taskCfg) {
        CUtility.Log("call createBoard taskCfg:" + taskCfg.ToString());
        // An existing board is found by name and destroyed before a new one is instantiated from
        // the prefab for the task's row count.
        board = GameObject.Find("Board");
        if(board != null) {
            Destroy(board);
        }
        int y = (int)taskCfg.GetField("y").i;
        int rows = (int)taskCfg.GetField("rows").i;
        // Boards with more than 7 rows are moved down by the banner height.
        if(rows > 7) {
            y -= CConstants.BANNER_HEIGHT;
        }
        GameObject obj = Resources.Load<GameObject>(PREFAB_BOARDS + rows);
        board = GameObject.Instantiate(obj);
        board.name = "Board";
        board.transform.SetParent(canvas.transform);
        board.transform.localPosition = new Vector2(0, y);
        board.transform.localScale = Vector3.one;
        
        // A low sibling index keeps the board drawn below the figures, which use index 20 or more.
        board.transform.SetSiblingIndex(4);
        
        cBoard = board.GetComponent<CBoard>();
        // This flag decides whether createTaskFigures shrinks figures to 0.6 scale outside editor
        // mode.
        cBoard.isScalingEnabled = taskCfg.GetField("scaling").b;
        cacheBoardCells();
    }
    
    public void deleteAllFigures() {
        CUtility.Log("call deleteAllFigures");
        // Removes every canvas child whose name has the figure prefix, hides the controls and
        // empties figsList.
        foreach (Transform fig in canvas.transform) {
            if(fig.name.Contains(FIGURE_NAME_MASK)) {
                Destroy(fig.gameObject);
            }
        }
        cFigControls.show(false);
        figsList.Clear();
    }
    
    /// <summary>
    /// генератор случайного порядка фигурок
    /// </summary>
    List<JSONObject> randomizeFiguresList(JSONObject taskCfg) {
        CUtility.Log("call randomizeFiguresList");
        // Builds a random permutation by drawing a random remaining index each step and removing
        // it. For example, with 3 figures and draws 1, 0, 0, the order is 1, 0, 2.
        List<JSONObject> figsListTmp = taskCfg.GetField("figs").list;
        ArrayList indices = new ArrayList(figsListTmp.Count);
        int i;
        int index = 0;
        for(i = 0; i < figsListTmp.Count; i++) {
            indices.Add(i);
        }
        List<JSONObject> figsListNew = new List<JSONObject>();
        while(indices.Count > 0) {
            i = UnityEngine.Random.Range(0, indices.Count);
            index = (int)indices[i];
            figsListNew.Add(figsListTmp[index]);
            indices.RemoveAt(i);
        }
        return figsListNew;
    }
    
    // list of figures
    public void createTaskFigures(JSONObject taskCfg) {
        CUtility.Log("call createTaskFigures taskCfg:" + taskCfg.ToString());
        // Starts the half-second window during which disableFindNearCell is true.
        StartCoroutine(clearDisableFindNearCell());
        figsList.Clear();
        int n = 0;
        GameObject fig;
        CFigure figComp;
        Vector3 rot;
        Vector3 boardPos;
        Vector3 figPos;

        List<JSONObject> figs = taskCfg.GetField("figs").list;
        if(figs != null && figs.Count > 0) {
            figs = randomizeFiguresList(taskCfg);
        }
        Vector3 scale = (cBoard.isScalingEnabled && !isEditorMode) ? new Vector3(0.6f, 0.6f, 0.6f) : Vector3.one;
        if(figs != null) {
            foreach (JSONObject json in figs) {
                n = (int)json.GetField("n").i;
                CUtility.Log("Create new figure n:" + n);
                GameObject obj = Resources.Load<GameObject>(PREFAB_FIGURES + n);
                fig = GameObject.Instantiate(obj);
                figComp = fig.GetComponent<CFigure>();
                figComp.number = n;

                fig.name = FIGURE_NAME_MASK + n;
                fig.transform.SetParent(canvas.transform);
                fig.transform.localScale = scale;
                //target border position and rotation
                figPos = CUtility.parseStringToVector2(json.GetField("pos").str); //pos relative to canvas
                rot = CUtility.parseStringToVector3(json.GetField("rot").str);
                boardPos = board.transform.localPosition - figPos;
                json.SetField("target", boardPos.ToString());
                json.SetField("rot", rot.ToString());
                // The figure is first set to its solved rotation and position, so the world
                // position of "center" for figures 9 and 10 is captured in the solved pose as
                // "target2".
                fig.transform.eulerAngles = rot;

                fig.transform.localPosition = boardPos;

                if(figComp.number == 9 || figComp.number == 10) {
                    boardPos = fig.transform.Find("center").transform.position;
                    
                    json.SetField("target2", boardPos.ToString());
                }
                if(!isEditorMode) {
                    // The scramble rotation flips by 0 or 180 on x and y and turns by a multiple
                    // of 90 on z, for example (180, 0, 270). Editor mode keeps the solved
                    // rotation.
                    rot = new Vector3(UnityEngine.Random.Range(0, 2) * 180, UnityEngine.Random.Range(0, 2) * 180, UnityEngine.Random.Range(0, 4) * 90);
                }
                fig.transform.eulerAngles = rot;

                fig.transform.SetSiblingIndex(SIBLING_INACTIVE);
                figComp.data = json;
                figsList.Add(fig);
            }
        }
        
        // In editor mode figures stay at their solved positions.
        if(!isEditorMode) {
            placeFiguresOnBoard(figs);
        }
    }
    
    private void placeFiguresOnBoard(List<JSONObject> figs) {
        CUtility.Log("call placeFiguresOnBoard");
        // Figures are packed greedily into rows. Each figure uses its width plus dividerCount
        // times spacing, and dividerCount grows with each figure added. With a screen 1080 wide
        // and figures 400 wide, the first leaves 640, the second leaves 180 and the third goes
        // below zero. The full row is then laid out, and i-- retries the third figure on a new
        // row.
        int spacing = 20;
        int dividerCount = 2;
        int fwidth = 0;
        ArrayList row = new ArrayList(2);
        GameObject obj = null;
        CFigure cFigure;
        Vector2 figSize;
        int row_count = 0;
        int screenWidth = (int)crect.width;
        int width_dynamic = screenWidth;
        // Rows start at the board's bottom edge and step down by each row's tallest figure plus
        // the row spacing.
        int startPosY = (int)board.GetComponent<RectTransform>().rect.min.y;
        
        for(int i = 0; i < figs.Count; i++) {
            obj = GameObject.Find(FIGURE_NAME_MASK + figs[i].GetField("n"));
            cFigure = obj.GetComponent<CFigure>();
            figSize = cFigure.getFigureSize();
            width_dynamic -= (int)figSize.x + (dividerCount * spacing);
            
            if(width_dynamic >= 0) {
                row.Add(cFigure);
                dividerCount++;
                fwidth += (int)figSize.x;
            }else{
                i--;
                startPosY -= placeFiguresRow(row, fwidth, dividerCount, startPosY) + FIGURES_ROW_SPACING;
                row_count++;
                dividerCount = 2;
                fwidth = 0;
                width_dynamic = screenWidth;
                row.Clear();
            }
        }
        placeFiguresRow(row, fwidth, dividerCount, startPosY);
    }
    
    public int placeFiguresRow(ArrayList row, int row_figs_width, int dividerCount, int y) {
        CUtility.Log("call placeFiguresRow");
        int maxHeight = 0;
        Vector2 figSize;
        int screenWidth = (int)crect.width;
        // The spare width is shared equally as diff. Continuing the example with two figures 400
        // wide and dividerCount 4, diff is (1080 - 800) / 4 = 70. The centres come out at -270 and
        // 200. The tallest figure height is returned so the caller can step to the next row.
        int diff = (screenWidth - row_figs_width) / dividerCount;
        int i;
        int startPosX = -screenWidth  / 2;
        for(i = 0; i < row.Count; i++) {
            cFigure = (CFigure)row[i];
            figSize = cFigure.getFigureSize();
            startPosX += (int)figSize.x / 2 + diff;
            cFigure.gameObject.transform.localPosition = new Vector2 (startPosX, y);
            startPosX += (int)figSize.x / 2;
            if(maxHeight < figSize.y) {
                maxHeight = (int)figSize.y;
            }
            //check figure border pos
            cFigure.checkOutOfBoard();
        }
        return maxHeight;
    }

    IEnumerator clearDisableFindNearCell() {
        CUtility.Log("call clearDisableFindNearCell");
        disableFindNearCell = true;
        yield return new WaitForSeconds(0.5f);
        disableFindNearCell = false;
    }

    public void checkFiguresOverlap() {
        CUtility.Log("call checkFiguresOverlap");
        // Recounts from zero. Each active figure is first marked OK, and checkFillersForOverlap
        // may then clear that mark.
        badFiguresCnt = 0;
        foreach (Transform fig in canvas.transform) {
            GameObject obj = fig.gameObject;   
            if(obj.activeSelf && obj.name.Contains(FIGURE_NAME_MASK)) {
                CFigure cFigure = obj.GetComponent<CFigure>();
                cFigure.isOK = true;
                cFigure.checkFillersForOverlap();
                if(!cFigure.isOK) {
                    badFiguresCnt++;
                }
            }
        }
    }
    
    void cacheBoardCells() {
        CUtility.Log("call cacheBoardCells");
        // Reads a two-level hierarchy: board, then "row_" children, then "cell_" children. All
        // other children are ignored.
        cells.Clear();
        for(int i = 0; i < board.transform.childCount; i++){
            GameObject row = board.transform.GetChild(i).gameObject;
            if(row.name.Contains("row_")) {
                for(int j = 0; j < row.transform.childCount; j++){
                    GameObject cell = row.transform.GetChild(j).gameObject;
                    if(cell.name.Contains("cell_")) {
                        cells.Add(cell);
                    }
                }
            }
        }
    }

    public void checkTaskFinish() {
        CUtility.Log("call checkTaskFinish");
        // The level is finished when every cached cell has a figure over it. With an empty cell
        // list, 0 equals 0, so it finishes at once.
        int cnt = 0;
        foreach (GameObject cell in cells) {
            if(checkBoardCellFinish(cell)) {
                cnt++;
            }
        }
        if(cnt == cells.Count) {
            CUtility.Log("FINISH!!!!");
            String listName = PlayerPrefs.GetString("listName");
            int lastLevel = PlayerPrefs.GetInt(listName + "_lastLevel", 1);
            // Saved progress only goes up. For example, with lastLevel 4 and level 5 completed,
            // the new value is 6.
            if(lastLevel < levelNum + 1) {
                PlayerPrefs.SetInt(listName + "_lastLevel", levelNum + 1);
            }
            cFigControls.show(false);
            
            cMsgBox.show("GOOD JOB!");
            AudioManager.instance.PlaySound("positive");
        }
    }
    
    ///Is figure fit board cell
    public bool checkBoardCellFinish(GameObject cell) {
        CUtility.Log("call findObjectForRay cell:" + cell.name +  " pos:" + cell.transform.position);
        bool isFigureFounded = false;
        Vector2 dir = cell.transform.TransformDirection(Vector3.forward);
        
        // The cell counts as covered when any object hit by the ray has a name with the figure
        // prefix.
        RaycastHit2D[] hits = Physics2D.RaycastAll(cell.transform.position, dir, Mathf.Infinity);
        
        foreach(RaycastHit2D hit in hits) {
            if(hit.transform.name.Contains(FIGURE_NAME_MASK)) {
                isFigureFounded = true;
                break;
            }
        }
        return isFigureFounded;
    }

    // get random position for figure
    public Vector2 generateRndFigurePos(CFigure cFigure) {
        CUtility.Log("call generateRndFigurePos cFigure:" + cFigure);
        Vector2 pos = new Vector2();
        Rect brect = board.GetComponent<RectTransform>().rect;
        Vector2 figSize = cFigure.getFigureSize();
        // x is chosen inside the canvas minus the margin and half the figure width. For example,
        // with a canvas min x of -540, a margin of 50 and a width of 200, the lower bound is -390.
        // y is chosen between the canvas bottom and the board's bottom edge.
        pos.x = UnityEngine.Random.Range((int)(crect.min.x + FIGURES_POS_MARGIN + figSize.x / 2), (int)(crect.max.x - FIGURES_POS_MARGIN - figSize.x / 2));
        pos.y = UnityEngine.Random.Range((int)(crect.min.y + FIGURES_POS_MARGIN + figSize.y / 2), (int)(brect.min.y - FIGURES_POS_MARGIN - figSize.y / 2));
        return pos;
    }

    public void onOverlayClick() {
        CUtility.Log("call onOverlayClick");
    }

    /// <summary>
    /// game timer procedure
    /// </summary>
    IEnumerator coGameTimer() {
        // Runs about once a second and restarts itself. Paused seconds are not counted, but the
        // label is still refreshed. TimeSpan formatting turns 75 seconds into "00:01:15".
        yield return new WaitForSeconds(1);
        if(!isPaused) {
            gameTime++;
        }
        TimeSpan time = TimeSpan.FromSeconds(gameTime);
        timer.text = time.ToString();
        coTimer = coGameTimer();
        StartCoroutine(coTimer);
    }
    
    /// <summary>
    /// если запустили Board не из меню, то подгрузим порядок заданий
    /// </summary>
    private void checkAppConfigStage() {
        CUtility.Log("call checkAppConfigStage");
        // Fills the stage list from the comma-separated task list file only when the list is
        // empty.
        if(CAppConfig.stage.Count == 0) {
            String fname = PlayerPrefs.GetString("listName");
            String tmpCfg = CUtility.loadTextCfgFile("tasks/" + fname);
            string[] stg = tmpCfg.Split(new char[]{','});
            foreach(string s in stg) {
                CAppConfig.stage.Add(s);
            }
        }
    }

    /// <summary>
    /// award player after interstitial ad
    /// </summary>
    public void onInterstitialFinish() {
        CUtility.Log("call onInterstitialFinish");
        // The award is COINS_AWARD_COUNT unless the ads config has "award_coins". It is added to
        // coins, shown in the label and saved.
        int add_coins = COINS_AWARD_COUNT;
        if ((AdsManager.instance.cfg != null) && (AdsManager.instance.cfg.GetField("award_coins") != null)){
            add_coins = (int)AdsManager.instance.cfg.GetField("award_coins").i;
        }
        coins += add_coins;
        txtCoins.text = "" + coins;
        PlayerPrefs.SetInt(PREF_COINS_KEY, coins);
    }
}
