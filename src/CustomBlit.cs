/*
 * Each frame copies sourceRT into destinationRT through blitMaterial, after giving the material
 * the destination's width and height as _SourceTexSize.
 */
using UnityEngine;

public class CustomBlit : MonoBehaviour
{

	public RenderTexture sourceRT;
	public RenderTexture destinationRT;
	public Material blitMaterial;

	void Update()
	{
		Vector4 resolution = new Vector4(destinationRT.width, destinationRT.height, 0f, 0f);
		blitMaterial.SetVector("_SourceTexSize", resolution);
		Graphics.Blit(sourceRT, destinationRT, blitMaterial);
	}
}
