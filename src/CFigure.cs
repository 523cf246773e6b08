/*
 * Drives a draggable puzzle piece on a Unity UI canvas. Its physics triggers against an object
 * named "Board" rescale it, and its "fills" children snap it onto the nearest cell, with DOTween
 * animating every move. Rotate and flip share the `locked` flag, so only one turn runs at a time.
 * After each move the game checks overlaps and task completion, and fill children turn opaque
 * where they miss a cell or touch another fill. `Awake` caches every scene reference the other
 * methods use, so it must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class CFigure : MonoBehaviour {
    public const float DURATION_RESIZE = 0.2f;
    public const float DURATION_SNAP = 0.3f;
    public const float DURATION_ROTATE = 0.3f;
    /// <summary>
    /// Scale the figure shrinks to when it leaves the board, and only when the board has scaling
    /// enabled.
    /// </summary>
    public const float OUTBOARD_SCALE = 0.6f;
    public const string ROTATE_TABLES_DIR = "configs/rotate_tables/";
    public int number;
    public bool isOK = true;
    /// <summary>
    /// Hex digits without '#'. `setElementColor` adds the prefix, and `Awake` applies this to the
    /// "figure" child.
    /// </summary>
    public string color = "FFFFFF";
    /// <summary>
    /// Six RGB hex digits. `checkFillersForOverlap` appends a two-digit alpha, so "FF0000" becomes
    /// "#FF000000" (transparent) or "#FF0000FF" (opaque).
    /// </summary>
    public string fillColor = "FF0000";
    public Vector2 ctrOffset;
    /// <summary>
    /// Empty means `loadRotateTable` reads nothing and `rotateTable` stays unset.
    /// </summary>
    public string rotateTableName = String.Empty;

    public bool isSelected;
    public bool isMoving;
    public bool isOnBoard;
    public JSONObject data;
    public List<CRotateTableRow> rotateTable;

    public bool isDisableCtrlRotate;
    /// <summary>
    /// These arrays are handed to `cfg` by reference, so changes made through either side are seen
    /// by both.
    /// </summary>
    public bool[] isEnabledControls = new bool[2];
    public Vector2[] ctrl_hor_pos = new Vector2[2];
    public Vector2[] ctrl_vert_pos = new Vector2[2];
    public Vector2[] scaleDeltaPos = new Vector2[2];

    /// <summary>
    /// Raised while a rotate or flip animates. It is cleared by the tween's completion or by
    /// `coUnlockFigure`, whichever comes first.
    /// </summary>
    private bool locked;
    private GameObject figure;
    private GameObject frame2;
    private GameObject tapok;
    private GameObject fills;
    private CFigControls cFigControls;
    private CGame cGame;
    private Rect figRect;
    private Rect canvRect;
    /// <summary>
    /// One instance is reused and returned by `getControlsPosition`, so every caller holds the same
    /// object and each call overwrites it.
    /// </summary>
    private ControlsConfig cfg = new ControlsConfig();
    /// <summary>
    /// The `isMoving` value seen last frame, so `Update` recolors the frame only when the state
    /// changes.
    /// </summary>
    private bool prevIsMoving;
    /// <summary>
    /// Per-figure switch. Snapping is also skipped when the game-wide flag on `cGame` is set.
    /// </summary>
    private bool disableFindNearCell;

    public CFigure() {

    }

    public bool getLocked() {
        return this.locked;
    }

    public void setLocked(bool value) {
        this.locked = value;
    }

    public string getName() {
        // The GameObject name is used as a format string, so a "{0}" in it is replaced by
        // `number`. A name without placeholders comes back unchanged.
        return String.Format(this.name, this.number);
    }

    public GameObject getFigure() {
        return this.figure;
    }

    public void setDisableFindNearCell(bool value) {
        this.disableFindNearCell = value;
    }

    public Rect getCanvRect() {
        return this.canvRect;
    }

    public Rect getFigureRect() {
        return this.figRect;
    }

    public RectTransform getFigureRectTransform() {
        return GetComponent<RectTransform>();
    }

    private void Awake() {
        CUtility.Log("call Figure.Awake " + name);
        // These lookups need a main camera carrying `CGame`, scene objects named "Canvas" and
        // "figControls", and children named "figure", "frame2" and "fills".
        cGame = Camera.main.GetComponent<CGame>();
        canvRect = GameObject.Find("Canvas").GetComponent<RectTransform>().rect;
        figure = transform.Find("figure").gameObject;
        frame2 = transform.Find("frame2").gameObject;
        fills = transform.Find("fills").gameObject;
        cFigControls = GameObject.Find("figControls").GetComponent<CFigControls>();
        // Captured once here, so later resizes of the "figure" child are not reflected in
        // `getFigureRect`.
        figRect = figure.GetComponent<RectTransform>().rect;
        setElementColor(figure, color);
        loadRotateTable();
    }

    private void Start() {
        CUtility.Log("call Figure.Start " + name);
    }

    private void Update() {
        string color = isMoving == false ? "FFFFFF" : "FF0000";

        if(prevIsMoving != isMoving) {
            setElementColor(frame2, color);
            prevIsMoving = isMoving;
        }
    }

    public void setElementColor(GameObject obj, string color) {
        // An empty string leaves the color untouched. The parse result is not checked, and short
        // forms such as "f00" or eight-digit RRGGBBAA strings are accepted.
        if(color != String.Empty) {
            Image img = obj.GetComponent<Image>();
            Color parsed;
            ColorUtility.TryParseHtmlString("#" + color, out parsed);
            img.color = parsed;
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if(other.gameObject.name.Equals("Board")) {            
            if(!cGame.disableFindNearCell) {
                CUtility.Log("call " + name + ".OnTriggerEnter2D other:" + other.name);
                // On entering the board, the figure grows back to full size over 0.2 s and then
                // snaps to a cell without sound.
                transform.DOScale(1f, DURATION_RESIZE).OnComplete(()=> findNearBoardCell(false));                
                isOnBoard = true;            
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other) {
        if(other.gameObject.name.Equals("Board")) {            
            if(!cGame.disableFindNearCell) {
                // On leaving, it shrinks to 0.6 only if board scaling is on, and overlaps are
                // re-evaluated once the resize ends.
                float scl = cGame.getBoard().isScalingEnabled == false ? 1f : OUTBOARD_SCALE;
                CUtility.Log("call " + name + ".OnTriggerExit2D other:" + other.name);                
                transform.DOScale(scl, DURATION_RESIZE).OnComplete(() => cGame.checkFiguresOverlap());
                isOnBoard = false;            
            }
        }
    }

    /// <summary>
    /// Casts a UI ray from each filler's screen position. The first hit tagged CELL_FILL hides that
    /// filler, logs the hit's parent name and ends the search.
    /// </summary>
    public void findNearBoardCell1() {
        CUtility.Log("call findNearBoardCell");
        string res = String.Empty;
        bool found = false;
        GameObject fills = transform.Find("fills").gameObject;
        GameObject filler;

        List<RaycastResult> results = new List<RaycastResult>();
        PointerEventData ped = new PointerEventData(EventSystem.current);
        for(int i = 0; i < fills.transform.childCount && found == false; i++) {
            filler = fills.transform.GetChild(i).gameObject;
            ped.position =  Camera.main.WorldToScreenPoint(filler.transform.position);
            EventSystem.current.RaycastAll(ped, results);
            
            foreach (var item in results) {
                if(item.gameObject.tag.Equals("CELL_FILL")) {
                    CUtility.Log("FILLER:" + filler.name);
                    res = item.gameObject.transform.parent.name;
                    found = true;
                    filler.SetActive(false);
                    break;
                }
            }
        }
        CUtility.Log("CELL " + res);
    }  

    public void findNearBoardCell(bool playSound) {
        CUtility.Log("call findNearBoardCell for " + name);
        
        // Either the figure's own flag or the game-wide one blocks snapping.
        if(disableFindNearCell || cGame.disableFindNearCell) {
            return;
        }

        GameObject filler;
        GameObject target;

        // Only the first filler, in child order, that overlaps any cell decides the snap. The
        // `break` stops the loop after it.
        for(int i = 0; i < fills.transform.childCount; i++) {
            filler = fills.transform.GetChild(i).gameObject;

            target = checkFiller(filler);

            if(target != null) {
                CUtility.Log("target " + target.name);
                // The figure-to-filler offset is kept so that the filler lands on the cell.
                // Example: figure (100,50), filler (120,50), cell (130,60) gives offset (-20,0)
                // and destination (110,60).
                Vector3 dpos = transform.position - filler.transform.position;
                dpos = target.transform.position + dpos;
                
                CUtility.Log("findNearBoardCell DOMove");
                // The game checks overlaps and completion only after the move ends, when the
                // figure is at its final position.
                transform.DOMove(dpos, DURATION_SNAP, false).OnComplete(()=> {
                    if(playSound) {
                        AudioManager.instance.PlaySound("tap");
                    }
                    cGame.checkFiguresOverlap();
                    cGame.checkTaskFinish();
                });
                break;
            }
        }
    }

    /// <summary>
    /// Reads at most 10 overlapping colliders, and any beyond that are not seen. It returns the
    /// nearest one whose name contains "cell_", or null when none does, with -1 marking "nothing
    /// found yet".
    /// </summary>
    public GameObject checkFiller(GameObject filler) {
        CUtility.Log("call checkFiller filler:" + filler);
        GameObject target = null;
        int max = 10;
        Collider2D[] overlaps = new Collider2D[max];                            
        ContactFilter2D filter = new ContactFilter2D();        
        Collider2D col = filler.GetComponent<Collider2D>();
        int overlapCount = col.OverlapCollider(filter, overlaps);      
        float dist = 0;
        float minDist = -1;   
        CUtility.Log("overlap with " + overlapCount + " colliders");      

        for(int i = 0; i < overlapCount; i++) {              
            dist = Vector2.Distance(filler.transform.position, overlaps[i].transform.position);
            if(overlaps[i].name.Contains("cell_")) {   
                if(minDist < 0 || minDist > dist) {
                    CUtility.Log("dist to " + overlaps[i].name + ": " + dist);
                    minDist = dist;
                    target = overlaps[i].gameObject;
                }
            }                      
        } 
        return target;
    }

    /// <summary>
    /// Tracks a single highlighted filler. The previous one is recolored red and the new one white.
    /// </summary>
    public void setTapok(GameObject filler) {
        string color = "f00";
        if(tapok != null) {
            setElementColor(tapok, color);
        }
        if(filler != null) {
            setElementColor(filler, "fff");
        }
        tapok = filler;
    }

    public void makeActiveFigure(bool isSelected) {
        this.isSelected = isSelected;
        // The frame is red while selected. The controls are retargeted only on selection but are
        // shown or hidden in both cases.
        string color = isSelected == false ? "FFFFFF" : "FF0000";
        setElementColor(frame2, color);
        if(isSelected) {
            cFigControls.setTarget(this);
        }
        cFigControls.show(isSelected);
    }

    public void rotateFigure() {
        CUtility.Log("call rotateFigure");
        // The unlock coroutine is started only with a rotation, so calls made while the figure is
        // locked leave no pending one that could release the lock set by a later rotation.
        if(!locked) {
            // The tween's own completion also clears the lock. The coroutine is a second path that
            // ends at the same duration.
            locked = true;
            StartCoroutine(coUnlockFigure());
            if(!isDisableCtrlRotate) {
                cFigControls.show(false);
            }        
            // Turns 90° clockwise, as -90 on z relative to the current angle. The controls stay
            // hidden during the turn unless rotation controls are disabled.
            transform.DORotate(new Vector3(0, 0, -90), DURATION_ROTATE).SetRelative().OnComplete(()=>{
                if(!isDisableCtrlRotate) {
                    cFigControls.show(true);      
                }
                cGame.checkFiguresOverlap();
                // After the turn the bounding box may be swapped, so the figure is pulled back
                // inside the canvas before completion is checked.
                checkOutOfBoard();
                cGame.checkTaskFinish();
                locked = false;
            });
        }
    }

    public void flipFigure() {
        CUtility.Log("call flipFigure");
        if(!locked) {
            locked = true;
            StartCoroutine(coUnlockFigure());
            if(!isDisableCtrlRotate) {
                cFigControls.show(false);
            }        
            // A relative 180° turn around x mirrors the figure vertically, using the same lock and
            // post-checks as `rotateFigure`.
            transform.DORotate(new Vector3(180, 0, 0), DURATION_ROTATE).SetRelative().OnComplete(()=>{
                if(!isDisableCtrlRotate) {
                    cFigControls.show(true);      
                }
                cGame.checkFiguresOverlap();
                checkOutOfBoard();
                cGame.checkTaskFinish();
                locked = false;
            });
        }
    }

    public ControlsConfig getControlsPosition() {        
        // Euler z lies in [0,360), and casting to int truncates any fraction.
        int angle = (int)transform.rotation.eulerAngles.z;

        cfg.angle = angle;
        cfg.scale = transform.localScale.x;
        cfg.pos = transform.position;
        cfg.disableCtrlRotate = isDisableCtrlRotate;
        cfg.enabledControls = isEnabledControls;

        cfg.ctrl_hor_pos = ctrl_hor_pos;
        cfg.ctrl_vert_pos = ctrl_vert_pos;
        cfg.scaleDeltaPos = scaleDeltaPos;
        return cfg;
    }

    /// <summary>
    /// Width and height are swapped unless the z angle is a multiple of 180, and only the x scale
    /// is applied. Example: 200×100 at 90° with scale 0.6 gives 60×120.
    /// </summary>
    public Vector2 getFigureSize() {
        Vector2 sizeDelta;

        int angle = (int)transform.rotation.eulerAngles.z;
        float tmp = 0;

        sizeDelta = figure.GetComponent<RectTransform>().sizeDelta;
        
        if((angle % 180) != 0) {
            tmp = sizeDelta.x;
            sizeDelta.x = sizeDelta.y;
            sizeDelta.y  = tmp;
        }

        sizeDelta *= transform.localScale.x;
        
        return sizeDelta;
    }

    /// <summary>
    /// Keeps the figure inside the canvas, not the board. Each axis's margin is half the canvas,
    /// minus the absolute local position, minus half the figure size.
    /// </summary>
    public void checkOutOfBoard() {
        int signX = (int)Mathf.Sign(transform.position.x);
        int signY = (int)Mathf.Sign(transform.position.y);    
        Vector2 size = getFigureSize();

        // Example: canvas width 1080, local x 500, size.x 120 gives 540−500−60 = −20.
        int maxDistX = (int)(canvRect.width / 2) - (int)Mathf.Abs(transform.localPosition.x) - (int)size.x / 2;
        int maxDistY = (int)(canvRect.height / 2) - (int)Mathf.Abs(transform.localPosition.y) - (int)size.y / 2;

        if(maxDistX < 0) {
            // A negative margin moves the figure back by the overhang plus 20 px toward the
            // center. With the example above and positive x, it moves −40 to x 460.
            transform.DOLocalMoveX((maxDistX - 20) * signX, DURATION_RESIZE).SetRelative();
        }

        if(maxDistY < 0 ) {
            transform.DOLocalMoveY((maxDistY - 20) * signY, DURATION_RESIZE).SetRelative();
        }
    }

    public void clearAllFillers() {
        CUtility.Log("call clearAllFillers");
        GameObject filler;
        for(int i = 0; i < fills.transform.childCount; i++) {
            filler = fills.transform.GetChild(i).gameObject;
            // In RRGGBBAA form, the 00 alpha makes every filler fully transparent.
            setElementColor(filler, "FF000000");
        }
    }

    /// <summary>
    /// Off the board, the figure counts as fine and all fillers are hidden. On the board, this path
    /// only ever sets `isOK` to false, and `isOK` is reset to true only by the off-board branch.
    /// </summary>
    public void checkFillersForOverlap() {
        CUtility.Log("call checkFillersForOverlap");
        if(!isOnBoard) {
            isOK = true;
            clearAllFillers();
            return;
        }

        int max = 25;
        Collider2D[] overlaps = new Collider2D[max];
        ContactFilter2D filter = new ContactFilter2D();
        GameObject filler;
        string color = String.Empty;
        bool flag = false;
        Collider2D col;

        for(int i = 0; i < fills.transform.childCount; i++) {
            filler = fills.transform.GetChild(i).gameObject;
            col = filler.GetComponent<Collider2D>();
            // `max` is reused as the hit count. Slots past it may still hold results from an
            // earlier filler, which is why only the count is passed on.
            max = col.OverlapCollider(filter, overlaps);
            color = fillColor + "00";
            flag = checkCellOnBoad(overlaps, max);
            // A filler with no cell under it shows opaque `fillColor`, and so does one that
            // touches any collider named with "fill_".
            if(flag == false) {
                color = fillColor + "FF";
                isOK = false;
            } else {
                for(int j = 0; j < max; j++) {
                    if(overlaps[j].name.Contains("fill_")) {
                        color = fillColor + "FF";
                        isOK = false;
                        break;
                    }                    
                }
            }                      
            setElementColor(filler, color);
        }
    }

    /// <summary>
    /// True when any of the first `len` entries is non-null and its name contains "cell_". Zero or
    /// negative `len` gives false.
    /// </summary>
    public bool checkCellOnBoad(Collider2D[] colliders, int len) {
        CUtility.Log("call checkCellOnBoad");
        bool res = false;
        for(int i = 0; i < len; i++) {
            if(colliders[i] != null && colliders[i].name.Contains("cell_") ) {
                res = true;
                break;
            }
        }
        return res;
    }

    private IEnumerator coUnlockFigure() {
        CUtility.Log("call coUnlockFigure");
        // Waits exactly `DURATION_ROTATE`, the same length as the rotate and flip tweens.
        yield return new WaitForSeconds(DURATION_ROTATE);
        locked = false;
    }

    public void destroyFills() {
        CUtility.Log("call destroyFills");
        Destroy(fills);
    }

    /// <summary>
    /// Each JSON entry supplies a "rot" string parsed to a Vector3 and an integer "pos". `n` is the
    /// entry's zero-based index.
    /// </summary>
    private void loadRotateTable() {
        CUtility.Log("call loadRotateTable");
        if(rotateTableName != String.Empty) {
            int n = 0;
            rotateTable = new List<CRotateTableRow>();
            JSONObject jsonRotTbl = CUtility.loadCfgFile(ROTATE_TABLES_DIR + rotateTableName);
            CRotateTableRow m;
            foreach(JSONObject item in jsonRotTbl.list) {
                m = new CRotateTableRow();
                m.n = n++;
                m.rot = CUtility.parseStringToVector3(item.GetField("rot").str);
                m.pos = (int)item.GetField("pos").i;
                rotateTable.Add(m);
            }                
        }
    }

    /// <summary>
    /// Finds the first table row within 0.03 of `rot` and returns the rotation of the row that
    /// `pos` points to. A match on a row with pos 1 yields row 0's rotation, and `rot` is returned
    /// unchanged when nothing matches.
    /// </summary>
    public Vector3 normalizeRotation(Vector3 rot) {
        CUtility.Log("call normalizeRotation rot:" + rot);
        for(int i = 0; i < rotateTable.Count; i++) {
            if(Vector3.Distance(rotateTable[i].rot, rot) < 0.03) {
                // `pos` is one-based, hence the −1.
                rot = rotateTable[rotateTable[i].pos - 1].rot;
                break;
            }
        }
        return rot;
    }
}
