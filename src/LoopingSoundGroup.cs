/*
 * Asset holding an array of looping sounds, made from the Custom Objects menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom Objects/Looping Sound Group")]
public class LoopingSoundGroup : ScriptableObject
{

    public LoopingSound[] sounds;

}
