/*
 * Shows a server-supplied ad on an Image. Start hides the Image and launches a coroutine that
 * downloads a text description, then each listed image, turning them into sprites. The coroutine
 * fills sprites and urlRef, which Update and OnClick read. Update then cycles multiple sprites or
 * blinks a single one, and a click opens the ad link once any sprite exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class MyAd : MonoBehaviour
{
    WWW www = null;
    WWW imageWww = null;
    public string appId = "1";

    public string baseUrl = "https://ads.sampleads.example/ads/";
    string Url=string.Empty;
    List<Sprite> sprites = new List<Sprite>();
    string urlRef = string.Empty;
    int frameCount = 0;
    int index = 0;
    void Start()
    {
        // Stays hidden until a valid ad has loaded.
        GetComponent<Image>().enabled = false;
        Url = baseUrl + "getad.ashx?app=";
        Url += appId;
        StartCoroutine(LoadAdFromServer());
    }

    IEnumerator LoadAdFromServer()
    {
        www = new WWW(Url);
        while (!www.isDone)
        {
            yield return www;
        }

        string result = www.text;

        string[] ads = result.Replace("\r", string.Empty).Split('\n');
         
        // Needs at least three lines, with the last line starting with "https" after trimming. Any
        // other response deactivates the whole object.
        if (ads.Length > 2 && ads[ads.Length - 1].Trim().IndexOf("https") == 0)
        {
            GetComponentInChildren<Text>().text = ads[0];
            for (int i = 1; i < ads.Length - 1; i++)
            {
                imageWww = new WWW(baseUrl + ads[i]);
                while (!imageWww.isDone)
                {
                    yield return imageWww;
                }

                Sprite s = Sprite.Create(imageWww.texture, new Rect(0.0f, 0.0f, imageWww.texture.width, imageWww.texture.height), new Vector2(0.5f, 0.5f));
                sprites.Add(s);

            }
            // Stored untrimmed, even though the check above trimmed it.
            urlRef = ads[ads.Length - 1];
            // With several sprites, Update sets the sprite instead.
            if (sprites.Count == 1)
            {
                GetComponent<Image>().sprite = sprites[0];
            }
            GetComponent<Image>().enabled = true;
            GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
        else
        {
            gameObject.SetActive(false);
        }
        
    }

    public void OnClick()
    {
        if(sprites.Count>0)
            Application.OpenURL(urlRef);
    }

    void Update()
    {
        if (sprites.Count>0)
        {
            // Changes happen only when frameCount wraps to 0. With three sprites, the image
            // advances every 100 frames through indices 0, 1, 2, 0 and so on. With one sprite,
            // index alternates between 1 and 2, switching alpha between 0.5 and full every 50
            // frames.
            if (frameCount == 0)
            {

                if (sprites.Count > 1)
                {
                    GetComponent<Image>().sprite = sprites[index];
                    index++;
                    if (index == sprites.Count)
                        index = 0;
                    
                }
                else
                {
                    index++;
                    if (index == 2)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1, 1);
                        index = 0;
                    }
                    else if (index == 1)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                    }
                }
                
            }
            frameCount ++;
            if (sprites.Count > 1)
            {
                if (frameCount == 100)
                {
                    frameCount = 0;
                }
            }
            else
            {
                if (frameCount == 50)
                {
                    frameCount = 0;
                }
            }
        }
        
    }
    
}
