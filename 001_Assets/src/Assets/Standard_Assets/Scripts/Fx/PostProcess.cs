/*
 * Routes a camera's image through a material. The source camera renders into an off-screen
 * RenderTexture that is shown on renderObject, and renderCamera, which sees only the "Post
 * Process" layer, films that object. Start builds the texture and leaves everything in the
 * inactive state. Update then switches between the routed path and direct rendering whenever the
 * enabled field changes.
 */
using UnityEngine;

public class PostProcess : MonoBehaviour
{
    public Camera sourceCamera;
    public Camera renderCamera;

    public GameObject renderObject;

    public Material processMaterial;

    /// <summary>
    /// This field hides the component's own Behaviour.enabled, and it is the one the switching in
    /// Update reads.
    /// </summary>
    public bool enabled = true;
    private bool prevEnabled = true;

    public bool fullResolution = true;
    public int resolutionWidth = 512;
    public int resolutionHeight = 512;

    private RenderTexture renderTexture;

    private bool isInit;
    private int postLayerIndex;
    private int postInactiveLayerIndex;

    private RenderTexture sourceRenderTexture;
    private bool hasSourceRenderTexture;

    void Start()
    {
        postLayerIndex = LayerMask.NameToLayer("Post Process");
        postInactiveLayerIndex = LayerMask.NameToLayer("Post Process Inactive");
        // Setup runs only when all four references are assigned. Otherwise isInit stays false and
        // Update does nothing.
        if (sourceCamera != null & renderCamera != null & renderObject != null & processMaterial != null) {
            // Any texture the source camera already targeted is kept, so the processed image can
            // be written back there instead of to the screen.
            sourceRenderTexture = sourceCamera.targetTexture;
            hasSourceRenderTexture = sourceRenderTexture != null;
            float aspect = (float)Screen.width / (float)Screen.height;
            // Stretches the quad by the screen aspect so it fills the view, e.g. about 1.78 wide
            // at 1920x1080.
            renderObject.transform.localScale = new Vector3(1 * aspect, 1, 1);

            int rtW = resolutionWidth;
            int rtH = resolutionHeight;
            int renderingResolution = 0;
            if (DogFight.Data != null)
                renderingResolution = DogFight.Data.RenderingResolution;

            // 0 High Res
            // 1 Medium Res.
            // 2 Low Res

            if (fullResolution) {
                // RenderingResolution scales the texture from the screen size: at 1920x1080 it
                // gives 1920x1080 for 0, 1440x810 for 1 and 960x540 for 2. When fullResolution is
                // off, the fixed resolutionWidth and resolutionHeight are used.
                switch(renderingResolution) {
                    case 1:
					rtW = (int)(Screen.width*0.75f);
					rtH = (int)(Screen.height*0.75f);
                        break;
                    case 2:
					rtW = (int)(Screen.width * 0.5f);
					rtH = (int)(Screen.height * 0.5f);
                        break;
                    default:
                        rtW = Screen.width;
                        rtH = Screen.height;
                        break;
                }
            }
            renderTexture = new RenderTexture(rtW, rtH, 0);
            sourceCamera.targetTexture = renderTexture;
            renderObject.renderer.material = processMaterial;
            renderObject.renderer.material.mainTexture = renderTexture;
            renderObject.layer = postInactiveLayerIndex;

            RenderTexture.active = null;
            renderCamera.targetTexture = null;
            renderCamera.gameObject.SetActive(false);

            sourceCamera.targetTexture = null;

            // Forcing prevEnabled to differ makes the first Update apply the enable or disable
            // transition.
            prevEnabled = !enabled;
            isInit = true;
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (!isInit) {
            return;
        }
        if (enabled) {
            renderCamera.cullingMask = 1 << postLayerIndex;
            renderObject.layer = postLayerIndex;
            if (hasSourceRenderTexture) {
                renderCamera.targetTexture = sourceRenderTexture;
            } else {
                renderCamera.targetTexture = renderTexture;
            }
            // The source camera is retargeted only on a transition. On other frames only layers,
            // masks and the output target are set.
            if (enabled != prevEnabled) {
                sourceCamera.targetTexture = renderTexture;
                renderCamera.gameObject.SetActive(true);
                prevEnabled = enabled;
            }
        } else {
            renderObject.layer = postInactiveLayerIndex;
            renderCamera.cullingMask = 1 << postInactiveLayerIndex;
            RenderTexture.active = null;
            renderCamera.targetTexture = null;
            renderCamera.gameObject.SetActive(false);
            if (enabled != prevEnabled) {
                sourceCamera.targetTexture = null;
                prevEnabled = enabled;
            }
        }
    }
}
