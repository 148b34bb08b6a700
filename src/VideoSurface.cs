/*
 * Creates a render texture sized to the clip, sends the VideoPlayer's frames into it and shows it
 * on a RawImage, releasing it on destroy.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class VideoSurface : MonoBehaviour {

    public VideoPlayer player;
    public RawImage image;

    private RenderTexture renderTexture;

	// Use this for initialization
	void Start ()
    {
        renderTexture = new RenderTexture((int)player.clip.width, (int)player.clip.height, 0);
        player.targetTexture = renderTexture;
        image.texture = renderTexture;
	}

    void OnDestroy()
    {
        Destroy(renderTexture);
    }
}
