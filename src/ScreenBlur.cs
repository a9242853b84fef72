/*
 * Full-screen blur: while the effect is on, every enabled camera in the target list renders into
 * one screen-sized texture. This camera's OnPreRender blurs a downsampled copy, writes it back and
 * draws it. Show and Hide tween blendAmount and iterationCount, which set how strong the blur
 * looks. _effectActive changes at Show and at the end of Hide; OnPreRender picks up the change
 * through _wasActive to retarget the cameras, and _render follows at the end of that frame. A
 * resolution change rebuilds the texture.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenBlur : MonoBehaviour
{
	public Material blurMaterial = null;
	public Material renderMaterial = null;
	public int downsampleSize = 2;
	public int iterations = 8;

	public Camera[] renderCameras;

	List<Camera> _targets;
	RenderTexture _screenRender;
	bool _showing;
	bool _effectActive;
	bool _wasActive;
	bool _render;

	public float iterationCount { get; set; }
	public float blendAmount { get; set; }

	protected void Start()
	{
		// Init vars
		_targets = new List<Camera>(renderCameras);

		_effectActive = false;
		_wasActive = false;
		_showing = false;
		_render = false;

		iterationCount = 0;

		// Downsampling is stronger on high-DPI screens; 1920 by 1080 at 3 gives a 640 by 360 blur
		// buffer.
		downsampleSize = ApplicationController.IsHighDPI ? 3 : 2;

		// Setup render container
		SetupRenderer();

		ApplicationController.EventResolutionChanged += HandleEventResolutionChanged;
    }

	protected void OnDestroy()
	{
		ApplicationController.EventResolutionChanged -= HandleEventResolutionChanged;
	}

    void HandleEventResolutionChanged(ApplicationController sender)
    {
        StartCoroutine(RoutineResize());
    }
    /// <summary>
    /// Waits two frames after the resolution event before reading the camera's new pixel size. It
    /// then points the target cameras at the rebuilt texture if the effect is on, since they still
    /// hold the released one.
    /// </summary>
    IEnumerator RoutineResize()
    {
        yield return null;
        yield return null;

        SetupRenderer();

        if (_effectActive)
        {
            SetupRenderStack(_screenRender);
        }
    }
    
    public void SetupRenderer()
    {
        if (_screenRender)
        {
            _screenRender.DiscardContents();
            _screenRender.Release();
            _screenRender = null;
        }

        float width = camera.pixelWidth;
        float height = camera.pixelHeight;

        _screenRender = new RenderTexture((int)width, (int)height, 16);
        _screenRender.useMipMap = false;
        _screenRender.generateMips = false;
        _screenRender.filterMode = FilterMode.Bilinear;
        _screenRender.wrapMode = TextureWrapMode.Clamp;
        _screenRender.MarkRestoreExpected();
        _screenRender.Create();
    }
    
    /// <summary>
    /// Cameras added or removed here are only retargeted the next time SetupRenderStack runs, at
    /// the next switch on or off.
    /// </summary>
    public void AddRenderCamera(Camera cam)
    {
        if (!_targets.Contains(cam))
        {
            _targets.Add(cam);
        }
    }

    public void RemoveRenderCamera(Camera cam)
    {
        if (_targets.Contains(cam))
        {
            _targets.Remove(cam);
        }
    }
    
	public void Show()
	{
		if (_showing)
		{
			return;
		}

		_showing = true;

		_effectActive = true;

        HOTween.Kill(this);
		// iterationCount tweens to one past iterations, so the clamped pass count reaches the
		// maximum before the tween ends. With 8 iterations the target is 9, and values from 7.5 up
		// give 8 passes.
		HOTween.To(this, 0.3f, new TweenParms().Prop("blendAmount", 1f).Prop("iterationCount", iterations + 1).Ease(EaseType.EaseOutQuad));
	}
	
	public void Hide(float delay = 0)
	{
		if (!_showing)
		{
			return;
		}
		
		_showing = false;

        HOTween.Kill(this);
		// Hide only fades the blend. The cameras keep rendering into the texture until
		// HandleHideComplete clears _effectActive, after the delay plus 0.3 s.
		HOTween.To(this, 0.3f, new TweenParms().Prop("blendAmount", 0f).Prop("iterationCount", 1).Ease(EaseType.EaseInQuad).OnComplete(HandleHideComplete).Delay(delay));
	}

	void HandleHideComplete()
	{
		_effectActive = false;
	}

	protected void OnPreRender()
	{
        // _wasActive records which way the cameras were last pointed, so retargeting happens once
        // per switch rather than every frame.
        if (_effectActive && !_wasActive)
		{
			_wasActive = true;

			SetupRenderStack(_screenRender);

			StartCoroutine(RoutineToggleRender(true));
		}
		else if (!_effectActive && _wasActive)
		{
			_wasActive = false;

			SetupRenderStack(null);

			StartCoroutine(RoutineToggleRender(false));
		}

		if (_render)
		{
			float width = camera.pixelWidth;
			float height = camera.pixelHeight;

			int rtW = (int)(width / downsampleSize);
			int rtH = (int)(height / downsampleSize);

			RenderTexture buffer = RenderTexture.GetTemporary(rtW, rtH, 0);

			// Copy render to target

			_screenRender.MarkRestoreExpected();
			Graphics.Blit(_screenRender, buffer);

			// Get iteration count
			int iter = Mathf.Clamp(Mathf.RoundToInt(iterationCount), 1, iterations);

			// Blur result
			for (int i = 0, ct = iter; i < ct; i++)
			{
				RenderTexture buffer2 = RenderTexture.GetTemporary(rtW, rtH, 0);
				buffer2.filterMode = FilterMode.Bilinear;
				buffer2.wrapMode = TextureWrapMode.Clamp;
	
				// Each pass blurs the previous buffer with pass 0 into a fresh temporary and frees
				// the old one, so only one buffer is held after the loop.
				Graphics.Blit(buffer, buffer2, blurMaterial, 0);
	
				RenderTexture.ReleaseTemporary(buffer);
					
				buffer = buffer2;
			}

			// Blend back with de-iterated render
			if (blendAmount >= 1)
			{
				Graphics.Blit(buffer, _screenRender);
			}
			else
			{
				// For a partial blend, pass 1 mixes the blurred buffer with the unblurred render
				// by _BlendAmount at full size, and the result is then copied back.
				blurMaterial.SetTexture("_BlendTex", _screenRender);
				blurMaterial.SetFloat("_BlendAmount", blendAmount);

				RenderTexture blended = RenderTexture.GetTemporary((int)width, (int)height, 0);
				Graphics.Blit(buffer, blended, blurMaterial, 1);
				Graphics.Blit(blended, _screenRender);
				RenderTexture.ReleaseTemporary(blended);
			}
			
			RenderTexture.ReleaseTemporary(buffer);

            // Blit leaves its destination active; clearing it sends DrawTexture to this camera's
            // own target.
            RenderTexture.active = null;

            width /= ApplicationController.scale;
            height /= ApplicationController.scale;

			Graphics.DrawTexture(new Rect(-width * 0.5f, -height * 0.5f, width, height), _screenRender, renderMaterial);
		}
	}

	IEnumerator RoutineToggleRender(bool render)
	{
		// Waiting for the end of the frame means the blur starts or stops reading _screenRender
		// only from the next frame, after the cameras were retargeted.
		yield return new WaitForEndOfFrame();

		_render = render;
	}

	void SetupRenderStack(RenderTexture target)
	{
		for(int i = 0, ct = _targets.Count; i < ct; i++)
		{
			Camera cam = _targets[i];

			// Missing or disabled cameras are skipped, and a null target sends the others back to
			// rendering to the screen.
			if (cam != null && cam.enabled)
			{
				cam.targetTexture = target;
			}
		}
	}
}
