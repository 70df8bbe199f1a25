/*
 * Base component whose Exit does nothing until a subclass overrides it.
 */
using UnityEngine;

public class ZoomedInterface : MonoBehaviour
{
    public virtual void Exit()
    {

    }
}
