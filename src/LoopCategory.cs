/*
 * Serializable enum of three loop categories: music, ambience and zoomed-in.
 */
using System;

[Serializable]
public enum LoopCategory {
    LOOP_MUSIC,
    LOOP_AMBIENCE,
    LOOP_ZOOMED_IN
}
