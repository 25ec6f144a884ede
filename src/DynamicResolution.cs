/*
 * Renders a camera at a scaled resolution: below 1 into a smaller viewport, above 1 into a larger
 * offscreen texture that is then copied down to the camera's real target. Start works out how far
 * above 1 scaling may go from graphics memory, the size limits and whether the offscreen texture
 * can be created. Update turns scaling into a pixel size each frame. OnPreRender swaps in the
 * offscreen texture and a reduced viewport, and OnPostRender or OnRenderImage puts the camera back
 * before the next frame.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]

public class DynamicResolution : MonoBehaviour
{
	public float scaling = 1.0f;
	public bool highQualityFiltering = true;
	
	public bool allowSuperSampling = false;
	
	public int maximumWidth;
	public int maximumHeight;
	
	/// <summary>
	/// Upper bound for scaling, set in Start; it is above 1 only when the offscreen texture in
	/// dynamicRenderTarget was created.
	/// </summary>
	private float maximumScaling = 1.0f;
	
	private Camera camera = null;
	
	private RenderTexture originalRenderTarget = null;
	private RenderTexture dynamicRenderTarget = null;
	
	private Material superSamplingShader = null;
	
	private int currentWidth, currentHeight;
	private Rect originalViewport;
	
	private GUIText debugOutput;
	
	public int Width
	{
		get { return this.currentWidth; }
	}
	
	public int Height
	{
		get { return this.currentHeight; }
	}
	
	public float MaximumScaling
	{
		get { return this.maximumScaling; }
	}
	
	void Start()
	{
		camera = GetComponent<Camera>();
		
		try {
			superSamplingShader = new Material(Shader.Find("Hidden/SuperSampling"));
		} catch(System.Exception exception) {
			Debug.Log(exception.Message);
		}
		
		// Graphics memory is in megabytes; for example 800 MB with supersampling allowed gives a
		// maximum of 2.
		if(SystemInfo.graphicsMemorySize < 500 || !allowSuperSampling) {
			maximumScaling = 1.0f;
		} else if(SystemInfo.graphicsMemorySize < 750) {
			maximumScaling = 1.5f;
		} else if(SystemInfo.graphicsMemorySize < 1000) {
			maximumScaling = 2.0f;
		} else if(SystemInfo.graphicsMemorySize < 2000) { 
			maximumScaling = 3.0f;
		} else {
			maximumScaling = 4.0f;
		}
		
		if(maximumWidth > 0) {
			// For example maximumWidth 3840 on a 1920 pixel wide screen caps scaling at 2.
			maximumScaling = Mathf.Min(maximumScaling, ((float)maximumWidth) / Screen.width);
		}
		
		if(maximumHeight > 0) {
			maximumScaling = Mathf.Min(maximumScaling, ((float)maximumHeight) / Screen.height);
		}
		
		// Tries the largest offscreen texture first and steps down (by 1 above 2, then to 1.5,
		// then to 1) until one can be created; at 1 or below no offscreen texture is kept.
		while(maximumScaling > 1.0f) {
			dynamicRenderTarget = new RenderTexture((int)(Screen.width * maximumScaling), (int)(Screen.height * maximumScaling), 24);
			
			if(dynamicRenderTarget != null && dynamicRenderTarget.Create()) {
				break;
			} else if(maximumScaling > 2) {
				maximumScaling -= 1;
			} else if(maximumScaling > 1.5f) {
				maximumScaling = 1.5f;
			} else {
				maximumScaling = 1.0f;
			}
			
			dynamicRenderTarget = null;
		}
	}
	
	void Update()
	{
		// Scaling set elsewhere above the maximum is pulled back here; at 0.5 on 1280x720, for
		// example, the size becomes 640x360.
		scaling = Mathf.Min(scaling, maximumScaling);
		
		currentWidth = (int)Mathf.Max(Screen.width * scaling, 1);
		currentHeight = (int)Mathf.Max(Screen.height * scaling, 1);
		
		// Looks up the debug text object by name every frame until one is found.
		if(debugOutput == null) {
			var gObj = GameObject.Find("__Debug_Information");
			
			if(gObj != null) {
				debugOutput = gObj.GetComponent<GUIText>();
			}
		}
		
		if(debugOutput != null) {
			debugOutput.text = scaling.ToString() + "x / " + maximumScaling.ToString() + "x -> " + currentWidth.ToString() + ", " + currentHeight.ToString() + " [" + SystemInfo.systemMemorySize.ToString() + " + " + SystemInfo.graphicsMemorySize.ToString() + " MB]";
		}
	}
	
	void OnPreRender()
	{
		if(camera != null) {
			originalViewport = camera.pixelRect;
			
			// The camera draws into the lower left currentWidth x currentHeight of the offscreen
			// texture; its original target is kept for OnRenderImage.
			if(dynamicRenderTarget != null) {
				originalRenderTarget = camera.targetTexture;
				
				camera.targetTexture = dynamicRenderTarget;
				camera.pixelRect = new Rect(0, 0, currentWidth, currentHeight);
			} else if(scaling < 1.0f) {
				camera.pixelRect = new Rect(0, 0, currentWidth, currentHeight);
			}
		}
	}
	
	void OnPostRender()
	{
		// With an offscreen texture the viewport is restored in OnRenderImage instead.
		if(camera != null && dynamicRenderTarget == null) {
			camera.pixelRect = originalViewport;
		}
	}
	
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// Passes the frame through unchanged before the offscreen copy below.
		Graphics.Blit(source, destination);
		
		if(camera != null) {
			// The original target is restored first so the copy below goes to it, or to the screen
			// when it is null.
			camera.targetTexture = originalRenderTarget;
			originalRenderTarget = null;
			
			camera.pixelRect = originalViewport;
			
			if(dynamicRenderTarget != null) {
				int targetWidth = camera.targetTexture ? camera.targetTexture.width : Screen.width;
				int targetHeight = camera.targetTexture ? camera.targetTexture.height : Screen.height;
				// The camera rendered only the lower left currentWidth x currentHeight of the
				// offscreen texture, so only that part is copied.
				Vector2 rendered = new Vector2((float)currentWidth / dynamicRenderTarget.width, (float)currentHeight / dynamicRenderTarget.height);
				
				// Differing sizes use the supersampling material with point sampling and its
				// texture scale set to the rendered fraction, for example 0.75 each way when
				// 2880x1620 of a 3840x2160 texture was drawn; otherwise a bilinear blit scales by
				// the same fraction.
				if(highQualityFiltering && (dynamicRenderTarget.width != targetWidth || dynamicRenderTarget.height != targetHeight)) {
					dynamicRenderTarget.filterMode = FilterMode.Point;
					superSamplingShader.mainTextureScale = rendered;
					
					Graphics.Blit(dynamicRenderTarget, camera.targetTexture, superSamplingShader);
				} else {
					dynamicRenderTarget.filterMode = FilterMode.Bilinear;
					
					Graphics.Blit(dynamicRenderTarget, camera.targetTexture, rendered, Vector2.zero);
				}
			}
		}
	}
}
