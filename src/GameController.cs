/*
 * Runs one level of a tile-pairing board. The player clicks two tiles with the same Id, and they
 * are removed when an empty path with at most two turns joins them; the path is drawn, the score
 * rises, and the level's gravity is applied. Tiles live in matrix, whose empty border ring lets
 * paths run around the edge. OnClickItem tests a pair with CheckConnect, ShowConnected draws it,
 * HideConnected removes it and calls MoveGravity, which reshuffles with MixAll until
 * CheckCanConnect finds a move. Start must run the loaders before ResetGame, and LoadSave after
 * it, because LoadSave replaces the tiles ResetGame generated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set by StartPlus and cleared by AddPlusScore; HideConnected polls it so the last pair's
    /// combo bonus is added before the finish totals are shown.
    /// </summary>
    private bool isWaiting = false;
    /// <summary>
    /// Hints used so far; ButtonShowHintClick allows one while it is below HelpCount, and ResetGame
    /// sets it back to zero.
    /// </summary>
    private int currentHelpCount = 0;
    public int Level = 1;
    public int HelpCount = 3;
    /// <summary>
    /// Chooses which branch of MoveGravity runs after each removal; None leaves tiles where they
    /// are.
    /// </summary>
    public GravityDirection gravity;
    /// <summary>
    /// Sized (Row + 2) x (Col + 2): playable cells are 1..Row and 1..Col, and index 0 and Row + 1 /
    /// Col + 1 stay null so paths can pass outside the tiles. A null cell is empty; an Id below
    /// zero marks a brick that blocks paths but never moves, shuffles or saves.
    /// </summary>
    private GameObject[ , ] matrix;
    /// <summary>
    /// True when the previous match already earned a combo bonus, so the next quick match earns the
    /// larger multiple.
    /// </summary>
    private bool isPrevBonus20 = false;

    /// <summary>
    /// Only the first two slots are filled, one flash per removed tile.
    /// </summary>
    private GameObject[] effects = new GameObject[3];


    public int TimeToFinish = 60; 
    public int Row = 6;
    public int Col = 8;
    public int NumberItem = 10;

    /// <summary>
    /// Multiplied by the timer's percent in CheckFinished to give the time bonus, and written into
    /// the score save string.
    /// </summary>
    public float Bonus = 500f;
    public int ScoreStep = 10;

    /// <summary>
    /// Star thresholds compared against 100 times the timer percent in CheckFinished.
    /// </summary>
    private float TwoStar = 25f;
    private float ThreeStar = 35f;
    /// <summary>
    /// Zero means no combo is running; a match sets it to 1, and a deselect, a failed match or a
    /// hint sets it back to 0.
    /// </summary>
    private int countToBonus = 0;
    private float startTimeBonusCount = 0f;
    public float timeToBonus20 = 20f;
    /// <summary>
    /// Pairs still on the board, not single tiles; reaching zero ends the level in CheckFinished.
    /// </summary>
    private int remain = 0;
    private int score = 0;
    /// <summary>
    /// The part of score that came from the time bonus, kept apart so the finish panel can show
    /// score minus bonus.
    /// </summary>
    private int timeBonus = 0;

    /// <summary>
    /// Path segments made by ShowConnected, destroyed and cleared together by HideConnected.
    /// </summary>
    private List<GameObject> lines = new List<GameObject>();
    /// <summary>
    /// Brick cells as {row, col} pairs read from the level file; ResetGame leaves these cells out
    /// of tile placement and fills them with brick clones.
    /// </summary>
    private List<int[]> ListRock = new List<int[]>();
    /// <summary>
    /// Tile templates indexed by Id: LoadSprites gives each template the Id equal to its index, so
    /// a saved Id can be turned back into a template.
    /// </summary>
    private GameObject[] sprites;

    public GameObject Sprite, Box;
    private static GameController game;
    public string LevelConfigFile = string.Empty;
    private GameObject vline, hline, pausePanel, finishPanel, losePanel;
    private Animator topBarAnimator, leftBarAnimator, finishPanelAnimator;

    public AudioClip[] SoundEffects;
    private AudioSource audioPlayer, musicPlayer;
    private GameObject pnlSetting;
    private PlusScore plusScore;

    private GameObject brick;
    /// <summary>
    /// {row, col, id} of the first selected tile, or null when nothing is selected.
    /// </summary>
    private int[] currentItem = null;
    /// <summary>
    /// True from a successful match until HideConnected ends; OnClickItem ignores clicks meanwhile,
    /// so the board is never edited during removal and gravity.
    /// </summary>
    private bool isHiding = false;
    /// <summary>
    /// Step counter for ShowHint: even steps tint the pair red, odd steps restore white, and the
    /// flashing stops after the limit.
    /// </summary>
    private int hintCount = 0;
    /// <summary>
    /// Returns whichever GameController was constructed last, because the constructor assigns it.
    /// </summary>
    public static GameController Instance
    {
        get { return game; }
    }

    public GameController()
    {
        game = this;
    }

    private void LoadSoundConfig()
    {
        // The first AudioSource on this object plays effects and the second plays music, so two
        // sources must be attached in that order.
        audioPlayer = GetComponents<AudioSource>()[0];
        musicPlayer = GetComponents<AudioSource>()[1];

        // A missing preference counts as enabled.
        bool musicEnable = PlayerPrefs.GetInt("MUSIC", 1) == 1;
        musicPlayer.mute = !musicEnable;

        bool soundEnable = PlayerPrefs.GetInt("SOUND", 1) == 1;
        audioPlayer.mute = !soundEnable;
    }

    private void LoadMenuBarObject()
    {
        // GameObject.Find only returns active objects, so each panel is looked up before it is
        // deactivated; calling this method twice would fail to find them.
        pnlSetting = GameObject.Find("pnlSetting");
        pnlSetting.SetActive(false);

        plusScore = GameObject.Find("PlusScore").GetComponent<PlusScore>();
        plusScore.gameObject.SetActive(false);

        topBarAnimator = GameObject.Find("BarPanel").GetComponent<Animator>();

        losePanel = GameObject.Find("LosePanel");

        finishPanel = GameObject.Find("FinishPanel");
        finishPanelAnimator = finishPanel.GetComponent<Animator>();
        
        pausePanel = GameObject.Find("PausePanel");
        leftBarAnimator = pausePanel.GetComponent<Animator>();

        losePanel.SetActive(false);
        finishPanel.SetActive(false);
        
        // The Level object's first child holds the level number text.
        GameObject levelLabel = GameObject.Find("Level").transform.GetChild(0).gameObject;

        levelLabel.GetComponent<Text>().text = Level.ToString();
    }

    private void LoadSprites()
    {
        // One tile template for each child sprite under Sprite; the Sprite holder only supplies
        // images and is then hidden.
        sprites = new GameObject[Sprite.transform.childCount];
        Sprite.SetActive(false);

        sprites[0] = Box;
        // Slot 0 reuses Box itself rather than a clone, so Box and sprites[0] have the same
        // renderer size.
        sprites[0].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = Sprite.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite;
        
        for (int i = 1; i < sprites.Length; ++i)
        {
            sprites[i] = Instantiate(Box); 
            sprites[i].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = Sprite.transform.GetChild(i).gameObject.GetComponent<SpriteRenderer>().sprite;
        }

        // Each template's Id is its index, and templates stay inactive; UpdateItemPos activates
        // the clones placed on the board.
        for (int i = 0; i < sprites.Length; ++i)
        {
            BoxController cont = sprites[i].GetComponent<BoxController>();
            cont.Id = i;
            sprites[i].SetActive(false);
        }

        vline = GameObject.Find("vline");
        hline = GameObject.Find("hline");
        vline.SetActive(false);
        hline.SetActive(false);

        // A level without a brick object is allowed here, but ResetGame clones brick for every
        // entry in ListRock.
        brick = GameObject.Find("brick");
        if (brick != null)
        {
            brick.SetActive(false);
        }
    }

    private void LoadEffects()
    {
        GameObject fxObject = GameObject.Find("effects");
        effects[0] = fxObject.transform.GetChild(0).gameObject;
        effects[1] = fxObject.transform.GetChild(1).gameObject;
        effects[0].SetActive(false);
        effects[1].SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        // The order matters: ResetGame needs sprites, ListRock, brick and the effect objects, and
        // LoadSave replaces the tiles ResetGame created.
        LoadSoundConfig();
        LoadMenuBarObject();
        LoadSprites();
        LoadLevelData();
        LoadEffects();
        
        ResetGame();
        LoadSave();
		
        // Remembers this scene as the level to resume; CheckFinished overwrites it with the next
        // level once this one is completed.
        PlayerPrefs.SetString("CURRENT_LEVEL", Application.loadedLevelName);
        PlayerPrefs.Save();
        StartCoroutine(StartGame());
        
        StartApp.StartAppWrapper.removeBanner();
        StartApp.StartAppWrapper.loadAd();
    }
    
    /// <summary>
    /// Starts the timer again after half a second, even though ResetGame has already started it.
    /// </summary>
    private IEnumerator StartGame()
    {
        yield return new WaitForSeconds(0.5f);
        TimerController.Instance.Run();
    }

    /// <summary>
    /// Reads one "row,col" brick cell per line from a text resource; blank lines are skipped, and a
    /// missing or empty file name leaves the level without bricks.
    /// </summary>
    private void LoadLevelData()
    {
        if (LevelConfigFile.Trim() != string.Empty)
        {
            TextAsset data = (TextAsset)Resources.Load(LevelConfigFile, typeof(TextAsset));
            string text = data.text;

            // Removing carriage returns first lets files with either line ending split cleanly on
            // newlines.
            string[] lines = text.Replace ("\r", string.Empty).Split(('\n'));
            foreach (string item in lines)
            {
                if (item.Trim().Length > 0) 
                {
                    string[] temp = item.Split(',');
                    ListRock.Add(new int[]{int.Parse(temp[0]),int.Parse(temp[1])});
                }
            }
        }
    }

    public void ToogleSettings()
    {
        pnlSetting.SetActive(!pnlSetting.activeSelf);
        if (pnlSetting.activeSelf)
        {
            // Child 1 is the sound toggle and child 0 the music toggle; each one's first child is
            // shown while that channel is muted.
            pnlSetting.transform.GetChild(1).transform.GetChild(0).gameObject.SetActive(audioPlayer.mute);
            pnlSetting.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(musicPlayer.mute);
        }
    }

    /// <summary>
    /// Flips the stored preference instead of reading the player's current mute flag, then applies
    /// the new value to the player, to PlayerPrefs and to the toggle marker.
    /// </summary>
    public void ToogleMute(bool isMusic)
    {
        if (isMusic)
        {
            bool enableMusic = PlayerPrefs.GetInt("MUSIC", 1) == 1;
            enableMusic = !enableMusic;

            musicPlayer.mute = !enableMusic;
            PlayerPrefs.SetInt("MUSIC", enableMusic ? 1 : 0);
            pnlSetting.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(!enableMusic);
        }
        else
        {
            bool enableSound = PlayerPrefs.GetInt("SOUND", 1) == 1;
            enableSound = !enableSound;

            PlayerPrefs.SetInt("SOUND", enableSound ? 1 : 0);
            audioPlayer.mute = !enableSound;
            pnlSetting.transform.GetChild(1).transform.GetChild(0).gameObject.SetActive(!enableSound);
        }
    }

	/// <summary>
	/// Handles a tile click at matrix cell (r, c). The first click selects a tile, clicking it
	/// again deselects it, and a second different tile either completes a match or clears the
	/// selection. Clicks are ignored while a removal is running, while the timer is stopped, and on
	/// bricks.
	/// </summary>
	public void OnClickItem (int r, int c)
	{
        if (isHiding)
        {
            return;
        }

        if (TimerController.Instance.IsRunning == false)
        {
            return;
        }

        BoxController cont = matrix[r,c].GetComponent<BoxController>();
        if (cont.Id < 0)
        {
            return;
        }

        // Clicking the selected tile again deselects it and ends any combo streak.
        if (currentItem != null && r == currentItem[0] && c == currentItem[1])
        {
            SpriteRenderer render = matrix[r,c].GetComponent<SpriteRenderer>();
            if (render != null)
            {
                render.color = new Color(1f, 1f, 1f);
            }
            currentItem = null;

            countToBonus = 0;
            startTimeBonusCount = Time.timeSinceLevelLoad;

            return;
        }

		if (currentItem == null)
		{
            currentItem = new int[]{r, c, cont.Id}; 
            
            SpriteRenderer render = matrix[r,c].GetComponent<SpriteRenderer>();
            if (render != null)
            {
                // A yellow tint marks the selected tile.
                render.color = new Color(1f, 1f, 0.5f);
            }
		}
		else 
		{	
            // The path starts at the clicked cell; CheckConnect adds corner cells as it finds them
            // and the origin is added last, so points runs from the clicked cell to the origin.
            List<int[]> points = new List<int[]>();
            points.Add(new int[]{r, c});
            
            GameObject clickedObject = matrix[r,c];
            GameObject originObject = matrix[currentItem[0], currentItem[1]];
            // Both end cells are cleared before the path check because CheckHLine and CheckVLine
            // test their ranges inclusively, so the two end tiles would otherwise block their own
            // path; the cells are restored on both branches.
            matrix[r, c] = null;
            matrix[currentItem[0], currentItem[1]] = null;
			if (cont.Id == currentItem[2] && CheckConnect(currentItem[0], currentItem[1], r, c, 2, points))
			{
                matrix[r, c] = clickedObject;
                matrix[currentItem[0], currentItem[1]] = originObject;
                
                points.Add(currentItem);
                
                SpriteRenderer render = clickedObject.GetComponent<SpriteRenderer>();
                if (render != null)
                {
                    render.color = new Color(1f, 1f, 0.5f);
                }

                audioPlayer.clip = SoundEffects[0];
                audioPlayer.Play();

                ShowConnected(points);

                // A streak is running. If this match comes within timeToBonus20 seconds of the
                // last one, the first quick match pops 2 * ScoreStep and later ones 3 * ScoreStep
                // (20, then 30 when ScoreStep is 10); a slow match restarts the streak at 1.
                // Either way the streak clock restarts now.
                if (countToBonus > 0)
                {
                    countToBonus++;
                    if (countToBonus >= 1)
                    {
                        float countTime =  Time.timeSinceLevelLoad - startTimeBonusCount;
                        if (countTime <= timeToBonus20 && !isPrevBonus20)
                        {
                            StartPlus(2);
                            isPrevBonus20 = true;
                        }
                        else if (countTime <= timeToBonus20 && isPrevBonus20)
                        {
                            StartPlus(3);
                            isPrevBonus20 = true;
                        }
                        else
                        {
                            isPrevBonus20 = false;
                            countToBonus = 1;
                        }
                        
                        startTimeBonusCount = Time.timeSinceLevelLoad;
                    }
                }
                else
                {
                    isPrevBonus20 = false;
                    countToBonus = 1;
                    startTimeBonusCount = Time.timeSinceLevelLoad;
                }

                // Set here as well as in HideConnected so no click gets in before the coroutine
                // first runs; the coroutine receives the coordinates now, so clearing currentItem
                // below is harmless.
                isHiding = true;
                StartCoroutine(HideConnected(currentItem[0], currentItem[1], r, c));
			}
			else 
			{
                // A different Id or no path clears the selection, restores both cells and ends the
                // streak.
                audioPlayer.clip = SoundEffects[2];
                audioPlayer.Play();

                if (originObject != null)
                {
                    SpriteRenderer render = originObject.GetComponent<SpriteRenderer>();
                    if (render != null)
                    {
                        render.color = new Color(1f, 1f, 1f);
                    }
                }
                
                matrix[currentItem[0], currentItem[1]] = originObject;
                matrix[r, c] = clickedObject;

                currentItem = null;
                countToBonus = 0;
                startTimeBonusCount = Time.timeSinceLevelLoad;
			}

            currentItem = null;
		}
	}

    /// <summary>
    /// Clones the hidden PlusScore template under GuiRoot at the mouse's world position with a
    /// value of multiple * ScoreStep. isWaiting stays true until AddPlusScore runs.
    /// </summary>
    private void StartPlus(int multiple) 
    {
        isWaiting = true;
        GameObject nextPlus = GameObject.Instantiate(plusScore.gameObject);

        nextPlus.transform.parent = GameObject.Find("GuiRoot").transform;
        nextPlus.transform.localScale = plusScore.gameObject.transform.localScale;
        
        PlusScore pl = nextPlus.GetComponent<PlusScore>();

        pl.gameObject.SetActive(true);
        pl.Score = multiple * ScoreStep;
        pl.StartPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pl.Reset();
    }

    /// <summary>
    /// Adds a combo bonus to the score and clears isWaiting, which lets a pending HideConnected
    /// finish the level.
    /// </summary>
    public void AddPlusScore(int mScore)
    {
        score += mScore;
        GameObject.Find("Score").GetComponent<Animator>().SetTrigger("AddScore");
        UpdateScore();

        // The fifth sound effect is optional; without it the bonus is added silently.
        if (SoundEffects.Length >= 5) 
        {
            audioPlayer.clip = SoundEffects[4];
            audioPlayer.Play();
        }

        isWaiting = false;
    }

	/// <summary>
	/// Draws one segment between each consecutive pair of path cells. GetCellPosition maps the row
	/// index to screen x and the column index to screen y, so cells sharing a row index sit on a
	/// vertical screen line and use vline.
	/// </summary>
	private void ShowConnected (List<int[]> lsPoint)
	{

		Vector2 size = sprites[0].GetComponent<Renderer>().bounds.size;
		for (int i = 1; i < lsPoint.Count; ++ i)
		{
			Vector3 v1 = GetCellPosition(lsPoint[i - 1][0], lsPoint[i - 1][1], size);
			Vector3 v2 = GetCellPosition(lsPoint[i][0], lsPoint[i][1], size);

            // Segments use depth -3, apart from the tiles' -1.
            v1.z = -3f;
            v2.z = -3f;

			if (lsPoint[i - 1][0] == lsPoint[i][0])
			{
				GameObject line = GameObject.Instantiate(vline);
                // The line's x scale is set from the on-screen gap divided by the renderer's
                // current size along that axis. For example, with a gap of 2 units and a renderer
                // 1 unit long at the current scale, the x scale becomes 0.505 * 2 / 1 = 1.01.
                line.transform.localScale = 
                    new Vector3(0.505f * Mathf.Abs(v2.y - v1.y) / line.GetComponent<Renderer>().bounds.size.y, 
                                line.transform.localScale.y);
                line.transform.position = 0.5f * (v1 + v2);
                    
                line.SetActive(true);
				lines.Add(line);
			}
			else 
			{
				GameObject line = GameObject.Instantiate(hline);
                line.transform.localScale = 
                    new Vector3(0.505f * Mathf.Abs(v2.x - v1.x) / line.GetComponent<Renderer>().bounds.size.x, 
                                line.transform.localScale.y);
                line.transform.position = 0.5f * (v1 + v2);
				line.SetActive(true);
				lines.Add(line);
			}
		}
	}

	/// <summary>
	/// Removes a matched pair after a 0.2 s pause so the path stays visible. It then destroys the
	/// path, decrements remain, adds ScoreStep, and flashes the effects on the two cells. Next it
	/// either finishes the level or applies gravity, and isHiding blocks clicks until it is done.
	/// </summary>
	private IEnumerator HideConnected (int r1, int c1, int r2, int c2)
	{
        isHiding = true;
        yield return new WaitForSeconds(0.2f);
		HideCell(r1, c1);
		HideCell(r2, c2);

		int index = 0;
		while (index < lines.Count)
		{
			Object.Destroy(lines[index]);
			++ index;
		}
        
        -- remain;
        score += ScoreStep;
        UpdateScore();
		lines.Clear();

        // Box is sprites[0], so this is the same cell size the tiles were placed with.
        Vector3 size = Box.GetComponent<Renderer>().bounds.size;
        effects[0].transform.position = GetCellPosition(r1, c1, size);
        effects[1].transform.position = GetCellPosition(r2, c2, size);

        effects[0].SetActive(true);
        effects[1].SetActive(true);
        StartCoroutine(HideEffect());

        // Only on the last pair: while a combo popup has not yet added its points, the finish
        // check is held back so the totals include the bonus.
        while (isWaiting && remain == 0)
        {
            yield return new WaitForSeconds(0.5f);
        }
        
        if (!CheckFinished())
        {
            MoveGravity(r1, c1,  r2, c2);
        }
        else
        {
            StartApp.StartAppWrapper.loadAd();
            StartApp.StartAppWrapper.addBanner();
        }
        
        isHiding = false;
	}

    /// <summary>
    /// Compacts the two row-index lines at columns c1 and c2 toward origin, the integer average of
    /// origins. A tile moves one cell into an empty neighbour on the origin side, and passes repeat
    /// until one moves nothing. It returns whether any tile moved. Bricks stay put and still block
    /// the tiles behind them.
    /// </summary>
    private bool MoveHorizontal(int r1, int c1, int r2, int c2, int[] origins)
    {
        int origin = 0;
        foreach (int item in origins)
        {
            origin += item;
        }

        // Integer division; for origins {1, 6} the origin is 3.
        origin /= origins.Length;

        bool isMoved = false;
        Vector3 size = sprites[0].GetComponent<Renderer>().bounds.size;
        while (true)
        {
            bool isFinish = true;

            int startIndex = 1;
            int endIndex = r1;
            // With one origin, tiles on the far side of it shift by one toward it. For Left
            // (origin -1), dValue is 1 and rows r1..Row each move down into an empty row above
            // index 0.
            int dValue = r1 > origin ? 1 : -1;

            if (dValue > 0)
            {
                startIndex = r1;
                endIndex = Row;
            }

            // With two origins, the board splits at the average. For Row = 6 and origins {1, 6}, a
            // gap at row 2 makes rows 1..3 slide toward 1, and a gap at row 5 makes rows 4..6
            // slide toward 6.
            if (origins.Length > 1)
            {
                foreach (int item in origins)
                {
                    if (item <= r1 && r1 <= origin) 
                    {
                        startIndex = item;
                        endIndex = origin;
                        dValue = 1;

                        break;
                    }
                    if (item >= r1 && r1 > origin)
                    {
                        startIndex = origin + 1;
                        endIndex = Row;
                        dValue = -1;

                        break;
                    }
                }
            }
            for (int i = startIndex; i <= endIndex; ++i)
            {
                // The first bound check keeps the target inside rows 1..Row, so tiles never move
                // into the empty border ring. Scanning in index order lets one pass shift a whole
                // run by a cell.
                if (i - dValue > 0 && i - dValue < Row + 1 && matrix[i, c1] != null && matrix[i-dValue, c1] == null)
                {
                    BoxController cont = matrix[i, c1].GetComponent<BoxController>();
                    if (cont.Id >= 0)
                    {
                        cont.Row -= dValue;
                        matrix[cont.Row, c1] = matrix[i, c1];
                        matrix[i, c1] = null;
                        matrix[cont.Row, c1].transform.position = GetCellPosition(cont.Row, c1, size);
                        isFinish = false;

                        isMoved = true;
                    }
                }
            }
            
            // The same pass for the second removed tile's column, c2, which may be the same column
            // as c1.
            startIndex = 1;
            endIndex = r2;
            dValue = r2 > origin ? 1 : -1;

            if (dValue > 0)
            {
                startIndex = r2;
                endIndex = Row;
            }

            if (origins.Length > 1)
            {
                foreach (int item in origins)
                {
                    if (item <= r2 && r2 <= origin) 
                    {
                        startIndex = item;
                        endIndex = origin;
                        dValue = 1;

                        break;
                    }
                    if (item >= r2 && r2 > origin)
                    {
                        startIndex = origin + 1;
                        endIndex = Row;
                        dValue = -1;

                        break;
                    }
                }
            }

            for (int i = startIndex; i <= endIndex; ++i)
            {
                if (i - dValue > 0 && i - dValue < Row + 1 && matrix[i, c2] != null && matrix[i-dValue, c2] == null)
                {
                    BoxController cont = matrix[i, c2].GetComponent<BoxController>();
                    if (cont.Id >= 0)
                    {
                        cont.Row -= dValue;
                        matrix[cont.Row, c2] = matrix[i, c2];
                        matrix[i, c2] = null;
                        matrix[cont.Row, c2].transform.position = GetCellPosition(cont.Row, c2, size);
                        isFinish = false;

                        isMoved = true;
                    }
                }
            }
            if (isFinish)
            {
                break;
            }
        }

        return isMoved;
    }

    /// <summary>
    /// The column-index version of MoveHorizontal, compacting rows r1 and r2 toward the average of
    /// origins. A tile sitting exactly at a single origin is treated as beyond it (dValue 1) here,
    /// while MoveHorizontal treats it as before it.
    /// </summary>
    private bool MoveVertical(int r1, int c1, int r2, int c2, int[] origins)
    {
        bool isMoved = false;
        Vector3 size = sprites[0].GetComponent<Renderer>().bounds.size;   
       int origin = 0;
        foreach (int item in origins)
        {
            origin += item;
        }

        origin /= origins.Length;

        while (true)
        {
            bool isFinish = true;
                        
            int startIndex = 1;
            int endIndex = c1;
            int dValue = origin > c1 ? -1 : 1;

            if (dValue > 0)
            {
                startIndex = c1;
                endIndex = Col;
            }

            if (origins.Length > 1)
            {
                foreach (int item in origins)
                {
                    if (item >= c1 && c1 > origin)
                    {
                        startIndex = origin + 1;
                        endIndex = Col;
                        dValue = -1;

                        break;
                    }
                    if (item <= c1 && c1 <= origin) 
                    {
                        startIndex = item;
                        endIndex = origin;
                        dValue = 1;

                        break;
                    }
                }
            }
            for (int i = startIndex; i <= endIndex; ++i)
            {
                if (i - dValue > 0 && i - dValue < Col + 1 && matrix[r1, i] != null && matrix[r1, i-dValue] == null)
                {
                    BoxController cont = matrix[r1, i].GetComponent<BoxController>();
                    if (cont.Id >= 0)
                    {
                        cont.Col -= dValue;
                        matrix[r1, cont.Col] = matrix[r1, i];
                        matrix[r1, i] = null;
                        matrix[r1, cont.Col].transform.position = GetCellPosition(r1, cont.Col, size);
                        isFinish = false;

                        isMoved = true;
                    }
                }
            }

            startIndex = 1;
            endIndex = c2;
            dValue = origin > c2 ? -1 : 1;

            if (dValue > 0)
            {
                startIndex = c2;
                endIndex = Col;
            }

            if (origins.Length > 1)
            {
                foreach (int item in origins)
                {
                    if (item >= c2 && c2 > origin)
                    {
                        startIndex = origin + 1;
                        endIndex = Col;
                        dValue = -1;

                        break;
                    }
                    if (item <= c2 && c2 <= origin)
                    {
                        startIndex = item;
                        endIndex = origin;
                        dValue = 1;

                        break;
                    }
                }
            }
            for (int i = startIndex; i <= endIndex; ++i)
            {
                if (i - dValue > 0 && i - dValue < Col + 1 && matrix[r2, i] != null && matrix[r2, i-dValue] == null)
                {
                    BoxController cont = matrix[r2, i].GetComponent<BoxController>();
                    if (cont.Id >= 0)
                    {
                        cont.Col -= dValue;
                        matrix[r2, cont.Col] = matrix[r2, i];
                        matrix[r2, i] = null;
                        matrix[r2, cont.Col].transform.position = GetCellPosition(r2, cont.Col, size);
                        isFinish = false;

                        isMoved = true;
                    }
                }
            }
            
            if (isFinish)
            {
                break;
            }
        }
        
        return isMoved;
    }

    /// <summary>
    /// Applies the level's gravity to the lines of the two removed cells, then makes sure a move
    /// exists. Center runs the row-index pass first and then the column-index pass, each for the
    /// same two lines.
    /// </summary>
    private void MoveGravity(int r1, int c1, int r2, int c2)
    {
        if (gravity != GravityDirection.None)
        {
            switch (gravity)
            {
                case GravityDirection.Left:
                    MoveHorizontal(r1, c1, r2, c2, new int[]{-1});
                    break;
                case GravityDirection.Right:
                    // An origin beyond the last row (Row + 2) makes everything slide toward higher
                    // indexes, the reverse of an origin of -1.
                    MoveHorizontal(r1, c1, r2, c2, new int[]{Row + 2});
                    break;
                case GravityDirection.Top:
                    MoveVertical(r1, c1, r2, c2, new int[]{Col + 2});
                    break;
                case GravityDirection.Bottom:
                    MoveVertical(r1, c1, r2, c2, new int[]{-1});
                    break;
                case GravityDirection.LeftRight:
                    MoveHorizontal(r1, c1, r2, c2, new int[]{1, Row});
                    break;
                case GravityDirection.TopBottom:
                    MoveVertical( r1, c1, r2, c2, new int[]{1, Col});
                    break;
                case GravityDirection.HorizontalCenter:
                    MoveHorizontal( r1, c1, r2, c2, new int[]{Row / 2});
                    break;
                case GravityDirection.VerticalCenter:
                    MoveVertical(r1, c1, r2, c2, new int[]{Col / 2});
                    break;
                case GravityDirection.Center:
                    MoveHorizontal(r1, c1, r2, c2, new int[]{Row / 2});
                    MoveVertical(r1, c1, r2, c2, new int[]{Col / 2});
                    break;
            }
        }

        // With pairs left, the board is reshuffled until CheckCanConnect finds a pair, up to 1000
        // shuffles, so a board with no solution still stops looping. The other branch shuffles
        // once and calls LoseGame if still stuck.
        int limit = 1000;
        
        if (remain >= 1)
        {
            while (CheckCanConnect() == null)
            {
                -- limit;
                MixAll();
                if (limit <= 0)
                {
                    break;
                }
            }
        }
        else
        {
            if (CheckCanConnect() == null)
            {
                MixAll();
                if (CheckCanConnect() == null)
                {
                    LoseGame();
                }
            }
        }
    }

    /// <summary>
    /// Saves each non-brick tile as "row,col,id" joined with '$', and "score$Bonus$remainingTime"
    /// under a second key. Both keys include the scene name, so each level has its own save.
    /// </summary>
    public void SaveGame()
    {
        List<string> lsEntities = new List<string>(); 
        
        for (int i = 1; i <= Row; ++i)
        {
            for (int j = 1; j <= Col; ++j)
            {
                if (matrix[i, j] != null && matrix[i, j].GetComponent<BoxController>().Id >= 0) 
                {
                    BoxController cont = matrix[i, j].GetComponent<BoxController>();
                    lsEntities.Add(string.Format("{0},{1},{2}", i, j, cont.Id));
                }
            }
        }

        string saveString = string.Join("$", lsEntities.ToArray());
        PlayerPrefs.SetString("SAVE_L" + Application.loadedLevelName + "_DATA", saveString);
        PlayerPrefs.SetString("SAVE_L" + Application.loadedLevelName + "_SCORE",
            score + "$" + Bonus + "$" + TimerController.Instance.GetRemainTime());
        PlayerPrefs.Save();
    }

    private void ClearSave()
    {
        PlayerPrefs.DeleteKey("SAVE_L" + Application.loadedLevelName + "_DATA");
        PlayerPrefs.DeleteKey("SAVE_L" + Application.loadedLevelName + "_SCORE");
    }


    /// <summary>
    /// Restores a save written by SaveGame. ResetGame has already built a random board, so its
    /// non-brick tiles are destroyed first and bricks from the level file stay. A missing key reads
    /// as empty, and nothing changes.
    /// </summary>
    private void LoadSave ()
    {
        string saveString = PlayerPrefs.GetString("SAVE_L" + Application.loadedLevelName + "_DATA", string.Empty);
        if (saveString.Length > 0)
        {
            string[] entities = saveString.Split('$');
            for (int i = 1; i <= Row; ++i)
            {
                for (int j = 1; j <= Col; ++j)
                {
                    if (matrix[i, j] != null && matrix[i, j].GetComponent<BoxController>().Id >= 0) 
                    {
                        Object.Destroy(matrix[i, j]);
                        matrix[i, j] = null;
                    }
                }
            }

            foreach (string item in entities)
            {
                string[] vals = item.Split(',');
                int i = int.Parse(vals[0]);
                int j = int.Parse(vals[1]);
                // The saved Id indexes sprites directly, which relies on LoadSprites giving each
                // template the Id equal to its index.
                GameObject obj = Instantiate(sprites[int.Parse(vals[2])]);

                UpdateItemPos(i, j, obj);
            }
            // Each pair is two saved tiles, so 10 entries restore 5 remaining pairs.
            remain = entities.Length / 2;

            saveString = PlayerPrefs.GetString("SAVE_L" + Application.loadedLevelName + "_SCORE", string.Empty);
            entities = saveString.Split('$');
            score = int.Parse(entities[0]);
            UpdateScore();
            // The second saved field is read back into timeBonus.
            timeBonus = int.Parse(entities[1]);
            TimerController.Instance.SetRemainTime(float.Parse(entities[2]));

            // The save is deleted once loaded, so a later restart begins a fresh board.
            ClearSave();
        }
    }


    private void UpdateScore ()
    {
        GameObject lbl = GameObject.Find("Score");
        lbl.transform.GetChild(0).GetComponent<Text>().text = score.ToString();
    }

    private IEnumerator HideEffect ()
    {
        yield return new WaitForSeconds(1);
        effects[0].SetActive(false);
        effects[1].SetActive(false);
    }

    /// <summary>
    /// Returns true and runs the level-complete sequence when no pairs remain. The time bonus is
    /// Bonus times the timer's percent, rounded: with Bonus 500 and percent 0.3 it is 150. Stars
    /// come from 100 * percent against TwoStar and ThreeStar, so 30 falls between 25 and 35 and
    /// earns two stars.
    /// </summary>
    private bool CheckFinished()
    {
        if (remain == 0)
        {
            TimerController.Instance.Stop();
            
            float percent = TimerController.Instance.GetPercent();
            timeBonus = (int)Mathf.Round(Bonus*percent);
            score += timeBonus;
            UpdateScore();

            finishPanel.SetActive(true);
            int starCount = 1;
            string currentLevelName = MadLevelManager.MadLevel.currentLevelName;

            if (100 * percent < TwoStar)
            {
                finishPanelAnimator.SetTrigger("OneStar");
                MadLevelManager.MadLevelProfile.SetLevelBoolean(currentLevelName, "star_1", true);
            }
            else if (100 * percent < ThreeStar)
            {
                finishPanelAnimator.SetTrigger("TwoStar");
                MadLevelManager.MadLevelProfile.SetLevelBoolean(currentLevelName, "star_1", true);
                MadLevelManager.MadLevelProfile.SetLevelBoolean(currentLevelName, "star_2", true);

                starCount = 2;
            }
            else
            {
                finishPanelAnimator.SetTrigger("ThreeStar");
                MadLevelManager.MadLevelProfile.SetLevelBoolean(currentLevelName, "star_1", true);
                MadLevelManager.MadLevelProfile.SetLevelBoolean(currentLevelName, "star_2", true);
                MadLevelManager.MadLevelProfile.SetLevelBoolean(currentLevelName, "star_3", true);
                
                starCount = 3;
            }

            MadLevelManager.MadLevelProfile.SetCompleted(currentLevelName, true);
            MadLevelManager.MadLevelProfile.Save();

            PlayerPrefs.SetString("CURRENT_LEVEL", MadLevelManager.MadLevel.GetNextLevelName(MadLevelManager.MadLevel.Type.Level));
            // Keeps the best star count per level index, so replaying a level with fewer stars
            // leaves the stored value.
            PlayerPrefs.SetInt("MAX_STAR_" + Application.loadedLevel, Mathf.Max(starCount, PlayerPrefs.GetInt("MAX_STAR_" + Application.loadedLevel, 0)));

            topBarAnimator.SetTrigger("Collapse");

            audioPlayer.clip = SoundEffects[3];
            audioPlayer.Play ();
            musicPlayer.Stop ();

            
            // Score minus timeBonus gives the score from matches alone.
            GameObject.Find("ScoreLabel").GetComponent<Text>().text = (score - timeBonus).ToString();
            GameObject.Find("BonusLabel").GetComponent<Text>().text = timeBonus.ToString();
            GameObject.Find("TotalLabel").GetComponent<Text>().text = score.ToString();
            int maxScore = PlayerPrefs.GetInt("MAX_SCORE_" + Application.loadedLevel, 0);
            if (maxScore < score)
            {
                maxScore = score;
                PlayerPrefs.SetInt("MAX_SCORE_" + Application.loadedLevel, maxScore);
            }
            PlayerPrefs.Save();

            GameObject.Find("BestScoreLabel").GetComponent<Text>().text = maxScore.ToString();
            ShowAd();
            
            return true;
        }
        return false;
    }

    private void ShowAd()
    {
       StartCoroutine(ShowAdWait());
    }

    /// <summary>
    /// Shows the banner, then after one second shows an interstitial and preloads the next one.
    /// </summary>
    private IEnumerator ShowAdWait()
    {
        StartApp.StartAppWrapper.addBanner();
        yield return new WaitForSeconds(1);
        StartApp.StartAppWrapper.showAd();
        StartApp.StartAppWrapper.loadAd();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the cell is nulled at once so path checks
    /// and gravity treat it as empty.
    /// </summary>
    private void HideCell (int r, int c)
	{
		Object.Destroy(matrix[r, c]);
		matrix[r, c] = null;
	}

	/// <summary>
	/// Tests a path with one turn from (r1, c1) to (r2, c2) through the corner (r1, c2) or (r2,
	/// c1), and records the corner on success. The line checks include both ends, so every cell on
	/// the path must be null, including the corner and the two endpoints the caller has cleared.
	/// </summary>
	private bool CheckConnectTwo (int r1, int c1, int r2, int c2, List<int[]> point)
	{
		if (CheckHLine(r1, c1, c2) && CheckVLine(c2, r1, r2))
		{
			point.Add(new int[]{r1, c2});
			return true;
		}
				
		if (CheckVLine(c1, r1, r2) && CheckHLine(r2, c1, c2))
		{
			point.Add(new int[]{r2, c1});
			return true;
		}

		return false;
	}

	/// <summary>
	/// True when every cell in column c between r1 and r2 inclusive is empty; equal rows count as
	/// clear without checking the cell.
	/// </summary>
	private bool CheckVLine (int c, int r1, int r2)
	{
		if (r1 == r2)
		{
			return true;
		}
		if (r1 < r2)
		{
			for (int i = r1; i <= r2; ++i)
			{
				if (matrix[i, c] != null)
				{
					return false;
				}
			}
		}
		else
		{
			for (int i = r2; i <= r1; ++i)
			{
				if (matrix[i, c] != null)
				{
					return false;
				}
			}
		}
		return true;
	}

	private bool CheckHLine (int r, int c1, int c2)
	{
		if (c1 == c2)
		{
			return true;
		}
		if (c1 < c2)
		{
			for (int i = c1; i <= c2; ++i)
			{
				if (matrix[r, i] != null)
				{
					return false;
				}
			}
		}
		else 
		{
			for (int i = c2; i <= c1; ++i)
			{
				if (matrix[r, i] != null)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Shuffles positions: all non-brick tiles are lifted off, taken in pairs (the first left with
	/// a random other), and each pair swaps Row and Col. The tiles are then put back at their new
	/// cells. Only swaps happen, so the occupied cells and the bricks stay the same, and the list
	/// is consumed two at a time, so its count is expected to be even.
	/// </summary>
	private void MixAll ()
	{
		// search all item can mix and update position togeher.
        List<GameObject> lsObjects = new List<GameObject>();
		for (int i = 1; i < Row + 1; ++ i)
		{
			for (int j = 1; j < Col + 1; ++ j)
			{
				if (matrix[i, j] != null)
				{
                    BoxController cont = matrix[i, j].GetComponent<BoxController>();
                    if (cont.Id >= 0) 
                    {
    					lsObjects.Add(matrix[i, j]);
    					matrix[i, j] = null;
                    }
				}
			}
		}

        List<GameObject> afterMix = new List<GameObject>();

        while (lsObjects.Count > 0)
        {
            GameObject item1 = lsObjects[0];
            // Random.Range with int bounds excludes the maximum, so this picks from index 1 up,
            // never item1 itself.
            int ind = Random.Range(1, lsObjects.Count);
            GameObject item2 = lsObjects[ind];

            lsObjects.Remove(item1);
            lsObjects.Remove(item2);
            afterMix.Add(item1);
            afterMix.Add(item2);

            BoxController cont1 = item1.GetComponent<BoxController>();
            BoxController cont2 = item2.GetComponent<BoxController>();
            int temp = cont1.Col;
            cont1.Col = cont2.Col;
            cont2.Col = temp;
            temp = cont1.Row;
            cont1.Row = cont2.Row;
            cont2.Row = temp;
        }
        
        Vector3 size = sprites[0].GetComponent<Renderer>().bounds.size;

        for (int i = 0; i < afterMix.Count; ++i)
        {
            BoxController cont = afterMix[i].GetComponent<BoxController>();
            matrix[cont.Row, cont.Col] = afterMix[i];
            afterMix[i].transform.position = GetCellPosition(cont.Row, cont.Col, size);
        }
	}

    public void ButtonNextLevelClick()
    {
        if (MadLevelManager.MadLevel.HasNext(MadLevelManager.MadLevel.Type.Level))
        {
            MadLevelManager.MadLevel.LoadNext(MadLevelManager.MadLevel.Type.Level);
        }
        else
        {
            MadLevelManager.MadLevel.LoadLevelByName("MainMenu");
        }
    }

    public void ButtonMenuClick()
    {
        ShowAd();
        if (TimerController.Instance.GetRemainTime() > 0)
        {
            SaveGame();
        }

        Application.LoadLevel ("MainMenu");
    }

    public void ButtonLevelClick()
    {
        ShowAd();
        if (TimerController.Instance.GetRemainTime() > 0)
        {
            SaveGame();
        }

        Application.LoadLevel ("LevelSelect");
    }

    /// <summary>
    /// Uses one hint: it ends the combo streak, updates the remaining-hint label, and starts
    /// flashing the first pair CheckCanConnect finds. The hint is still counted when no pair is
    /// found.
    /// </summary>
    public void ButtonShowHintClick()
    {
        if (HelpCount > currentHelpCount) 
        {
            countToBonus = 0;
            ++ currentHelpCount;
            GameObject.Find("btHelp").transform.GetChild(1).GetComponent<Text>().text = (HelpCount - currentHelpCount).ToString();
            hintCount = 0;
            int[] point = CheckCanConnect();
            if (point != null)
            {
                StartCoroutine(ShowHint(point[0], point[1], point[2], point[3]));
            }
        }
    }

    /// <summary>
    /// Flashes the hinted pair, every 0.4 s switching between a red tint on even steps and white on
    /// odd. Each step yields a fresh ShowHint for the next, so the flashing chains until about 1000
    /// steps or until either tile is removed. Afterwards both tiles are set back to white if they
    /// still exist.
    /// </summary>
    private IEnumerator ShowHint(int r1, int c1, int r2, int c2)
    {
        if (hintCount <= 1000 && matrix[r1, c1] != null && matrix[r2, c2] != null)
        {
            float v = 1f;
            if ((hintCount % 2) == 0)
            {
                v = 0.1f;
            }

            SpriteRenderer spriteRender = matrix[r1, c1].GetComponent<SpriteRenderer>();
            if (spriteRender != null)
            {
                spriteRender.color = new Color(1f, v, v);
                
                spriteRender =  matrix[r2, c2].GetComponent<SpriteRenderer>();
                spriteRender.color = new Color(1f, v, v);
            }

            hintCount ++;

            yield return new WaitForSeconds(0.4f);
            yield return ShowHint(r1, c1, r2, c2);
        }

        if (matrix[r1, c1] == null || matrix[r2, c2] == null)
            yield break;
        SpriteRenderer render =  matrix[r1, c1].GetComponent<SpriteRenderer>();
        if (render != null)
        {
            render.color = new Color(1f, 1f, 1f);
            render =  matrix[r2, c2].GetComponent<SpriteRenderer>();
            render.color = new Color(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Returns {r1, c1, r2, c2} for the first pair of same-Id tiles that CheckConnect can join, or
    /// null if none can. Tiles are grouped by Id and every pair in a group is tried, with both
    /// cells cleared during the test as OnClickItem does, and restored on either outcome.
    /// </summary>
    private int[] CheckCanConnect ()
	{
        Dictionary<int, List<int[]>> dictItems = new Dictionary<int, List<int[]>>();
		for (int i = 1; i < Row + 1; ++ i)
		{
			for (int j = 1; j < Col + 1; ++ j)
			{
				if (matrix[i, j] != null)
				{
                    BoxController cont = matrix[i, j].GetComponent<BoxController>();
                    if (cont.Id >= 0)
                    {
                        if (!dictItems.ContainsKey(cont.Id))
                        {
                            dictItems.Add(cont.Id, new List<int[]>());
                        }

                        dictItems[cont.Id].Add(new int[]{cont.Row, cont.Col});
                    }
				}
			}
		}

        foreach (int key in dictItems.Keys)
        {
            for (int k = 0; k < dictItems[key].Count - 1; ++ k)
            {
                for (int j = k + 1; j < dictItems[key].Count; ++ j)
                {
                    int[] item1 = dictItems[key][k];
                    int[] item2 = dictItems[key][j];

                    GameObject obj1 = matrix[item1[0], item1[1]];
                    GameObject obj2 = matrix[item2[0], item2[1]];
                    matrix[item1[0], item1[1]] = null;
                    matrix[item2[0], item2[1]] = null;
                    
                    List<int[]> points = new List<int[]>();

                    if (CheckConnect(item1[0], item1[1], item2[0], item2[1], 2, points))
                    {
                        matrix[item1[0], item1[1]] = obj1;
                        matrix[item2[0], item2[1]] = obj2;
                        return new int [] {item1[0], item1[1], item2[0], item2[1]};
                    }

                    matrix[item1[0], item1[1]] = obj1;
                    matrix[item2[0], item2[1]  ] = obj2;
                }
            }
        }

        return null;
	}

    /// <summary>
    /// Tests for a path with at most two turns through empty cells, adding corner cells to point;
    /// the level argument is not read here. First it tries the four straight runs from (r1, c1),
    /// then one turn via CheckConnectTwo. Then it walks outward in each direction over empty cells
    /// and tries a one-turn path from each, so the first walked cell becomes the second corner. The
    /// caller must already have cleared both end cells.
    /// </summary>
    private bool CheckConnect (int r1, int c1, int r2, int c2, int level, List<int[]> point)
    {
        if (r1 == r2 && c1 == c2)
        {
            return true;
        }

        int foundIndex = r1;
        // Walking may reach the border row Row + 1, which is always empty, so paths can run around
        // the outside of the tiles.
        while (foundIndex < Row + 1)
        {
            foundIndex ++;
            if (foundIndex == r2 && c1 == c2)
            {
                return true;
            }
            if (matrix[foundIndex, c1] != null)
               break;
        }

        foundIndex = r1;
        while (foundIndex > 0)
        {
            foundIndex --;
            if (foundIndex == r2 && c1 == c2)
            {
                return true;
            }
            if (matrix[foundIndex, c1] != null)
               break;
        }

        foundIndex = c1;
        while (foundIndex < Col + 1)
        {
            foundIndex ++;
            if (foundIndex == c2 && r1 == r2)
            {
                return true;
            }
            if (matrix[r1, foundIndex] != null)
               break;
        }

        foundIndex = c1;
        while (foundIndex > 0)
        {
            foundIndex --;
            if (foundIndex == c2 && r1 == r2)
            {
                return true;
            }
            if (matrix[r1, foundIndex] != null)
               break;
        }

        if (CheckConnectTwo(r1,c1,r2,c2, point))
        {
            return true;
        }

        // Two-turn search: for each empty cell below (r1, c1), try a one-turn path from there to
        // the target. On success that cell is added after the corner CheckConnectTwo added,
        // keeping point ordered from the target back toward the start.
        foundIndex = r1;
        while (foundIndex < Row + 1)
        {
            foundIndex ++;
            if (foundIndex == r2 && c1 == c2)
            {
                return true;
            }

            if (matrix[foundIndex, c1] == null)
            {
                if (CheckConnectTwo(foundIndex,c1,r2,c2, point))
                {
                    point.Add(new int[]{foundIndex, c1});
                    return true;
                }
            }
            else
                break;
        }

        foundIndex = r1;
        while (foundIndex > 0)
        {
            foundIndex --;
            if (foundIndex == r2 && c1 == c2)
            {
                return true;
            }

            if (matrix[foundIndex, c1] == null)
            {
                if (CheckConnectTwo(foundIndex,c1,r2,c2, point))
                {
                    point.Add(new int[]{foundIndex, c1});
                    return true;
                }
            }
            else
                break;
        }

        foundIndex = c1;
        while (foundIndex < Col + 1)
        {
            foundIndex ++;
            if (foundIndex == c2 && r1 == r2)
            {
                return true;
            }
            if (matrix[r1, foundIndex] == null)
            {
                if (CheckConnectTwo(r1, foundIndex, r2,c2, point))
                {
                    point.Add(new int[]{r1, foundIndex});
                    return true;
                }
            }
            else
                break;
        }

        foundIndex = c1;
        while (foundIndex > 0)
        {
            foundIndex --;
            if (foundIndex == c2 && r1 == r2)
            {
                return true;
            }
            if (matrix[r1, foundIndex] == null)
            {
                if (CheckConnectTwo(r1, foundIndex, r2,c2, point))
                {
                    point.Add(new int[]{r1, foundIndex});
                    return true;
                }
            }
            else
                break;
        }

        return false;
    }

    /// <summary>
    /// Restarts the timer and music, hides the end panels and brings the top bar back.
    /// </summary>
    public void ButtonResumeClick ()
    {
        TimerController.Instance.Run();
        losePanel.SetActive(false);
        finishPanel.SetActive(false);
        leftBarAnimator.ResetTrigger("MoveCenter");
        leftBarAnimator.SetTrigger("MoveLeft");
        topBarAnimator.SetTrigger("Expand");
        musicPlayer.Play();
        StartApp.StartAppWrapper.removeBanner();
        StartApp.StartAppWrapper.loadAd();
    }

    public void ButtonPauseClick ()
    {
        TimerController.Instance.Stop();
        leftBarAnimator.ResetTrigger("MoveLeft");
        leftBarAnimator.SetTrigger("MoveCenter");
        topBarAnimator.SetTrigger("Collapse");
        audioPlayer.clip = SoundEffects[3];
        audioPlayer.Play ();
        musicPlayer.Pause();
        StartApp.StartAppWrapper.removeBanner();
        StartApp.StartAppWrapper.loadAd();
    }

    /// <summary>
    /// Starts a new random board without reloading the scene; any save for this level is left
    /// untouched.
    /// </summary>
    public void ButtonResetGameClick ()
    {
        topBarAnimator.SetTrigger("Expand");
        losePanel.SetActive(false);
        finishPanel.SetActive(false);
        leftBarAnimator.ResetTrigger("MoveCenter");
        leftBarAnimator.SetTrigger("MoveLeft");
        ResetGame();
        musicPlayer.Play();
    }

    /// <summary>
    /// Builds a new board: it clears the score and hints, resets the timer, and destroys existing
    /// tiles. It then allocates the bordered matrix and fills every non-brick cell with random
    /// pairs. For 6 x 8 with no bricks that is 48 cells, so remain is 24, and with NumberItem 10
    /// the types cycle so four types get three pairs and six get two.
    /// </summary>
    private void ResetGame ()
    {
        score = 0;
        timeBonus = 0;
        UpdateScore();


        currentHelpCount = 0;
        currentItem = null;

        TimerController.Instance.SetTime(TimeToFinish);
		TimerController.Instance.Run();

        if (matrix != null)
        {
            for (int i = 1; i < Row + 1; ++i)
            {
                for (int j = 1; j < Col + 1; ++j)
                {
                    if (matrix[i, j] != null)
                    {
                        GameObject.Destroy(matrix[i, j]);
                    }
                }
            }
        }
        // The extra two rows and columns form the empty border ring used by path finding.
        matrix = new GameObject[Row + 2, Col + 2];
        List<int[]> points = new List<int[]>();
		for (int i = 1; i < Row + 1; ++ i)
		{
			for (int j = 1; j < Col + 1; ++ j)
			{
                bool found = false;
                foreach (int[] item in ListRock)
                {
                    if (item[0] == i && item[1] == j)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    points.Add(new int[]{i, j});
                }
			}
		}

        remain = points.Count / 2;

        List<GameObject> lsObjects = new List<GameObject>();
        List<int> lsIndex = new List<int>();

        for (int i = 0; i < sprites.Length; ++i)
        {
            lsIndex.Add(i);
        }

        // Picks NumberItem different tile types at random by removing each chosen index, so
        // NumberItem must not exceed the number of templates.
        for (int i = 0; i < NumberItem; ++i)
        {
            int ind = Random.Range(0, lsIndex.Count);
            lsObjects.Add(sprites[lsIndex[ind]]);
            lsIndex.RemoveAt(ind);
        }

        int spriteIndex = 0;
		// Each pass places two tiles of the same type in two random free cells, so every type
		// appears an even number of times and the free cell count has to be even.
		while (points.Count > 0)
		{
			int index = Random.Range(0, points.Count);
			int[] item = points[index];
			points.RemoveAt(index);
            UpdateItemPos(item[0], item[1], GameObject.Instantiate(lsObjects[spriteIndex]));
			
            index = Random.Range(0, points.Count);
			item = points[index];
			points.RemoveAt(index);
            UpdateItemPos(item[0], item[1], GameObject.Instantiate(lsObjects[spriteIndex]));
			
            spriteIndex ++;
            if (spriteIndex >= lsObjects.Count)
                spriteIndex = 0;
        }
        
        foreach (int[] item in ListRock)
        {
            UpdateItemPos(item[0], item[1], GameObject.Instantiate(brick));
        }

		// A single shuffle if the new board has no move; unlike MoveGravity this is not repeated.
		if (CheckCanConnect() == null)
		{
			MixAll();
		}

        TimerController.Instance.Run();

        GameObject hintBT = GameObject.Find("btHelp");
        hintBT.transform.GetChild(1).GetComponent<Text>().text = (HelpCount - currentHelpCount).ToString();

        StartApp.StartAppWrapper.removeBanner();
        StartApp.StartAppWrapper.loadAd();
	}

    /// <summary>
    /// Places obj in cell (i, j), activates it, moves it to the cell's world position, and stores
    /// the cell in its BoxController, which gravity, shuffling and saving read back.
    /// </summary>
    private void UpdateItemPos (int i, int j, GameObject obj)
    {
        matrix[i, j] = obj;
        obj.SetActive(true);

        Vector3 size = sprites[0].GetComponent<Renderer>().bounds.size;
        obj.transform.position = GetCellPosition(i, j, size);
        BoxController cont = obj.GetComponent<BoxController>();
        cont.Row = i;
        cont.Col = j;
    }

	/// <summary>
	/// Row index i sets x and column index j sets y, at depth -1. For Row = 6, rows 1..6 land at x
	/// = -2.5 to 2.5 tile widths; for Col = 8, the y term reduces to size.y * (j - 1 - 4), so
	/// columns 1..8 land at -4 to 3 tile heights.
	/// </summary>
	private Vector3 GetCellPosition (int i, int j, Vector3 size)
	{
		return new Vector3 (size.x / 2f + (i - Row / 2 - 1) * size.x, size.y / 2f + size.y * (-Mathf.Ceil(Col / 2f) + j - 1) - size.y / 2f, -1f);
	}

    private void Update ()
    {
        // The lose check runs only while the timer is running, so a paused or finished level never
        // triggers it.
        if (TimerController.Instance.IsRunning  && remain > 0 && TimerController.Instance.GetRemainTime() <= 0)
        {
            LoseGame();
        }
    }

    private void LoseGame ()
    {
        losePanel.SetActive(true);

        TimerController.Instance.Stop();
        topBarAnimator.SetTrigger("Collapse");
        
        // Sound effect 1 is the lose sound; SoundEffects needs at least four clips for the paths
        // in this class.
        audioPlayer.clip = SoundEffects[1];
        audioPlayer.Play ();
        musicPlayer.Stop ();
        ShowAd();
    }
}
