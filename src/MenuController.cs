/*
 * Runs the main menu: on start it preloads a StartApp ad and adds a banner, and its button
 * handlers open the saved current level or the level select scene. Quit shows an ad on the first
 * press and exits only on a later press.
 */
using UnityEngine;

public class MenuController : MonoBehaviour
{
    bool isShowPopup = false;
    // Use this for initialization
    void Start()
    {
        StartApp.StartAppWrapper.loadAd();
        StartApp.StartAppWrapper.addBanner();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnStartClick()
    {
        string level = PlayerPrefs.GetString("CURRENT_LEVEL", "CandyLevel1");
        Application.LoadLevel(level);
    }

    public void OnLevelClick()
    {
        Application.LoadLevel("LevelSelect");
    }

    public void OnQuitClick()
    {
        // The first quit press shows the preloaded ad and loads another, so only the next press
        // actually quits.
        if (!isShowPopup)
        {
            StartApp.StartAppWrapper.showAd();
            StartApp.StartAppWrapper.loadAd();
            isShowPopup = true;
        }
        else
        {
            Application.Quit();
        }
    }
}
