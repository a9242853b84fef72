/*
 * Builds the shared on-screen presentation of a transmitter/receiver element: a highlight, halo,
 * glow, two particle effects and a set of receiver cubes, all parented to this object. Awake
 * attaches the fixed effects and subscribes to the element's activation event, but the cubes are
 * only created in SetupDisplay, so SetupDisplay must run before any method that touches _cubes.
 * The other overrides forward availability, proximity, shake and completion to those children, and
 * UpdatePosition keeps them aligned with the element's GUI position.
 */
using UnityEngine;

public abstract class AbstractTransmitterReceiverDisplay : AbstractElementDisplay
{
    protected Highlight _highlight;
    protected HaloDisplay _halo;
    protected ReceiverCubes _cubes;

    protected GlowActive _glowActive;

    protected ParticleInfoNeeded _fxNeedsInfo;
    protected ParticlesComplete _fxComplete;

    /// <summary>
    /// Stored in SetupDisplay from informationRecieved and informationAvailable.
    /// </summary>
    protected int _lastAmount;
    protected int _lastAvailable;

    protected bool _scaled;

    protected AbstractTransmitterReceiver _transmitterReceiver;

    protected void Awake()
    {
        _lastAmount = 0;

        // The element component must already be on this GameObject; its activation event drives
        // the cubes through HandleActivated.
        _transmitterReceiver = GetComponent<AbstractTransmitterReceiver>();
        _transmitterReceiver.EventActivated += HandleActivated;

        _highlight = GetResource<Highlight>("Prefabs/Game/Display/PrefabHighlight", false);
        _highlight.transform.parent = transform;
        _highlight.transform.localPosition = new Vector3(0f, 0f, 0f);

        _halo = GetResource<HaloDisplay>("Prefabs/Game/Display/PrefabHalo", false);
        _halo.transform.parent = transform;
        _halo.transform.localPosition = Vector3.zero;

        _glowActive = GetResource<GlowActive>("Prefabs/Game/Display/PrefabFXActiveGlow", false);
        _glowActive.transform.parent = transform;
        _glowActive.transform.localPosition = Vector3.zero;

        _fxNeedsInfo = GetResource<ParticleInfoNeeded>("Prefabs/Game/Display/PrefabFXInfoNeededParticles", false);
        _fxNeedsInfo.transform.parent = transform;

        _fxComplete = GetResource<ParticlesComplete>("Prefabs/Game/Display/PrefabFXCompleteSphere", false);
        _fxComplete.transform.parent = transform;
    }

    protected void OnDestroy()
    {
        // Unsubscribes the handler added in Awake, so the element no longer holds a callback into
        // this destroyed display.
        _transmitterReceiver.EventActivated -= HandleActivated;
    }

    public override void ToggleAvailable(bool on, bool available, int index)
    {
        _halo.ToggleAvailable(available);
        _cubes.ToggleAvailable(available);
    }
    public override void Shake()
    {
        _cubes.Shake();
    }
    public override void ToggleSignalNear(bool isNear, ITransmitter transmitter)
    {
        if (isNear)
        {
            _glowActive.ToggleActive(true);
            _cubes.ToggleActivated(true);
        }
        else
        {
            _glowActive.ToggleActive(false);
            _cubes.ToggleActivated(false);
        }
    }
    public override void UpdatePosition(bool resized = false)
    {
        // Glow uses the scaled GUI position, while the particle effects below use the unscaled
        // one.
        Vector3 posScaled = gameDisplay.GetGUIPosition(transform.position, true);
        Vector3 posWorld = gameDisplay.GetGUIPosition(transform.position, false);

        posScaled = posScaled.SnapToPixel();

        if (_glowActive != null)
            _glowActive.transform.position = posScaled.SetZ(4);

        if (_fxNeedsInfo != null)
            _fxNeedsInfo.transform.position = posWorld;
        if (_fxComplete != null)
            _fxComplete.transform.position = posWorld;


        // Only on a resize are the halo, cubes and glow rebuilt.
        if (resized)
        {
            _halo.Rebuild(false);
            _cubes.UpdatePosition();
            _glowActive.UpdatePosition();
        }
    }

    public override void PlayComplete()
    {
        _fxComplete.Play(GameDefs.GetColorForGroup(_transmitterReceiver.transmitterGroup));
    }

    public override void SetupDisplay(GameDisplay display)
    {
        // Base setup runs before anything below reads gameDisplay or _display.
        base.SetupDisplay(display);

        // The prefab path ends with the element's informationTarget value, so each target loads
        // its own cube model.
        _cubes = GetResource<ReceiverCubes>("Prefabs/Game/Models/PrefabReceiverCubes" + _transmitterReceiver.informationTarget, true);
        _cubes.transform.parent = transform;
        _cubes.transform.localPosition = Vector3.zero;
        _cubes.Setup(_transmitterReceiver, gameDisplay);

        // Halo and completion effect take the transmitterGroup color, while glow and needs-info
        // particles take the receiverGroup color.
        _halo.Setup(_cubes.transform, GameDefs.GetColorForGroup(_transmitterReceiver.transmitterGroup), gameDisplay, false);

        _highlight.Setup(gameDisplay);
        _glowActive.Setup(_display);        
        _fxNeedsInfo.Setup(_display, GameDefs.GetColorForGroup(_transmitterReceiver.receiverGroup));
        _fxComplete.Setup(_display);
        _glowActive.SetColor(GameDefs.GetColorForGroup(_transmitterReceiver.receiverGroup));

        // The second argument is passed as true here, at setup.
        _cubes.SetFillAmount(_transmitterReceiver.informationRecieved, true);

        UpdatePosition(false);

        _lastAvailable = _transmitterReceiver.informationAvailable;
        // The highlight plays only when some information is available.
        if (_transmitterReceiver.informationAvailable > 0)
            _highlight.Play(_halo.color, true, 1f);

        _lastAmount = _transmitterReceiver.informationRecieved;
        _lastAvailable = _transmitterReceiver.informationAvailable;

        _halo.ToggleFilled(_transmitterReceiver.HasInformationTarget, false);

        // Needs-info particles and the forced completion effect are mutually exclusive: one shows
        // without an information target, the other with one.
        _fxNeedsInfo.ToggleVisible(!_transmitterReceiver.HasInformationTarget);

        if (_transmitterReceiver.HasInformationTarget)
            _fxComplete.ForceActive();
    }

    // Event handlers
    private void HandleActivated(ITransmitter sender)
    {
        // Mirrors the element's current activated flag rather than the sender's.
        _cubes.ToggleActivated(_transmitterReceiver.activated);
    }
}
