/*
 * Holds horizontal bounds and a speed; GetRandomXPosition returns a random x between boundsMinX
 * and boundsMaxX, and Update does nothing.
 */
using UnityEngine;

public class App_LittlePerson : MonoBehaviour
{
    public float littlePersonMoveSpeed = 1;

    public float boundsMinX;
    public float boundsMaxX;


    void Update()
    {

    }

    public float GetRandomXPosition()
    {
        return Random.Range(boundsMinX, boundsMaxX);
    }
}
