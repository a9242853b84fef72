/*
 * Drives a horizontal scrollbar for the level-select view. Setup finds the bar and handle sprites,
 * keeps their colours for fading and sizes the bar to the screen width, and the same sizing runs
 * again whenever the resolution changes. Each frame, Update lets a press that lands on the bar
 * drag the level container, then moves the handle to match the container's current position. Setup
 * must run before Update, because Update reads _levelSelect and the sprites that Setup assigns.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class ComponentScrollbar : MonoBehaviour
{

    /// <summary>
    /// Margins are in scaled units and are taken from the screen width divided by
    /// ApplicationController.scale.
    /// </summary>
    private const float kMarginLeft = 60f;
    private const float kMarginRight = 20f;
    private tk2dSlicedSprite _spriteBar;
    private tk2dSlicedSprite _spriteHandle;
    private BoxCollider _collider;
    private float _alpha;
    private Color _alphaBar;
    private Color _alphaHandle;
    private ViewLevelSelect _levelSelect;
    private float _scrollWidth;

    public bool HasFocus { get; private set; }

    /// <summary>
    /// Blends both sprites from black at 0 up to their colours at Setup time at 1.
    /// </summary>
    public float alpha {
        get {
            return _alpha;
        }
        set {
            _alpha = value;
            _spriteBar.color = Color.Lerp(Color.black, _alphaBar, _alpha);
            _spriteHandle.color = Color.Lerp(Color.black, _alphaHandle, _alpha);
        }
    }

    public bool GetHasFocus(Vector3 position)
    {
        if(!gameObject.activeSelf) return false;

        // check
        Ray ray = Camera.main.ScreenPointToRay(position);
        RaycastHit hit;
        return _collider.Raycast(ray, out hit, float.MaxValue);
    }

    public void Setup(ViewLevelSelect levelSelect)
    {
        // start
        _alpha = 1;
        _levelSelect = levelSelect;

        // sprites
        _spriteBar = transform.FindChild("SpriteBar").GetComponent<tk2dSlicedSprite>();
        _spriteHandle = transform.FindChild("SpriteHandle").GetComponent<tk2dSlicedSprite>();
        _collider = _spriteBar.collider as BoxCollider;
        // The starting colours are kept so that each alpha change blends from the same base and
        // does not build on earlier fades.
        _alphaBar = _spriteBar.color;
        _alphaHandle = _spriteHandle.color;

        // layout
        SetupScroll();

        // global
        ApplicationController.EventResolutionChanged += HandleEventResolutionChanged;
    }

    protected void OnDestroy()
    {
        ApplicationController.EventResolutionChanged -= HandleEventResolutionChanged; 
    }

    private void SetupScroll()
    {
        // resize bg
        float width = (Camera.main.pixelWidth / ApplicationController.scale) - (kMarginLeft + kMarginRight);
        _spriteBar.dimensions = new Vector2(width, _spriteBar.dimensions.y);
        // Centring the collider at half the width makes it span from 0 to width, the same range as
        // the bar.
        _collider.center = new Vector3(width * 0.5f, _collider.center.y, 0);
        _collider.size = new Vector3(width, _collider.size.y, 0);
        // The handle can move only the bar width minus its own width, so it never runs past the
        // bar's end.
        _scrollWidth = width - _spriteHandle.dimensions.x;
    }

    protected void Update()
    {

        // hiding?
        if(_levelSelect.IsHiding) return;

        // scrolling
        if(!_levelSelect.IsScrollBlocked)
        {
            if(Input.GetMouseButton(0))
            {

                // A drag can begin only if the level-select view is not already tracking a press,
                // or it can go on while focus is held, so a press that starts on the list does not
                // take over the bar.
                if(!_levelSelect.mouseDown || HasFocus)
                {
                    // check focus
                    Vector2 pos = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
                    if(!HasFocus) HasFocus = GetHasFocus(pos);

                    // update
                    if(HasFocus)
                    {
                        float offset = _spriteHandle.dimensions.x * 0.5f;
                        // Puts the pointer into bar space, less the left margin and half the
                        // handle, so that the handle's centre follows the pointer.
                        float x = pos.x / ApplicationController.scale - (kMarginLeft + offset);
                        float p = UtilsMath.GetScalarBetween(x, 0f, _scrollWidth);
                        _levelSelect.SetContainerPosition(Mathf.Lerp(_levelSelect.scrollMin, -_levelSelect.scrollMax, p));
                    }
                }
                else
                {
                    // The button is held but the press belongs to the list, so the bar lets go of
                    // focus.
                    HasFocus = false;
                }
            }
            else
            {
                HasFocus = false;
            }
        }

        // handle
        float containerX = _levelSelect.containerPosition.x;
        float percentScroll = UtilsMath.GetScalarBetween(containerX, _levelSelect.scrollMin, -_levelSelect.scrollMax);
        Vector3 handlePosition = _spriteHandle.transform.localPosition;
        handlePosition.x = _scrollWidth * Mathf.Clamp01(percentScroll);
        // Mathf.Clamp01 passes NaN through, so a NaN position is set to the bar's start here.
        if(float.IsNaN(handlePosition.x)) handlePosition.x = 0;
        _spriteHandle.transform.localPosition = handlePosition;
    }

    private void HandleEventResolutionChanged(ApplicationController sender)
    {
        // The bar width depends on the screen's pixel width, so the layout is rebuilt.
        SetupScroll();
    }
}
