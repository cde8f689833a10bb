/*
 * Animates a score label from StartPosition to Destination's screen position over half a second,
 * then adds the score to GameController and deactivates itself. Reset must run after Score,
 * StartPosition and Destination are set, because it computes Dest, refreshes the text and restarts
 * the clock.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlusScore : MonoBehaviour {

    public int Score { get; set; }
    public Vector3 StartPosition;
    public GameObject Destination;

    Vector3 Dest;
    float startTime;
    float timeCount = 0.5f;
	// Use this for initialization
    void Awake()
    {
        transform.GetChild(0).GetComponent<Text>().text = Score.ToString();
        startTime = Time.timeSinceLevelLoad;
    }
    void Start()
    {
        startTime = Time.timeSinceLevelLoad;
    }

    public void Reset()
    {
        Dest = Destination.GetComponent<RectTransform>().position;
        // Both endpoints are forced to z = -2, so the label keeps a fixed depth while it moves.
        Dest.z = -2;
        StartPosition.z = -2;
        transform.GetChild(0).GetComponent<Text>().text = Score.ToString();
        startTime = Time.timeSinceLevelLoad;
    }
    // Update is called once per frame
	void Update () {
        float t = Time.timeSinceLevelLoad - startTime;
        if (t < timeCount)
        {
            // For example, at t = 0.25 the label sits halfway between start and destination.
            transform.GetComponent<RectTransform>().position = Vector3.Lerp(StartPosition, Dest, t / timeCount);
        }
        else
        {
            GameController.Instance.AddPlusScore(Score);
            gameObject.SetActive(false);
        }

	
	}
}
