using UnityEngine;

public class MovingSurface : MonoBehaviour
{
    public int surfaceZSortingLayer;

    // Start is called before the first frame update
    void Start()
    {
       // For example, an offset of 10 and layer 3 give sorting order 24.
       GetComponent<SpriteRenderer>().sortingOrder = (Utility.instance.movingSurfaceSortingOffset - 2) * surfaceZSortingLayer;
    }

}
