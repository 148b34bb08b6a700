using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class VideoSurface : MonoBehaviour {

    public VideoPlayer player;
    public RawImage image;

    private RenderTexture text;

	// Use this for initialization
	void Start ()
    {
        text = new RenderTexture((int)player.clip.width, (int)player.clip.height, 0);
        player.targetTexture = text;
        image.texture = text;

        var tmp = image.transform.localScale;
        image.transform.localScale = tmp;
	}

    void OnDestroy()
    {
        Destroy(text);
    }
}
