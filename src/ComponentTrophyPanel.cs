/*
 * Trophy scroll panel with two pages, one for the levels trophy and one for the stars trophy, each
 * with a lock, a coloured label and a trophy object placed through a separate trophy camera under
 * the scene's ContainerTrophies. Setup caches these objects and sets each trophy's Off, Appear and
 * Normal children depending on whether the trophy is already earned. UnlockLevels and UnlockStars
 * then play the timed unlock sequence. Every frame, Update keeps each trophy lined up with its
 * lock on screen and turns a tap on an earned trophy's label into the matching overlay.
 */
using UnityEngine;
using System.Collections;

public class ComponentTrophyPanel : AbstractScrollPanel
{
	public static Color kColorLevels = UtilsColor.RGB255(176, 255, 255, 255);
	public static Color kColorStars = UtilsColor.RGB255(255, 242, 0, 255);
	
	Transform _containerTrophies;
	Camera _cameraTrophies;
	tk2dTextMesh _textNetworks;
	tk2dTextMesh _textStars;
	
	public Transform trophyNetworks { get; private set; }
	public Transform trophyStars { get; private set; }
	
	public ComponentLock lockNetworks { get; private set; }
	public ComponentLock lockStars { get; private set; }

	ViewLevelSelect _levelSelect;
	bool _mouseDown = false;
	Vector3 _mouseStart;
	Vector3 _mouseLast;

	public void Setup(ViewLevelSelect levelSelect, bool unlockingLevels, bool unlockingStars)
	{
		_levelSelect = levelSelect;

		_containerTrophies = GameObject.Find("ContainerTrophies").transform;
		trophyNetworks = _containerTrophies.FindChild("TrophyNetworks");
		trophyStars = _containerTrophies.FindChild("TrophyStars");
		_cameraTrophies = _containerTrophies.FindChild("CameraTrophies").camera;

		lockNetworks = transform.FindChild("ContainerLock1/PrefabLockNetworks").GetComponent<ComponentLock>();
		lockStars = transform.FindChild("ContainerLock2/PrefabLockStars").GetComponent<ComponentLock>();

		// The locks are kept after unlocking because Update reads their positions every frame.
		lockNetworks.destroyOnUnlock = false;
		lockStars.destroyOnUnlock = false;
		
		_textNetworks = transform.FindChild("TextNetworks").GetComponent<tk2dTextMesh>();
		_textStars = transform.FindChild("TextStars").GetComponent<tk2dTextMesh>();

		// An earned trophy shows straight away in its Normal state, unless this Setup belongs to
		// the run that is unlocking it. In that case it starts Off behind its lock, and
		// RoutineUnlock reveals it later.
		if (AchievementController.HasTrophyNetworks && !unlockingLevels)
		{
			lockNetworks.gameObject.SetActive(false);
			trophyNetworks.FindChild("Off").gameObject.SetActive(false);
			trophyNetworks.FindChild("Appear").gameObject.SetActive(false);
			trophyNetworks.FindChild("Normal").gameObject.SetActive(true);
		}
		else
		{
			// The levels lock gets one less than the level count; the stars lock gets the total
			// star count.
			lockNetworks.Setup(DataController.GetNumOfLevels() - 1, kColorLevels, true);
			trophyNetworks.FindChild("Off").gameObject.SetActive(true);
			trophyNetworks.FindChild("Appear").gameObject.SetActive(false);
			trophyNetworks.FindChild("Normal").gameObject.SetActive(false);
		}

		if (AchievementController.HasTrophyStars && !unlockingStars)
		{
			lockStars.gameObject.SetActive(false);
			trophyStars.FindChild("Off").gameObject.SetActive(false);
			trophyStars.FindChild("Appear").gameObject.SetActive(false);
			trophyStars.FindChild("Normal").gameObject.SetActive(true);
		}
		else
		{
			lockStars.Setup(DataController.GetTotalStars(), kColorStars, false);
			trophyStars.FindChild("Off").gameObject.SetActive(true);
			trophyStars.FindChild("Appear").gameObject.SetActive(false);
			trophyStars.FindChild("Normal").gameObject.SetActive(false);
		}
		
		_textNetworks.color = kColorLevels;
		_textStars.color = kColorStars;

		_textNetworks.Commit();
		_textStars.Commit();

		Resize();

		trophyStars.gameObject.SetActive(true);
		trophyNetworks.gameObject.SetActive(true);

		StartCoroutine(RoutineActivate());
	}

	/// <summary>
	/// The trophy camera is switched on only after two frames have passed since Setup started this
	/// routine.
	/// </summary>
	IEnumerator RoutineActivate()
	{
		yield return null;
		yield return null;

		_cameraTrophies.gameObject.SetActive(true);
	}
	
