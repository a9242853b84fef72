/*
 * Tutorial dimming overlay: a dedicated camera renders the mask sprites under Masks into a
 * reduced-size render texture. A quad sized to a camera's world rect shows a black fill of alpha
 * materialAlpha together with that texture as _OverlayRenderTex. Setup creates the texture one
 * frame later, sizes the quad the frame after that and then raises EventSetup; Resize repeats
 * these steps for a new camera size. Show and Hide tween the fill alpha and the mask scales, and
 * the end of Hide frees the texture so the next Setup builds a new one.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

[ExecuteInEditMode]
public class TutorialOverlayRenderer : MonoBehaviour 
{
	public delegate void TutorialOverlayEvent();
	public event TutorialOverlayEvent EventSetup;

	public float fillAlpha = 0.8f;
	public float tweenInTime = 0.4f;
	public float tweenOutTime = 0.4f;
	public float renderTexScale = 0.5f;

	public EaseType tweenInEase = EaseType.EaseOutQuad;
	public EaseType tweenOutEase = EaseType.EaseInQuad;

	Camera _cameraTutorialOverlayRenderer;
	Renderer _overlayQuad;

	tk2dBaseSprite[] _sprites;
	Vector3[] _spriteScales;

	float _materialAlpha;

	RenderTexture _renderTexture;

	public Camera overlayCamera
	{
		get
		{
			return _cameraTutorialOverlayRenderer;
		}
	}

	public float materialAlpha
	{
		get
		{
			return _materialAlpha;
		}
		set
		{
			_materialAlpha = value;

			// In the editor outside play mode the shared material is set, since Renderer.material
			// would create a per-object copy of it.
			if (Application.isEditor && !Application.isPlaying)
			{
				_overlayQuad.sharedMaterial.SetColor("_FillColor", new Color(0, 0, 0, _materialAlpha));
			}
			else
			{
				_overlayQuad.material.SetColor("_FillColor", new Color(0, 0, 0, _materialAlpha));
			}
		}
	}
    
	public tk2dBaseSprite[] masks
	{
		get
		{
			return _sprites;
		}
	}

	public Vector3[] maskScales
	{
		get
		{
			return _spriteScales;
		}
	}

	public Transform maskContainer { get; private set; }

	public Renderer overlayQuad
	{
		get
		{
			return _overlayQuad;
		}
	}

	protected void Awake()
	{
		_cameraTutorialOverlayRenderer = transform.FindChild("CameraTutorialOverlayRender").camera;
		_overlayQuad = transform.FindChild("OverlayQuad").renderer;
		_overlayQuad.gameObject.SetActive(false);

		maskContainer = transform.FindChild("Masks");
		_sprites = maskContainer.GetComponentsInChildren<tk2dBaseSprite>();
		// The scales are filled in Start, and every mask tween is relative to these stored scales.
		_spriteScales = new Vector3[_sprites.Length];
		
		_cameraTutorialOverlayRenderer.enabled = false;
	}

	protected void Start()
	{
		for(int i = 0, ct = _sprites.Length; i < ct; i++)
		{
			tk2dBaseSprite sprite = _sprites[i];
			_spriteScales[i] = sprite.transform.localScale;
		}

		// The editor preview shows the fill at fillAlpha; in play mode the overlay starts clear
		// until Show.
		materialAlpha = Application.isEditor && !Application.isPlaying ? fillAlpha : 0;
	}
	
	public void Setup(Camera cam)
	{
		if (_overlayQuad == null)
		{
			Start();
		}

		// With no camera given, Setup falls back to the main camera, then to any camera in the
		// scene.
		if (cam == null)
		{
			cam = Camera.main;

			if (cam == null)
			{
				cam = FindObjectOfType<Camera>();
			}
		}
		
		StartCoroutine(RoutineSetup(cam));
		
	}

	IEnumerator RoutineSetup(Camera cam)
	{
		yield return null;

		// The texture is kept between Setup calls and only rebuilt after HandleHideComplete or
		// OnDestroy has released it.
		if (_renderTexture == null)
		{
			SetupRenderTexture(cam);
		}
		
		_cameraTutorialOverlayRenderer.enabled = true;
		_cameraTutorialOverlayRenderer.targetTexture = _renderTexture;
		
		yield return null;
		
		SetupRenderArea(cam);

		if (EventSetup != null)
		{
			EventSetup();
		}
	}

	public void Resize(Camera cam)
	{
		StartCoroutine(RoutineResize(cam));
	}
	
	IEnumerator RoutineResize(Camera cam)
	{
		// Detaches the texture one frame before it is replaced, then sizes the quad one frame
		// after the new texture exists.
		_cameraTutorialOverlayRenderer.targetTexture = null;
		
		yield return null;
		
		SetupRenderTexture(cam);
		
		yield return null;
		
		SetupRenderArea(cam);
	}

	public void Show(bool tween = false)
	{
		_cameraTutorialOverlayRenderer.enabled = true;
		_overlayQuad.gameObject.SetActive(true);

		if (tween)
		{
			// For a tweened show, the fill fades from 0 to fillAlpha over tweenInTime while each
			// mask starts at 1.8 times its stored scale and shrinks back, so a stored scale of 1
			// tweens from 1.8 to 1.
			materialAlpha = 0;

			HOTween.Kill(this);
			HOTween.To(this, tweenInTime, new TweenParms().Prop("materialAlpha", fillAlpha).Ease(tweenInEase));
			
			for(int i = 0, ct = _sprites.Length; i < ct; i++)
			{
				Transform sprite = _sprites[i].transform;
				ShowMask(sprite, _spriteScales[i]);
			}
		}
		else
		{
			materialAlpha = fillAlpha;

			for(int i = 0, ct = _sprites.Length; i < ct; i++)
			{
				Transform sprite = _sprites[i].transform;
				sprite.localScale = _spriteScales[i];
			}
		}
	}
	
	public void Hide()
	{
        HOTween.Kill(this);
		// The fade waits 0.2 s while the masks run for tweenOutTime plus 0.2, so with the defaults
		// both end at 0.6 s, when HandleHideComplete runs.
		HOTween.To(this, tweenOutTime, new TweenParms().Prop("materialAlpha", 0).Ease(tweenOutEase).OnComplete(HandleHideComplete).Delay(0.2f));
		
		for(int i = 0, ct = _sprites.Length; i < ct; i++)
		{
			Transform sprite = _sprites[i].transform;
			HideMask(sprite, _spriteScales[i]);
		}
	}

	public void ShowMask(Transform sprite, Vector3 startScale)
	{
		sprite.localScale = startScale * 1.8f;

		HOTween.Kill(sprite);
		HOTween.To(sprite, tweenInTime, new TweenParms().Prop("localScale", startScale).Ease(tweenInEase));
	}

	public void HideMask(Transform sprite, Vector3 startScale)
	{
		HOTween.Kill(sprite);
		// While hiding, the masks grow to 5 times their stored scale.
		HOTween.To(sprite, tweenOutTime + 0.2f, new TweenParms().Prop("localScale", startScale * 5f).Ease(tweenOutEase));
	}

	void HandleHideComplete()
	{
		_cameraTutorialOverlayRenderer.enabled = false;
		_overlayQuad.gameObject.SetActive(false);

		// Freeing the texture here makes the next RoutineSetup create a fresh one.
		if (_renderTexture != null)
		{
			_renderTexture.Release();
			_renderTexture.DiscardContents();
			_renderTexture = null;
		}
	}

	protected void OnDestroy()
	{
		if (_renderTexture != null)
		{
			_renderTexture.Release();
			_renderTexture.DiscardContents();
			Destroy(_renderTexture);
			_renderTexture = null;
		}
	}

	void SetupRenderTexture(Camera cam)
	{
		if (_renderTexture != null)
		{
			_renderTexture.Release();
			_renderTexture.DiscardContents();
			Destroy(_renderTexture);
			_renderTexture = null;
		}

		// The size follows the camera times renderTexScale, so 1280 by 720 at 0.5 gives 640 by
		// 360. There is no depth buffer, and ARGB32 keeps an alpha channel.
		_renderTexture = new RenderTexture((int)(cam.pixelWidth * renderTexScale), (int)(cam.pixelHeight * renderTexScale), 0, RenderTextureFormat.ARGB32);
		_renderTexture.generateMips = false;
		_renderTexture.useMipMap = false;
		
		_renderTexture.Create();
		
		_cameraTutorialOverlayRenderer.targetTexture = _renderTexture;
	}

	void SetupRenderArea(Camera cam)
	{
		Rect renderArea = UtilsCamera.GetCameraWorldRect(cam);

		// The quad takes the width and height of the camera's world rect from
		// UtilsCamera.GetCameraWorldRect, and it is switched on here even before Show.
		_overlayQuad.transform.localScale = new Vector3(renderArea.width, renderArea.height, 1);

		if (Application.isEditor && !Application.isPlaying)
		{
			_overlayQuad.sharedMaterial.SetTexture("_OverlayRenderTex", _renderTexture);
		}
		else
		{
			_overlayQuad.material.SetTexture("_OverlayRenderTex", _renderTexture);
		}

		_overlayQuad.gameObject.SetActive(true);
	}
}
