using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class MyAd : MonoBehaviour
{
    WWW www = null;
    WWW www1 = null;
    public string appId = "1";

    public string baseUrl = "https://ads.sampleads.example/ads/";
    string Url=string.Empty;
    List<Sprite> list = new List<Sprite>();
    string urlRef = string.Empty;
    int icount = 0;
    int index = 0;
    void Start()
    {
        // The banner stays hidden until a valid ad response and its images have loaded.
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

        // Carriage returns are stripped so CRLF and LF responses split into the same lines.
        string[] ads = result.Replace("\r", string.Empty).Split("\n"[0]);
         
        // Expects a caption line, at least one image path, and a final line starting with https;
        // any other response deactivates the banner.
        if (ads.Length > 2 && ads[ads.Length - 1].Trim().IndexOf("https") == 0)
        {
            GetComponentInChildren<Text>().text = ads[0];
            for (int i = 1; i < ads.Length - 1; i++)
            {
                // Image paths in the response are relative to baseUrl.
                www1 = new WWW(baseUrl + ads[i]);
                while (!www1.isDone)
                {
                    yield return www1;
                }

                Sprite s = Sprite.Create(www1.texture, new Rect(0.0f, 0.0f, www1.texture.width, www1.texture.height), new Vector2(0.5f, 0.5f));
                list.Add(s);

            }
            urlRef = ads[ads.Length - 1];
            // A single image is set once here; with several images, Update rotates them.
            if (list.Count == 1)
            {
                GetComponent<Image>().sprite = list[0];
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
        // Opens the link only after at least one image has loaded.
        if(list.Count>0)
            Application.OpenURL(urlRef);
    }

    /// <summary>
    /// The cycle is counted in frames, not seconds. With several images, it switches image every
    /// 100 frames (about 1.7 s at 60 fps). With one image, it toggles alpha between 0.5 and 1 every
    /// 50 frames.
    /// </summary>
    void Update()
    {
        if (list.Count>0)
        {
            if (icount == 0)
            {

                if (list.Count > 1)
                {
                    GetComponent<Image>().sprite = list[index];
                    index++;
                    if (index == list.Count)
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
            icount ++;
            if (list.Count > 1)
            {
                if (icount == 100)
                {
                    icount = 0;
                }
            }
            else
            {
                if (icount == 50)
                {
                    icount = 0;
                }
            }
        }
        
    }
    
}