	public void Resize()
	{
		// cameraWidth is the screen width in the panel's scaled units. For example, 1024 pixels at
		// scale 2 gives 512, so the locks and labels sit at x 256 and 768, the centres of two
		// screen-wide columns.
		float cameraWidth = Camera.main.pixelWidth / ApplicationController.scale;

		width = cameraWidth * 1.5f;
		spacing = 0;

		transform.FindChild("ContainerLock1").localPosition = new Vector3(cameraWidth * 0.5f, 0, 0);
		transform.FindChild("ContainerLock2").localPosition = new Vector3(cameraWidth * 1.5f, 0, 0);

		Vector3 textPosition = _textNetworks.transform.localPosition;
		textPosition.x = cameraWidth * 0.5f;
		_textNetworks.transform.localPosition = textPosition;

		textPosition = _textStars.transform.localPosition;
		textPosition.x = cameraWidth * 1.5f;
		_textStars.transform.localPosition = textPosition;
	}

	public void UnlockLevels()
	{
		StartCoroutine(RoutineUnlock(trophyNetworks, lockNetworks, true));
	}

	public void UnlockStars()
	{
		StartCoroutine(RoutineUnlock(trophyStars, lockStars, false));
	}

	/// <summary>
	/// Full sequence: the lock animation (variant 1 for levels, 2 for stars), then Appear and
	/// Normal at 2.2 s, cheers at 3.0 s for stars only, and at 4.0 s the trophy sound plus the
	/// LevelComplete or GameComplete overlay.
	/// </summary>
	IEnumerator RoutineUnlock(Transform trophy, ComponentLock lck, bool levelsOverlay = false)
	{
		lck.Unlock(levelsOverlay ? 1 : 2);
		
		yield return new WaitForSeconds(2.2f);
		
		trophy.FindChild("Off").gameObject.SetActive(false);
		trophy.FindChild("Appear").gameObject.SetActive(true);
		trophy.FindChild("Normal").gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.8f);

		if (!levelsOverlay)
		{
			MenuAudio.instance.PlayCheers();
		}

		yield return new WaitForSeconds(1.0f);

		MenuAudio.instance.PlayTrophyOverlay(levelsOverlay);
		
		FindObjectOfType<ViewController>().RequestOverlayOpen(levelsOverlay ? "LevelComplete" : "GameComplete");
	}

	protected void Update()
	{
		// The negated trophy camera z is passed as depth, so each lock's screen position is
		// projected to a point that far in front of the trophy camera.
		float pz = -_cameraTrophies.transform.position.z;

		Vector3 scp = Camera.main.WorldToScreenPoint(lockNetworks.transform.position);
		scp.z = pz;

		Vector3 wp = _cameraTrophies.ScreenToWorldPoint(scp);
		// The height is fixed before the whole point is scaled by 0.8, so a projected point (2, 3,
		// 0) ends at (1.6, -0.16, 0).
		wp.y = -0.2f;
		trophyNetworks.position = wp * 0.8f;

		scp = Camera.main.WorldToScreenPoint(lockStars.transform.position);
		scp.z = pz;

		wp = _cameraTrophies.ScreenToWorldPoint(scp);
		wp.y = -0.2f;
		trophyStars.position = wp * 0.8f;

		// While the level select blocks hits, any press in progress is dropped, so releasing later
		// cannot open an overlay.
		if (_levelSelect.IsHitBlocked)
		{
			_mouseDown = false;
		}
		else
		{
			if (Input.GetMouseButton(0))
			{
				// The first touch is used when there is one, otherwise the mouse position.
				Vector2 mp = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
				
				if (!_mouseDown)
				{
					_mouseDown = true;
					_mouseStart = mp;
				}
				
				_mouseLast = mp;
			}
			else
			{
				// A release counts as a tap on a label only if the rays from both the press point
				// and the last held point hit its collider. A drag that leaves the label, such as
				// a scroll, therefore opens nothing.
				if (_mouseDown)
				{
					Ray rStart = Camera.main.ScreenPointToRay(_mouseStart);
					Ray rLast = Camera.main.ScreenPointToRay(_mouseLast);
					
					RaycastHit hit;

					// Only earned trophies respond, and the levels label is tested first, so at
					// most one overlay opens per release.
					if (AchievementController.HasTrophyNetworks && _textNetworks.collider.Raycast(rStart, out hit, float.MaxValue) && _textNetworks.collider.Raycast(rLast, out hit, float.MaxValue))
					{
						MenuAudio.instance.FadeLevelsOut(-1);
						MenuAudio.instance.LoadTrophyBlueAssets();

						MenuAudio.instance.PlayTrophyOverlay(true);

						FindObjectOfType<ViewController>().RequestOverlayOpen("LevelComplete");
					}
					else if (AchievementController.HasTrophyStars && _textStars.collider.Raycast(rStart, out hit, float.MaxValue) && _textStars.collider.Raycast(rLast, out hit, float.MaxValue))
					{
						MenuAudio.instance.FadeLevelsOut(-1);
						MenuAudio.instance.LoadTrophyGoldAssets();

						MenuAudio.instance.PlayTrophyOverlay(false);

						FindObjectOfType<ViewController>().RequestOverlayOpen("GameComplete");
					}
					
					_mouseDown = false;
				}
			}
		}
	}

	protected void OnDestroy()
	{
		// These objects live outside the panel under ContainerTrophies, so they are switched off
		// here rather than destroyed along with it.
		_cameraTrophies.gameObject.SetActive(false);
		trophyStars.gameObject.SetActive(false);
		trophyNetworks.gameObject.SetActive(false);
	}
}
