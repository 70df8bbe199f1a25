/*
 * Base win check; subclasses override Evaluate, and -1 here means no result.
 */
using UnityEngine;

public class CustomWinCondition : MonoBehaviour
{
    public virtual int Evaluate()
    {
        return -1;
    }
}
