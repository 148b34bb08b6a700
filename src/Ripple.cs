/*
 * Animates an object with a sine wave. In stretch mode it scales the object vertically to the
 * energy of the assigned cell, with optional noise jitter; otherwise it bobs the object around the
 * position captured in Start. SetCurrentCell reruns Update at once when the cell changes, so the
 * new scale appears without waiting a frame.
 */
using UnityEngine;

public class Ripple : MonoBehaviour
{
	public float rippleScale = 0.1f;
	public float rippleSpeed = 3.0f;
    public bool stretch;
	Vector3 startY;
    Cell currentCell;

	void Start()
	{
		// Captures the full starting position; the bob changes only its y value.
		startY = transform.position;
    }

    public void SetCurrentCell(Cell c)
    {
        if(currentCell != c)
        {
            currentCell = c;
            Update();
        }
    }

    void Update()
    {
        if (stretch)
        {
            Vector3 scale = Vector3.one;
            if(currentCell != null)
            {
                // A cell energy of 2 gives a y scale of 2.01, capped at 5. The 0.01 leaves a thin
                // sliver when the cell is empty.
                scale.y = Mathf.Clamp(currentCell.energy * 1.0f + 0.01f, 0, 5);
                if(MenuManager.menu.GetEnergyJitter() > 0)
                {
                    // The jitter weight blends from no effect at 0 to pure Perlin noise at 1.
                    float s = Mathf.Lerp(1, Mathf.PerlinNoise(Time.timeSinceLevelLoad * 18, 0), MenuManager.menu.GetEnergyJitter());
                    scale.y *= s;
                }
            }
            scale.y *= 1 + Mathf.Sin(Time.timeSinceLevelLoad * rippleSpeed) * rippleScale;
            transform.localScale = scale;
        }
        else
        {
            Vector3 pos = startY;
            pos.y += Mathf.Sin(Time.timeSinceLevelLoad * rippleSpeed) * rippleScale;
            transform.position = pos;
        }
    }
}
