/*
 * Runs the character customisation menu around a rotating preview driven by a DogController. Next
 * and Prev cycle the suit, jetpack or breed, depending on which button of the owning
 * _Menu_WithButtons is selected, and a text field edits the player name. Saved choices are loaded
 * into the preview on the first Update rather than in Start. Later frames spin the model and let a
 * touch drag on the render texture turn it. OnDoneClick copies the preview's indices and the name
 * into DogFight.Data, sends them through netClient.SetPlayerInfo, saves and goes back.
 */
using Pixel;
using UnityEngine;

public class _Menu_CharacterSetup : MonoBehaviour
{
    public GUITexture CharacterRenderTexture;
    public DogController CharacterController;
    
    /// <summary>
    /// (-1,-1) marks that no drag start point has been recorded.
    /// </summary>
    Vector2 touchDownPos = new Vector2(-1, -1);
    
    public _Menu_Button DoneButton;

    public GUIStyle playerNameInputStyle = new GUIStyle();
    public Rect playerNameInputRect = new Rect(0, 0, 0.5f, 0.1f);
    Rect playerNameInputDrawRect = new Rect();
        
    /// <summary>
    /// The Next and Prev handlers wrap the indices within these counts.
    /// </summary>
    int suitsCount = 8;
    int jetsCount = 3;
    int breedCount = 2;
    
    string playerName = string.Empty;
    
    int currSuitInd;
    int currJetInd;
    int currBreedInd;
    
    /// <summary>
    /// Identifies the touch that started on the preview; only moves and ends from that finger are
    /// used.
    /// </summary>
    int fingerId;
    
    bool isInit;

    void UpdateDrawRects()
    {
        float drawWidth = Screen.width * playerNameInputRect.width;
        float drawHeight = Screen.height * playerNameInputRect.height;

        float drawX = Screen.width * playerNameInputRect.x - drawWidth * 0.5f;
        float drawY = Screen.height * playerNameInputRect.y - drawHeight * 0.5f;

        playerNameInputDrawRect = new Rect(drawX, drawY, drawWidth, drawHeight);
    }
    
    /// <summary>
    /// The category comes from a substring of the selected button's name. Indices wrap forward; for
    /// example, suit 7 becomes 0 with 8 suits. After a jetpack change its "_Guns" child is hidden,
    /// and layer 9 is reapplied after any change.
    /// </summary>
    public void OnNextClick()
    {
        _Menu_WithButtons menu = GetComponent<_Menu_WithButtons>();
        
        if (menu.SelectedButton.name.Contains("Suit"))
        {
            currSuitInd++;
            if (currSuitInd == suitsCount)
                currSuitInd = 0;
            
            CharacterController.ChangeSuit(currSuitInd);
        }
        else if (menu.SelectedButton.name.Contains("Loadout"))
        {
            currJetInd++;
            if (currJetInd == jetsCount)
                currJetInd = 0;

            CharacterController.ChangeJetpack(currJetInd);
            
            GameObject guns = CharacterController._jetpack.gameObject.transform.FindChild("_Mesh").FindChild("_Guns").gameObject;
            guns.SetActiveRecursively(false);
        }
        else if (menu.SelectedButton.name.Contains("Breed"))
        {
            currBreedInd++;
            if (currBreedInd == breedCount)
                currBreedInd = 0;
            
            CharacterController.ChangeBreed(currBreedInd);
        }
        
        CharacterController.SetLayer(9);
    }
    
    /// <summary>
    /// Mirrors OnNextClick but wraps backwards, so breed 0 becomes 1 with 2 breeds.
    /// </summary>
    public void OnPrevClick()
    {
        _Menu_WithButtons menu = GetComponent<_Menu_WithButtons>();
        
        if (menu.SelectedButton.name.Contains("Suit"))
        {
            currSuitInd--;
            if (currSuitInd < 0)
                currSuitInd = suitsCount-1;
            
            CharacterController.ChangeSuit(currSuitInd);
        }
        else if (menu.SelectedButton.name.Contains("Loadout"))
        {
            currJetInd--;
            if (currJetInd < 0)
                currJetInd = jetsCount-1;

            CharacterController.ChangeJetpack(currJetInd);
            
            GameObject guns = CharacterController._jetpack.gameObject.transform.FindChild("_Mesh").FindChild("_Guns").gameObject;
            guns.SetActiveRecursively(false);
        }
        else if (menu.SelectedButton.name.Contains("Breed"))
        {
            currBreedInd--;
            if (currBreedInd < 0)
                currBreedInd = breedCount -1;
            
            CharacterController.ChangeBreed(currBreedInd);
        }

        CharacterController.SetLayer(9);
    }
    
    /// <summary>
    /// The jetpack is shown only while a "Loadout" button is selected; Start calls this once so the
    /// preview matches the initial selection.
    /// </summary>
    public void ButtonSelectionChanged()
    {
        _Menu_WithButtons menu = GetComponent<_Menu_WithButtons>();
        
        if (menu.SelectedButton.name.Contains("Loadout"))
        {
            CharacterController.JetpackVisible = true;

            GameObject guns = CharacterController._jetpack.gameObject.transform.FindChild("_Mesh").FindChild("_Guns").gameObject;
            guns.SetActiveRecursively(false);
        }
        else
        {
            CharacterController.JetpackVisible = false;
        }
    }
    
