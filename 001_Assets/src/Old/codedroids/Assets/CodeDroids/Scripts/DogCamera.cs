/*
 * Builds a follow camera for one dog each frame. Start detaches the camera, sets ambient light and
 * draw distance, and registers this component on the DogController. Update places the camera at
 * cameraPositionAdjust plus any extra distance, expressed in the dog's rotation. It then orbits
 * that offset by a timed rotation started through DoCameraRot and by the controller's guiLook
 * angles, and points the camera at cameraTargetAdjust. Release hands the view back to the menu
 * camera and destroys this camera's object.
 */
using UnityEngine;

public class DogCamera : MonoBehaviour
{
    public Color AmbientLight = new Color(141/255.0f, 152/ 255.0f, 177/255.0f);
    public DogController dogController;

    public Camera dogCamera;

    public Vector3 cameraPositionAdjust;
    public Vector3 cameraTargetAdjust;

    internal bool inRoll;

    Vector3 camCurPos = new Vector3();

    /// <summary>
    /// Time.time when the running DoCameraRot began; Update measures elapsed time from here.
    /// </summary>
    internal float camRotStartTime;
    internal float camRotDuration = 1.0f;

    private bool inCamRot;
    internal float camRotAngle;
    internal float camRotPrevAngle;
    private bool camRotUpAxis = true;

    private float camRotAngleDiff;
    private float curCamRotAngle;
    private float curCamDist;
    private float camAddDist;
    private float camDistDiff;
    private float prevCamDist;

    /// <summary>
    /// Does nothing unless the menu manager and its camera both exist; otherwise the dog camera is
    /// left in place.
    /// </summary>
    public void Release()
    {
        if (_Menu.MenuManager != null && _Menu.MenuManager.MenuCamera != null)
        {
            _Menu.MenuManager.MenuCamera.gameObject.SetActiveRecursively(true);
            _Menu.MenuManager.MenuCamera.enabled = true;
            
            Component flareLayer = dogCamera.GetComponent("FlareLayer");
            DestroyObject(flareLayer);
            
            GUILayer guiLayer = dogCamera.GetComponent<GUILayer>();
            DestroyObject(guiLayer);
            
            DestroyObject(dogCamera.gameObject);
        }
        
    }

    /// <summary>
    /// Only records start and end values; Update does the interpolation. The angle starts from the
    /// previous target angle and the distance from the current distance. Both move linearly to the
    /// new values over duration seconds.
    /// </summary>
    public void DoCameraRot(bool axisUp, float angle, float duration, float addDist)
    {
        camRotPrevAngle = camRotAngle;
        prevCamDist = curCamDist;
        camRotStartTime = Time.time;
        camRotDuration = duration;
        camRotAngle = angle;
        camRotUpAxis = axisUp;
        camAddDist = addDist;
        inCamRot = true;
        camRotAngleDiff = angle - camRotPrevAngle;
        camDistDiff = addDist - prevCamDist;

    }



    void OnGUI()
    {
        
    }

    void Start()
    {
        // Detached so that moving the dog's hierarchy does not also move the camera; Update places
        // it in world space every frame.
        this.dogCamera.transform.parent = null;

        this.dogCamera.name = "Dog_Camera_Current";
        
        RenderSettings.ambientLight = this.AmbientLight;
        
        dogController.dogCamera = this;

        dogCamera.farClipPlane = DogFight.Data.QualityDrawDistance;
    }

    private Vector2 wantedLookAngles = new Vector2();
    internal Vector2 currentLookAngles = new Vector2();

    internal Quaternion camLookRot = new Quaternion();

    void Update()
    {
       

        Vector3 camLocalPos = cameraPositionAdjust;

        wantedLookAngles = dogController.guiLook;

        // Look input follows guiLook through Misc.TensionValue, which is given bounds of -1 and 1.
        currentLookAngles = Misc.TensionValue(currentLookAngles, wantedLookAngles, -1, 1, 2, Time.deltaTime);

        
        if (inCamRot)
        {
            float passedTime = Time.time - camRotStartTime;

            // When time runs out, the final values are snapped in and the rotation stops, so
            // rounding cannot leave a small remainder.
            if (passedTime > camRotDuration)
            {
                curCamRotAngle = camRotAngle;
                curCamDist = camAddDist;
                inCamRot = false;
            }else
            {
                // Example: from 0 to 90 degrees over 2 s, 0.5 s in gives rotFactor 0.25 and an
                // angle of 22.5.
                float rotFactor = passedTime/camRotDuration;
                curCamRotAngle = camRotPrevAngle + camRotAngleDiff * rotFactor;
                curCamDist = prevCamDist + camDistDiff * rotFactor;

                
            }
        }

        // The extra distance is added along the offset's local z before it is rotated into the
        // dog's frame.
        camLocalPos.z += curCamDist;
        camCurPos = dogController.dogObject.transform.rotation*camLocalPos;

        Quaternion camRot;


        if (camRotUpAxis)
        {
            // The axis comes from the dog's current up or right, so the orbit turns with the dog.
            camRot = Quaternion.AngleAxis(curCamRotAngle, dogController.dogObject.transform.up);
        }else
        {
            camRot = Quaternion.AngleAxis(curCamRotAngle, dogController.dogObject.transform.right);   
        }

        // A look value of 1 turns the view by 60 degrees: y pitches and x yaws.
        camLookRot = Quaternion.Euler(currentLookAngles.y * 60, currentLookAngles.x * 60, 0);
        

        // The look rotation is applied to the offset first and the timed rotation second.
        camCurPos = camRot*camLookRot*camCurPos;

        Vector3 camTargetPos = dogController.dogObject.transform.position + camCurPos;

        dogCamera.transform.position = camTargetPos;
        Vector3 camTargLocalPos = dogController.dogObject.transform.rotation * cameraTargetAdjust;
        Vector3 camLookAt = dogController.dogObject.transform.position + camTargLocalPos;
        dogCamera.transform.LookAt(camLookAt, dogController.dogObject.transform.up);

        // A level refraction camera, when present, is given the same position and aim so the two
        // views line up.
        if (Level.CurrentLevel.hasRefractionCamera)
        {
            Level.CurrentLevel.levelRefractionCamera.transform.position = dogCamera.transform.position;
            Level.CurrentLevel.levelRefractionCamera.transform.LookAt(camLookAt, dogController.dogObject.transform.up);
        }
    }

    
}
