/*
 * Builds, lays out and fades a tutorial tooltip made of tk2d sprites and text meshes: a sliced box
 * with outline and fill, an arrow, and an optional header, icon and continue button. Awake finds
 * the child parts by name and prepares the in and out animation clips. Setup or SetupBody fill the
 * text, and ReAlign sizes the box from the measured text bounds and places each part around the
 * arrow for the chosen align. Show parks the object far away until two layout passes have run,
 * then moves it back and plays the in clip. Hide plays the out clip and deactivates the object
 * when it ends, while Update copies animAlpha into alpha so the parts fade together.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

/// <summary>
/// Awake and Update also run in the editor, so Start and DoAlign guard their play-time steps with
/// the isEditor/isPlaying test.
/// </summary>
[ExecuteInEditMode]
public class TutorialToolip : MonoBehaviour
{
    public delegate void TooltipEvent();
    /// <summary>
    /// Raised with no arguments by HandleContinue when the continue button is pressed.
    /// </summary>
    public event TooltipEvent EventClose;

    /// <summary>
    /// Fallback texts that Setup shows when it gets no copy ID.
    /// </summary>
    public string header;
    public string body;

    public bool padButton;
    public bool hasSound;

    /// <summary>
    /// Passed to the body text mesh as its wrap width by Setup and SetupBody.
    /// </summary>
    public int wordWrap = 210;
    /// <summary>
    /// Adds 4 units to the box height in DoAlign.
    /// </summary>
    public bool extraHeight = true;

    /// <summary>
    /// Inner margin of the box, and also the gap between icon, text and button.
    /// </summary>
    public float padding = 14;
    /// <summary>
    /// Arrow offset from left, gets aligned to 0-1, (-0.5 - 0.5) when in centre
    /// </summary>
    public float arrowOffset;

    /// <summary>
    /// Clamped to 0-1 and copied into alpha on every Update while an Animation component is held.
    /// </summary>
    public float animAlpha;

    public bool hasHeader = true;
    public bool hasIcon = true;
    public bool hasButton = true;

    public enum Align
    {
        Top    = 0,
        Bottom = 1,
        Left   = 2,
        Right  = 3,
        Centre = 4
    }
    /// <summary>
    /// Picks which Align method DoAlign calls; Centre also hides both arrow sprites.
    /// </summary>
    public Align align = Align.Bottom;

    //region Components ---------------------------------------------------------
    private tk2dTextMesh _textHeader;
    private tk2dTextMesh _textBody;

    private tk2dSlicedSprite _spriteOutline;
    private tk2dSlicedSprite _spriteFill;
    public  tk2dSlicedSprite spriteFill{ get{ return _spriteFill; } }

    private tk2dSprite _spriteArrowOutline;
    private tk2dSprite _spriteArrowFill;
    private tk2dSprite _spriteIcon;

    private tk2dButton _buttonContinue;
    private tk2dSprite _buttonSprite;
    private ParticleSystem _particlesButton;

    /// <summary>
    /// Either the first child of the fill sprite or, at play time, a prefab parented under the
    /// arrow fill; each arrow-based Align method moves it.
    /// </summary>
    private Transform _depthMask;

    //endregion ---------------------------------------------------------
    private float _alpha;
    private Animation _anim;
    /// <summary>
    /// Position the tooltip returns to; kept while Show has it parked off screen.
    /// </summary>
    private Vector3 _showPosition;

    /// <summary>
    /// Each FindChild name must exist as a direct child, or the GetComponent call fails here.
    /// </summary>
    protected void Awake()
    {
        _spriteOutline = transform.FindChild("SpriteFrameOutline").GetComponent<tk2dSlicedSprite>();
        _spriteFill = transform.FindChild("SpriteFrameFill").GetComponent<tk2dSlicedSprite>();
        _spriteArrowOutline = transform.FindChild("SpriteArrowOutline").GetComponent<tk2dSprite>();
        _spriteArrowFill = transform.FindChild("SpriteArrowFill").GetComponent<tk2dSprite>();
        _spriteIcon = transform.FindChild("SpriteIcon").GetComponent<tk2dSprite>();

        _textHeader = transform.FindChild("TextHeader").GetComponent<tk2dTextMesh>();
        _textBody = transform.FindChild("TextBody").GetComponent<tk2dTextMesh>();

        _particlesButton = transform.FindChild("ParticleButtonPulse").particleSystem;

        _buttonContinue = transform.FindChild("ButtonContinue").GetComponent<tk2dButton>();
        _buttonSprite = _buttonContinue.GetComponent<tk2dSprite>();
        _buttonContinue.ButtonPressedEvent += HandleContinue;

        // Starts at 1, so the alpha setter skips a first assignment of 1 and pushes nothing to the
        // parts.
        _alpha = 1;

        _anim = animation;
        AddAnimation();
    }

    protected void Start()
    {
        // A mask already under the fill sprite is reused instead of instantiating another.
        _depthMask = _spriteFill.transform.childCount > 0 ? _spriteFill.transform.GetChild(0) : null;
        if(_depthMask == null)
        {
            // In the editor outside play mode no prefab is made, so _depthMask stays null and the
            // Align methods skip it.
            if(!Application.isEditor || Application.isPlaying)
            {
                _depthMask = UtilsGeneric.InstantiateResource("Prefabs/Game/Display/PrefabDepthMaskLine");
                _depthMask.parent = _spriteArrowFill.transform;
                _depthMask.transform.localPosition = new Vector3(0, 0, 1.5f);
            }
        }
    }

    /// <summary>
    /// Creates an Animation component only when the object has none, loading the two clips under
    /// the names that RoutineShow and Hide play.
    /// </summary>
    private void AddAnimation()
    {
        //add animations manually for resources
        if(_anim == null)
        {
            _anim = gameObject.AddComponent<Animation>();

            _anim.AddClip(Resources.Load<AnimationClip>("Animations/AnimTooltipIn"), "AnimTooltipIn");
            _anim.AddClip(Resources.Load<AnimationClip>("Animations/AnimTooltipOut"), "AnimTooltipOut");
        }

        // Clips then run only when Show or Hide call Play.
        _anim.playAutomatically = false;
    }

    protected void Update()
    {
        if(_anim != null)
        {
            alpha = Mathf.Clamp01(animAlpha);
        }
    }

    public float alpha
    {
        get { return _alpha; }
        // Returns early when the value is unchanged, so the per-frame Update copy costs nothing
        // while animAlpha holds steady.
        set
        {
            if(_alpha == value)
                return;

            _alpha = value;

            _textBody.color = _textBody.color.SetAlpha(_alpha);
            _textHeader.color = _textHeader.color.SetAlpha(_alpha);

            _buttonSprite.color = _buttonSprite.color.SetAlpha(_alpha);
            _spriteIcon.color = _spriteIcon.color.SetAlpha(_alpha);

            // The text meshes need Commit for the new colour to show; the sprites take it from the
            // colour assignment.
            _textHeader.Commit();
            _textBody.Commit();

            _spriteOutline.color = _spriteOutline.color.SetAlpha(_alpha);
            _spriteArrowOutline.color = _spriteArrowOutline.color.SetAlpha(_alpha);
            _spriteFill.color = _spriteFill.color.SetAlpha(_alpha);
            _spriteArrowFill.color = _spriteArrowFill.color.SetAlpha(_alpha);
        }
    }

    /// <summary>
    /// An empty or null ID falls back to the header or body field; for example, Setup(null, id)
    /// keeps the header field and loads only the body from CopyController. Ends with ReAlign, so
    /// the box fits the new text.
    /// </summary>
    public void Setup(string headerID = null, string bodyID = null)
    {
        //make sure awake has been done before if opened from other source
        if(_spriteIcon == null)
            Awake();

        _textHeader.gameObject.SetActive(hasHeader);
        _spriteIcon.gameObject.SetActive(hasIcon);

        _textHeader.text = string.IsNullOrEmpty(headerID) ? header : CopyController.GetCopy(headerID);
        _textBody.text = string.IsNullOrEmpty(bodyID) ? body : CopyController.GetCopy(bodyID);
        _textBody.wordWrapWidth = wordWrap;
        _textHeader.Commit();
        _textBody.Commit();

        ReAlign();
    }

    /// <summary>
    /// Sets the body text directly and leaves the header text as it is. It does not realign, so the
    /// box keeps its old size until ReAlign or Show runs.
    /// </summary>
    public void SetupBody(string bodyCopy)
    {
        //make sure awake has been done before if opened from other source
        if(_spriteIcon == null)
            Awake();

        _textHeader.gameObject.SetActive(hasHeader);
        _spriteIcon.gameObject.SetActive(hasIcon);

        _textBody.text = bodyCopy;
        _textBody.wordWrapWidth = wordWrap;
        _textHeader.Commit();
        _textBody.Commit();
    }

    /// <summary>
    /// Coroutines can only start on an active object, so an inactive one is laid out at once. An
    /// active one waits for RoutineAlign's deferred passes.
    /// </summary>
    public void ReAlign()
    {
        if(gameObject.activeInHierarchy)
        {
            // Stopping first keeps two runs from overlapping when ReAlign is called again before
            // the last one ends.
            StopCoroutine("RoutineAlign");
            StartCoroutine("RoutineAlign");
        }
        else
        {
            DoAlign();
        }
    }

    /// <summary>
    /// Runs DoAlign one frame later and again one frame after that. AlignBits reads bounds of parts
    /// moved in the same pass, so a layout change settles only on the second pass.
    /// </summary>
    IEnumerator RoutineAlign()
    {
        yield return null;
        DoAlign();
        yield return null;
        DoAlign();
    }

    private void DoAlign()
    {
        // With a button there are three padding gaps across the box (left, between text and
        // button, right); without it there are two.
        float buttonWidth = hasButton ? _buttonContinue.renderer.bounds.size.x : 0; //add pad for button
        int buttonPad = hasButton ? 3 : 2; //pads
        float iconWidth = _spriteIcon.renderer.bounds.size.x;
        // Example with body 180, button 40, padding 14 and icon 30: 180 + 40 + 42 = 262, then the
        // icon adds 30 + 14 = 306.
        float boxWidth = (_textBody.renderer.bounds.size.x + buttonWidth + padding * buttonPad);
        float iconOffset = hasIcon ? iconWidth + padding : 0;
        boxWidth += iconOffset;
        // Example: header 20 + 6 gap + body 50 + 4 extra + 28 padding gives a height of 108.
        float boxHeight = ((hasHeader ? _textHeader.renderer.bounds.size.y + 6 : 0) + _textBody.renderer.bounds.size.y + (extraHeight ? 4 : 0) + padding * 2);

        _spriteArrowFill.gameObject.SetActive(align != Align.Centre);
        _spriteArrowOutline.gameObject.SetActive(align != Align.Centre);

        switch(align)
        {
            case Align.Bottom:
                AlignBottom(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset);
                break;
            case Align.Top:
                AlignTop(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset);
                break;
            case Align.Left:
                AlignLeft(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset);
                break;
            case Align.Right:
                AlignRight(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset);
                break;
            case Align.Centre:
                AlignCentre(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset);
                break;
        }

        // Play time only: the button's view camera is the camera on the MainCamera-tagged object,
        // else GameDisplay's front GUI camera.
        if(!Application.isEditor || Application.isPlaying)
        {
            GameDisplay display = GameObject.FindObjectOfType<GameDisplay>();
            GameObject cameraObj = GameObject.FindGameObjectWithTag("MainCamera");
            _buttonContinue.viewCamera = cameraObj != null ? cameraObj.camera : display.cameraGameGUIFront;
        }
    }

    #region SHOW_HIDE =======================================================
    /// <summary>
    /// Parks the tooltip at (1000000, 1000000) while it is laid out. If it is already parked,
    /// because an earlier Show has not finished, the stored position is reused instead of the
    /// parking point.
    /// </summary>
    public void Show(bool force = false, float delay = 0)
    {
        Vector3 lp = transform.localPosition == new Vector3(1000000, 1000000, 0) ? _showPosition : transform.localPosition;
        _showPosition = lp;
        transform.localPosition = new Vector3(1000000, 1000000, 0);
        transform.localScale = Vector3.one;

        // Cancels the deactivation of a Hide still in progress so it cannot switch off the newly
        // shown tooltip.
        CancelInvoke("OnHideComplete");
        // Activated before StartCoroutine, which needs an active object.
        gameObject.SetActive(true);

        StartCoroutine(RoutineShow(lp, delay));

    }

    IEnumerator RoutineShow(Vector3 lp, float delay = 0)
    {
        if(delay > 0)
            yield return new WaitForSeconds(delay);

        // Waits for both layout passes before the tooltip moves back into place.
        yield return StartCoroutine(RoutineAlign());
        transform.localPosition = lp;

        _anim.Play("AnimTooltipIn");

        if(hasSound)
        {
            MenuAudio.instance.PlayPrompt();
        }
    }

    public void Hide()
    {
        _anim.Play("AnimTooltipOut");
        // The object is switched off once the out clip's full length has passed.
        Invoke("OnHideComplete", _anim.GetClip("AnimTooltipOut").length);
    }

    private void OnHideComplete()
    {
        gameObject.SetActive(false);
    }
    #endregion ==========================================================

    /// <summary>
    /// Arrow unflipped with its centre half an arrow below the origin, and the box anchored by its
    /// top edge below it. Example with an arrow 16 tall: the arrow sits at y -8 and the box top at
    /// floor(-16) + 2 = -14, overlapping the arrow by 2. The box shifts sideways by boxWidth ×
    /// arrowOffset.
    /// </summary>
    private void AlignBottom(float boxWidth, float boxHeight, float iconWidth, float buttonWidth, float iconOffset)
    {
        float arrowHeightHalf = _spriteArrowOutline.renderer.bounds.size.y * 0.5f;
        _spriteArrowOutline.scale = new Vector3(1, 1, 1);
        _spriteArrowFill.scale = new Vector3(1, 1, 1);
        _spriteArrowOutline.transform.localEulerAngles = new Vector3(0, 0, 0);
        _spriteArrowFill.transform.localEulerAngles = new Vector3(0, 0, 0);

        if(_depthMask != null)
        {
            _depthMask.localPosition = new Vector3(0, -arrowHeightHalf, 1.5f);
        }

        //set up sprites
        Vector2 dims = new Vector2(Mathf.RoundToInt(boxWidth), Mathf.RoundToInt(boxHeight));
        _spriteFill.dimensions = dims;
        _spriteOutline.dimensions = dims;
        _spriteFill.anchor = tk2dBaseSprite.Anchor.UpperCenter;
        _spriteOutline.anchor = tk2dBaseSprite.Anchor.UpperCenter;

        _spriteFill.Build();
        _spriteOutline.Build();

        Vector3 arrowPos = UtilsGeneric.SnapToPixel(new Vector3(0, -arrowHeightHalf, 0));
        // Depth order: fill box at 0, box outline -1, arrow fill -2, arrow outline -3.
        _spriteArrowFill.transform.localPosition = arrowPos.SetZ(-2);
        _spriteArrowOutline.transform.localPosition = arrowPos.SetZ(-3);

        Vector3 boxPos = UtilsGeneric.SnapToPixel(new Vector3(boxWidth * arrowOffset, Mathf.Floor(arrowPos.y - arrowHeightHalf) + 2, 0));

        _spriteFill.transform.localPosition = boxPos;
        _spriteOutline.transform.localPosition = boxPos.SetZ(-1);

        // Left edge of the content, one padding inside the box: with boxWidth 306, arrowOffset 0
        // and padding 14, ox = 0 - 139 = -139.
        float ox = boxWidth * arrowOffset - (boxWidth - padding * 2) * 0.5f;
        float oy = 0;

        AlignBits(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset, ox, oy);
    }

    #region OTHER_ALIGNS ===============================================================
    /// <summary>
    /// Mirror of AlignBottom: the arrow is flipped by a y scale of -1 and the box is anchored by
    /// its bottom edge, 2 units into the arrow, above the origin.
    /// </summary>
    private void AlignTop(float boxWidth, float boxHeight, float iconWidth, float buttonWidth, float iconOffset)
    {
        float arrowHeightHalf = _spriteArrowOutline.renderer.bounds.size.y * 0.5f;
        _spriteArrowOutline.scale = new Vector3(1, -1, 1);
        _spriteArrowFill.scale = new Vector3(1, -1, 1);
        _spriteArrowOutline.transform.localEulerAngles = new Vector3(0, 0, 0);
        _spriteArrowFill.transform.localEulerAngles = new Vector3(0, 0, 0);
        if(_depthMask != null)
        {
            _depthMask.localPosition = new Vector3(0, arrowHeightHalf, 1.5f);
        }

        //set up sprites
        Vector2 dims = new Vector2(Mathf.RoundToInt(boxWidth), Mathf.RoundToInt(boxHeight));
        _spriteFill.dimensions = dims;
        _spriteOutline.dimensions = dims;
        _spriteFill.anchor = tk2dBaseSprite.Anchor.LowerCenter;
        _spriteOutline.anchor = tk2dBaseSprite.Anchor.LowerCenter;

        _spriteFill.Build();
        _spriteOutline.Build();

        Vector3 arrowPos = UtilsGeneric.SnapToPixel(new Vector3(0, arrowHeightHalf, 0));
        _spriteArrowFill.transform.localPosition = arrowPos.SetZ(-2);
        _spriteArrowOutline.transform.localPosition = arrowPos.SetZ(-3);

        Vector3 boxPos = UtilsGeneric.SnapToPixel(new Vector3(boxWidth * arrowOffset, Mathf.Floor(arrowPos.y + arrowHeightHalf) - 2, 0));

        _spriteFill.transform.localPosition = boxPos;
        _spriteOutline.transform.localPosition = boxPos.SetZ(-1);

        float ox = boxWidth * arrowOffset - (boxWidth - padding * 2) * 0.5f;
        float oy = 0;

        AlignBits(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset, ox, oy);
    }

    /// <summary>
    /// Arrow turned -90 degrees and the box anchored by its middle right edge, left of the arrow
    /// and overlapping it by 2. The box moves vertically by boxHeight × arrowOffset, and the
    /// content starts at -boxWidth.
    /// </summary>
    private void AlignLeft(float boxWidth, float boxHeight, float iconWidth, float buttonWidth, float iconOffset)
    {
        float arrowHeightHalf = _spriteArrowOutline.renderer.bounds.size.x * 0.5f;
        _spriteArrowOutline.scale = new Vector3(1, 1, 1);
        _spriteArrowFill.scale = new Vector3(1, 1, 1);
        _spriteArrowOutline.transform.localEulerAngles = new Vector3(0, 0, -90);
        _spriteArrowFill.transform.localEulerAngles = new Vector3(0, 0, -90);

        if(_depthMask != null)
        {
            _depthMask.localPosition = new Vector3(0, -arrowHeightHalf, 1.5f);
        }

        if(_depthMask != null)
            _depthMask.localEulerAngles = Vector3.zero;

        //set up sprites
        Vector2 dims = new Vector2(Mathf.RoundToInt(boxWidth), Mathf.RoundToInt(boxHeight));
        _spriteFill.dimensions = dims;
        _spriteOutline.dimensions = dims;
        _spriteFill.anchor = tk2dBaseSprite.Anchor.MiddleRight;
        _spriteOutline.anchor = tk2dBaseSprite.Anchor.MiddleRight;

        _spriteFill.Build();
        _spriteOutline.Build();

        Vector3 arrowPos = UtilsGeneric.SnapToPixel(new Vector3(-arrowHeightHalf, 0, 0));
        _spriteArrowFill.transform.localPosition = arrowPos.SetZ(-2);
        _spriteArrowOutline.transform.localPosition = arrowPos.SetZ(-3);

        Vector3 boxPos = UtilsGeneric.SnapToPixel(new Vector3(arrowPos.x - arrowHeightHalf + 2, boxHeight * arrowOffset, 0));

        // Fill is placed at z 1 here, not 0 as in the top and bottom layouts.
        _spriteFill.transform.localPosition = boxPos.SetZ(1);
        _spriteOutline.transform.localPosition = boxPos.SetZ(-1);

        float ox = -boxWidth;
        float oy = 0;

        AlignBits(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset, ox, oy);
    }

    /// <summary>
    /// Arrow turned 90 degrees and the box anchored by its middle left edge, right of the arrow.
    /// The content starts one padding inside the box's left edge.
    /// </summary>
    private void AlignRight(float boxWidth, float boxHeight, float iconWidth, float buttonWidth, float iconOffset)
    {
        float arrowHeightHalf = _spriteArrowOutline.renderer.bounds.size.x * 0.5f;
        _spriteArrowOutline.scale = new Vector3(1, 1, 1);
        _spriteArrowFill.scale = new Vector3(1, 1, 1);
        _spriteArrowOutline.transform.localEulerAngles = new Vector3(0, 0, 90);
        _spriteArrowFill.transform.localEulerAngles = new Vector3(0, 0, 90);

        if(_depthMask != null)
        {
            _depthMask.localPosition = new Vector3(0, arrowHeightHalf, 1.5f);
        }

        if(_depthMask != null)
            _depthMask.localEulerAngles = Vector3.zero;

        //set up sprites
        Vector2 dims = new Vector2(Mathf.RoundToInt(boxWidth), Mathf.RoundToInt(boxHeight));
        _spriteFill.dimensions = dims;
        _spriteOutline.dimensions = dims;
        _spriteFill.anchor = tk2dBaseSprite.Anchor.MiddleLeft;
        _spriteOutline.anchor = tk2dBaseSprite.Anchor.MiddleLeft;

        _spriteFill.Build();
        _spriteOutline.Build();

        Vector3 arrowPos = UtilsGeneric.SnapToPixel(new Vector3(arrowHeightHalf, 0, 0));
        _spriteArrowFill.transform.localPosition = arrowPos.SetZ(-2);
        _spriteArrowOutline.transform.localPosition = arrowPos.SetZ(-3);

        Vector3 boxPos = UtilsGeneric.SnapToPixel(new Vector3(arrowPos.x + arrowHeightHalf - 2, boxHeight * arrowOffset, 0));

        _spriteFill.transform.localPosition = boxPos.SetZ(1);
        _spriteOutline.transform.localPosition = boxPos.SetZ(-1);

        float ox = boxPos.x + padding;
        float oy = 0;

        AlignBits(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset, ox, oy);
    }

    /// <summary>
    /// No arrow: the box is centred on the origin, and the depth mask is not moved.
    /// </summary>
    private void AlignCentre(float boxWidth, float boxHeight, float iconWidth, float buttonWidth, float iconOffset)
    {
        //set up sprites
        Vector2 dims = new Vector2(Mathf.RoundToInt(boxWidth), Mathf.RoundToInt(boxHeight));
        _spriteFill.dimensions = dims;
        _spriteOutline.dimensions = dims;
        _spriteFill.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
        _spriteOutline.anchor = tk2dBaseSprite.Anchor.MiddleCenter;

        _spriteFill.Build();
        _spriteOutline.Build();

        Vector3 pos = UtilsGeneric.SnapToPixel(new Vector3(0, 0, 0));

        _spriteFill.transform.localPosition = pos;
        _spriteOutline.transform.localPosition = pos.SetZ(-1);

        float ox = boxWidth * arrowOffset - (boxWidth - padding * 2) * 0.5f;
        float oy = 0;

        AlignBits(boxWidth, boxHeight, iconWidth, buttonWidth, iconOffset, ox, oy);
    }
    #endregion =========================================================================

    /// <summary>
    /// Aligns the alignments.
    /// </summary>
    private void AlignBits(float boxWidth, float boxHeight, float iconWidth, float buttonWidth, float iconOffset, float ox, float oy)
    {
        // Top of the fill box, taken from its world bounds and converted into this object's local
        // space.
        Bounds bounds = _spriteFill.renderer.bounds;
        float top = transform.InverseTransformPoint(bounds.max).y;
        float headerHeight = hasHeader ? _textHeader.renderer.bounds.size.y : 0;
        // Text begins after the icon's width plus one padding when an icon is shown.
        float textOffset = ox + iconOffset;

        //set positions
        float buttonOffset = transform.InverseTransformPoint(_textBody.renderer.bounds.max).x + (padButton ? padding : 0);

        _textHeader.transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(textOffset, top - padding, -1));
        // The body sits below the header by the header's height plus the same 6-unit gap DoAlign
        // counted.
        _textBody.transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(textOffset, top - padding - headerHeight - (hasHeader ? 6 : 0), -1));

        // The icon and the button are centred vertically in the box.
        _spriteIcon.transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(ox + iconWidth * 0.5f, top - boxHeight * 0.5f, -1));

        if(hasButton)
        {
            _buttonContinue.gameObject.SetActive(true);
            _particlesButton.gameObject.SetActive(true);
            // The button's centre lies one padding plus half its width past the text edge; its
            // particles go just behind it at z -2.5.
            _buttonContinue.transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(buttonOffset + buttonWidth * 0.5f + padding, top - boxHeight * 0.5f, -3));
            _particlesButton.transform.localPosition = _buttonContinue.transform.localPosition.SetZ(-2.5f);
        }
        else
        {
            _buttonContinue.gameObject.SetActive(false);
            _particlesButton.gameObject.SetActive(false);
        }

        //set colliders
        if(_spriteFill.collider != null)
        {
            BoxCollider bc = _spriteFill.collider as BoxCollider;
            // The collider matches the fill's dimensions, and its centre is set from the
            // world-space offset between the bounds centre and the fill position.
            bc.size = new Vector3(_spriteFill.dimensions.x, _spriteFill.dimensions.y, 0);
            // ping pong the center cause scale is keeping things crazy
            bc.center = bounds.center - _spriteFill.transform.position;
        }
    }

    private void HandleContinue(tk2dButton source)
    {
        if(EventClose != null)
            EventClose();
    }
}