    public void OnDoneClick()
    {        
        // The values are read back from the controller rather than from the local counters, so
        // whatever it actually applied is what gets saved.
        DogFight.Data.DogBreedIndex = CharacterController.BreedIndex;
        DogFight.Data.DogJetpackIndex = CharacterController.JetpackIndex;
        DogFight.Data.DogSuitIndex = CharacterController.SuitIndex;
        
        DogFight.Data.PlayerName = playerName;
        
        if (DogFight.Data.PlayerName == null)
            DogFight.Data.PlayerName = string.Empty;
        
        DogFight.netClient.SetPlayerInfo(DogFight.Data.PlayerName, DogFight.Data.DogBreedIndex, DogFight.Data.DogJetpackIndex, DogFight.Data.DogSuitIndex);
        
        DogFight.Current.DoSaveData();
        
        _Menu.MenuManager.GoBack();
    }
    
    void OnGUI()
    {   
        playerName = GUI.TextField(playerNameInputDrawRect, playerName, 32, playerNameInputStyle);
    }
    
    // Use this for initialization
    void Start ()
    {
        // Entering this menu from a running level tears that level down and turns the menu camera
        // back on.
        if (Level.CurrentLevel != null)
        {
            Level.CurrentLevel.Release();
            Destroy(Level.CurrentLevel.gameObject);
            Level.CurrentLevel = null;
            _Menu.MenuManager.MenuCamera.active = true;
        }

        UpdateDrawRects();
        
        ButtonSelectionChanged();
        
        CharacterController.SetLayer(9);
    
    }
    
    // Update is called once per frame
    void Update ()
    {
        // The first Update applies DogFight.Data. Setting curJetInd and curBreedIndex to -1 first
        // makes the controller's current index differ from any valid one before ChangeJetpack and
        // ChangeBreed are called.
        if (!isInit)
        {            
            isInit = true;
            
            if (DogFight.Data != null)
            {
                CharacterController.ChangeSuit(DogFight.Data.DogSuitIndex);
                
                currSuitInd = DogFight.Data.DogSuitIndex;
                currJetInd = DogFight.Data.DogJetpackIndex;
                currBreedInd = DogFight.Data.DogBreedIndex;
                
                CharacterController.curJetInd = -1;
                CharacterController.ChangeJetpack(DogFight.Data.DogJetpackIndex);
                
                CharacterController.curBreedIndex = -1;
                CharacterController.ChangeBreed(DogFight.Data.DogBreedIndex);
                
                CharacterController.JetpackVisible = false;
                
                // The "Head" object is activated and its renderer enabled, so the preview always
                // shows the head.
                SkinnedMeshRenderer smr = CharacterController.dogObject.transform.FindChild("Head").gameObject.GetComponent<SkinnedMeshRenderer>();
                smr.gameObject.SetActiveRecursively(true);
                smr.renderer.enabled = true;
                smr.active = true;
                
                playerName = DogFight.Data.PlayerName;
                            
                if (playerName == null)
                    playerName = string.Empty;
            }
        }
        else
        {
            // After the first frame the model spins at 10 degrees per second.
            CharacterController.rigidbody.transform.Rotate(0, Time.deltaTime * 10.0f, 0);
        }
        
        CharacterController.SetLayer(9);
        
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {   
                    if (CharacterRenderTexture.HitTest(touch.position))
                    {
                        touchDownPos = new Vector2(touch.position.x, touch.position.y);
                        fingerId = touch.fingerId;
                    }
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    if (touch.fingerId == fingerId)
                    {
                        if (CharacterRenderTexture.HitTest(touch.position))
                        {
                            // A move from the tracked finger with no recorded start only records
                            // the start, so the first step does not jump.
                            if (touchDownPos.x == -1 && touchDownPos.y == -1)
                            {
                                touchDownPos = new Vector2(touch.position.x, touch.position.y);
                                
                                continue;
                            }
                                
                            Vector2 touchPos = new Vector2(touch.position.x, touch.position.y);
                            Vector2 delta = touchPos - touchDownPos;
                            
                            // The pixel drag is scaled by 30 times the frame time. For example, a
                            // 20 px drag at 1/60 s turns the model by -10 degrees about y.
                            delta = Time.deltaTime * delta * 30;
                            
                            touchDownPos = new Vector2(touch.position.x, touch.position.y);

                            CharacterController.rigidbody.transform.Rotate(0, -delta.x, 0);
                        }
                    }
                }
                else if (touch.phase == TouchPhase.Ended)
                {                
                    if (touch.fingerId == fingerId)
                    {
                        // A double tap that ends on the tracked finger resets the model's
                        // rotation.
                        if (touch.tapCount > 1)
                        {
                            CharacterController.rigidbody.transform.localEulerAngles = new Vector3();
                        }
                    }
                }
            }
        }
        
        // Done stays disabled while the name field is empty.
        DoneButton.IsEnabled = playerName.Length > 0;
        
        if (DogFight.IsWindows)
        {
            UpdateDrawRects();
        }
    }
}
