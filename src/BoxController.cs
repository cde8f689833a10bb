using UnityEngine;

public class BoxController : MonoBehaviour
{
    // The kind of tile; the brick is never given one and stays a rock (below 0).
    public int Id = -1;
    public int Row;
    public int Col;

    void OnMouseDown()
    {
        GameController.Instance.OnClickItem(Row, Col);
    }
}
