/*
 * Lets a ground tile fade to a shared transparent material and shift texture offsets to change its
 * color. FadeOut saves both original materials and starts a countdown; Update runs it down and
 * calls FadeIn, which puts the originals back and clears the saved references.
 */
using UnityEngine;

public class GroundTile : MonoBehaviour
{
	[SerializeField] GameObject checkpoint;
	[SerializeField] MeshRenderer tileRenderer;
	[SerializeField] MeshRenderer roadRenderer;
	[SerializeField] GameObject fence;
	[SerializeField] Material transparentMaterial;

	public enum Direction
	{
		forward = 0,
		left = 1,
		right = 2,
		jump = 3,
		up = 4,
		down = 5,
		booster = 6
	}
	int tileColorIndex = 0;

	public float FadeDuration = 0.5f;
	public float fadeOutTime = 0;

	Material originalTileMaterial;
	Material originalRoadMaterial;

	void Awake()
	{
	}

	void Start()
	{
	}

	void Update()
	{
		if (fadeOutTime > 0)
		{
			fadeOutTime -= Time.deltaTime;
			if (fadeOutTime < 0)
			{
				FadeIn();
			}
		}
	}

	/// <summary>
	/// Turns the checkpoint object back on each time the tile spawns.
	/// </summary>
	void OnSpawn()
	{
		checkpoint.SetActive(true);
	}

	public void ChangeTileColor(int index)
	{
		// Runs only when the index changes. The index must be valid in both offset arrays. While
		// faded out, the saved materials get it, as FadeIn puts them back.
		if (tileColorIndex != index)
		{
			(originalTileMaterial ? originalTileMaterial : tileRenderer.material).SetTextureOffset("_MainTex", Constants.Instance.TileColorOffsets[index]);
			(originalRoadMaterial ? originalRoadMaterial : roadRenderer.material).SetTextureOffset("_MainTex", Constants.Instance.RoadColorOffsets[index]);
			tileColorIndex = index;
		}
	}

	private void SetMeterialColorAlpha(float to)
	{
		var color = tileRenderer.material.color;
		color.a = to;
		tileRenderer.material.color = color;
		roadRenderer.material.color = color;
	}

	/// <summary>
	/// Moves alpha part of the way: alpha 1 toward 0 with time 0.25 and FadeDuration 0.5 gives 0.5;
	/// the road takes the tile's whole color.
	/// </summary>
	private void SetMeterialColorAlpha(float to, float time)
	{
		var color = tileRenderer.material.color;
		color.a = Mathf.Lerp(color.a, to, time / FadeDuration);
		tileRenderer.material.color = color;
		roadRenderer.material.color = color;
	}

	public void FadeOut()
	{
		fadeOutTime = FadeDuration;

		// A second FadeOut while faded only restarts the countdown, so the saved originals are not
		// replaced by the transparent material.
		if (originalTileMaterial) return;

		originalTileMaterial = tileRenderer.material;
		originalRoadMaterial = roadRenderer.material;

		tileRenderer.material = transparentMaterial;
		roadRenderer.material = transparentMaterial;
	}

	public void UpdateFence(bool visible)
	{
		if (fence)
		{
			fence.SetActive(visible);
		}
	}

	public void FadeIn()
	{
		tileRenderer.material = originalTileMaterial;
		roadRenderer.material = originalRoadMaterial;

		originalTileMaterial = null;
		originalRoadMaterial = null;
	}
}
