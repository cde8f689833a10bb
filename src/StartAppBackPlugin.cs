using UnityEngine;

public class StartAppBackPlugin : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Preloads an ad so one can be ready for the first back press.
        StartApp.StartAppWrapper.loadAd();
	}
	
	// Update is called once per frame
	void Update () {
	    // GetKeyUp fires once per press, so a held key triggers this only once.
	    if (Input.GetKeyUp(KeyCode.Escape))
	    {
	        // The default behavior from Unity is to quit the application, we are overriding it,
	        // if the StartApp return value is false, then we can't show a banner.
	        // The value will be false if a previous banner is already being shown.
	        if (!StartApp.StartAppWrapper.onBackPressed(gameObject.name))
	        {
	            exit();
	        }
	    }
	}

    private void exit()
    {
        Application.Quit();
    }
}
