/*
 * Animates a sprite-sheet texture by stepping the material's texture offset through a grid of
 * frames at fps. The grid size comes from the texture scale already set on the material. Modes
 * play the frames once, loop them, or bounce back and forth.
 */
using UnityEngine;

public class TextureFlipbook : MonoBehaviour {
    public enum FlipbookMode { Once, Loop, PingPong };

	public FlipbookMode mode;
	
	public Renderer	theRenderer;
	public int materialIndex;
	public float fps = 30f;
	public string texturePropertyName = "_MainTex";

	private int frameCount;
	private float interval;

	private int increment = 1;
	private float elapsed;
	private Vector2 uvOffset;
	private int counter;

	private Vector2 currentFrame;
	private int columns;
	private int rows;
	private Vector2 texScale;
	
	void Start()
	{
		if(theRenderer == null)
		{
			theRenderer = GetComponent<Renderer>();
		}
		
		texScale = theRenderer.materials[materialIndex].GetTextureScale(texturePropertyName);
		// A texture scale of 0.25 by 0.5 gives 4 columns, 2 rows and 8 frames.
		columns = (int) (1/texScale.x);
		rows = (int) (1/texScale.y);
		
		frameCount = columns*rows;
		
		interval = 1f/fps;
	}
	
	void Update()
	{
		// A counter of -1 marks a finished Once playback and stops all updates.
		if(counter == -1)
		{
			return;
		}
		
		if(elapsed >= interval)
		{		
			counter += increment;
			
			//check bounds, take appropriate action based on mode
			if(counter >= frameCount)
			{
                if (mode == FlipbookMode.Once)
				{
					increment = 1;
					counter = -1;
					return;
				}
                else if (mode == FlipbookMode.Loop)
				{
					increment = 1;
					counter = 0;
				}
                else if (mode == FlipbookMode.PingPong)
				{
					increment = -1;
					// Jumps to the second-to-last frame and counts down, so the last frame is not
					// shown twice. With 8 frames the sequence runs 6, 7, 6, 5.
					counter = frameCount-2;
				}
			}
			else if(counter < 0)
			{
				// Counting down past 0 turns back up at frame 1, so frame 0 shows once per bounce.
				increment = 1;
				counter = 1;
			}
					
			//get the current frame as a vector
			currentFrame = new Vector2(counter%columns, counter/columns);
			
			//get the new offset based on frame and texture scale
			uvOffset =  Vector2.Scale (currentFrame, texScale);

			theRenderer.materials[materialIndex].SetTextureOffset(texturePropertyName, uvOffset);
			
			//reset our elapsed counter
			elapsed = 0;
		}
		else
		{
			// Time accrues only on frames where no step happens, and elapsed resets to 0 after
			// each step.
			elapsed += Time.deltaTime;
		}
	}
}
