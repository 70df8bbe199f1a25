/*
 * A ZoomedInterface subtype that adds no members of its own.
 */
using UnityEngine;

public class StoneToggles : ZoomedInterface
{
    
}
