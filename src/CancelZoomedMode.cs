/*
 * Tells the first CameraMovement found to leave zoomed mode.
 */
using UnityEngine;

public class CancelZoomedMode : MonoBehaviour
{
	public void DisableZoomedMode()
	{
		FindFirstObjectByType<CameraMovement>().DisableZoomedMode();
	}
}
