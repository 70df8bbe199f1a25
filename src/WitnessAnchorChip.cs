/*
 * A node in a grid of anchors, linked to up to four neighbours.
 */
using UnityEngine;

public class WitnessAnchorChip : MonoBehaviour
{
    public WitnessAnchorChip upAnchor;
    public WitnessAnchorChip downAnchor;
    public WitnessAnchorChip leftAnchor;
    public WitnessAnchorChip rightAnchor;
}
