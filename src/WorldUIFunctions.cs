/*
 * Button handlers that ask the grid manager to traverse rooms. A zero offset with false resets the
 * room; unit offsets with true move one cell left, right, up or down.
 */
using UnityEngine;

public class WorldUIFunctions : MonoBehaviour
{
    public void Button_ResetRoom()
    {
        GridManager.Singleton.BeginTraverseRoom(new Vector2Int(0,0), false);
    }

    public void Button_TravelLeft()
    {
        FindAnyObjectByType<GridManager>().BeginTraverseRoom(new Vector2Int(-1, 0), true);
    }
    public void Button_TravelRight()
    {
        FindAnyObjectByType<GridManager>().BeginTraverseRoom(new Vector2Int(1, 0), true);
    }
    public void Button_TravelUp()
    {
        FindAnyObjectByType<GridManager>().BeginTraverseRoom(new Vector2Int(0, 1), true);
    }
    public void Button_TravelDown()
    {
        FindAnyObjectByType<GridManager>().BeginTraverseRoom(new Vector2Int(0, -1), true);
    }

}
