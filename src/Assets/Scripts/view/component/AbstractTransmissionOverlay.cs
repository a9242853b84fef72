/*
 * Slides an overlay down from above the screen behind a blur and slides it back up to close, with
 * a tap outside a centred hit area acting as close. OnCreate records the resting position and
 * builds the hit rectangle; OnShowStart starts RoutineShow, which tweens the view in and schedules
 * OnShowComplete. Update only watches taps once OnShowComplete has set _showComplete and while
 * closing is enabled. OnHideStart tweens the view up and calls OnHideComplete shortly after the
 * tween ends.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public abstract class AbstractTransmissionOverlay : AbstractOverlayView
{
    protected ScreenBlur _blur;

    private Tweener _tween;
    /// <summary>
    /// Resting local position captured in OnCreate; show and hide offset it by _screenHeight.
    /// </summary>
    private Vector3 _startPosition;
    /// <summary>
    /// Slide distance in scaled units, at least 558; for example, a 1536-pixel-high camera at scale
    /// 2 gives 768.
    /// </summary>
    private float _screenHeight;

    private bool _mouse;
    private Vector3 _mouseStart;
    private Vector3 _mouseLast;
    /// <summary>
    /// Screen-pixel rectangle centred on the camera; taps inside it never count as outside.
    /// </summary>
    private Rect _mouseHit;

    private bool _showComplete;

    public bool closeEnabled = true;
    public bool soundEnabled = true;

    public float width = 500;
    public float height = 500;

    public AbstractTransmissionOverlay(string overlayName) : base(overlayName)
    {
        // nop
    }

    protected void Update()
    {
        if (!closeEnabled || IsHiding || !_showComplete) return;

        if (Input.GetMouseButton(0))
        {
            // mouse down

            Vector2 p = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;

            if(!_mouse)
            {
                _mouse = true;
                _mouseStart = p;
            }

            _mouseLast = p;
        }
        else if (_mouse)
        {
            // mouse up
            if(!_mouseHit.Contains(_mouseLast) && !_mouseHit.Contains(_mouseStart))
            {
                // hit was outside the area
                OnTapOutside();
            }

            _mouse = false;
        }
    }

    protected override void OnCreate()
    {
        base.OnCreate();

        _startPosition = transform.localPosition;
        _screenHeight = Mathf.Max(558, Camera.main.pixelHeight/ ApplicationController.scale);
        
        _blur = FindObjectOfType<ScreenBlur>();

        float hitX = Camera.main.pixelWidth*0.5f;
        float hitY = Camera.main.pixelHeight*0.5f;
        float hitW = width * ApplicationController.scale;
        float hitH = height * ApplicationController.scale;
        // For example, a 1024x768 camera at scale 1 with the default 500x500 size gives x 262 to
        // 762 and y 134 to 634.
        _mouseHit = new Rect(hitX - (hitW * 0.5f), hitY - (hitH*0.5f), hitW, hitH);
    }

    protected override void OnShowStart(object data)
    {
        StartCoroutine(RoutineShow());
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        _showComplete = true;
    }

    protected override void OnHideStart()
    {
        // The blur is hidden only when the controller has no target overlay; otherwise it is left
        // showing.
        if(_controller.targetOverlay == null)
        {
            _blur.Hide(0f);
        }
        
        if (_tween != null) HOTween.Kill(_tween);
        _tween = HOTween.To(transform, 0.3f, new TweenParms().Prop("localPosition", _startPosition - new Vector3(0, _screenHeight, 0)).Ease(EaseType.EaseInBack));

        // Fires just after the 0.3 second slide-up ends.
        Invoke("OnHideComplete", 0.31f);
    }

    protected virtual void OnTapOutside()
    {
        close();
    }

    private IEnumerator RoutineShow()
    {
        // Placed one screen height above the resting position before the one-frame wait, so the
        // first visible frame is off-screen.
        transform.localPosition = _startPosition + new Vector3(0, _screenHeight, 0);

        yield return null;
        // complete

        // show blur
        _blur.Show();

        // tween
        if (_tween != null) HOTween.Kill(_tween);
        _tween = HOTween.To(transform, 0.3f, new TweenParms().Prop("localPosition", _startPosition).Ease(EaseType.EaseOutBack).Delay(0.2f));

        if(soundEnabled) MenuAudio.instance.PlayOverlay(0.2f);

        // done
        Invoke("OnShowComplete", 0.51f);
    }
}
