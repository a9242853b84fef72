/// <summary>
/// Shows a tooltip the first time the player links a signal into a SwapperTransmitter of each
/// receiver group, once for Wave ("yellow") and once for Exchange ("white"). The body text is
/// filled with the receiver and transmitter group colours, then the display is locked and the
/// tooltip shown. The two flags stop each group from showing it again.
/// </summary>
public class TutorialSwapper : TutorialWithOverlay
{
    bool _swapperActive1;

    bool _swapperActive2;

    protected override void OnCreate()
    {
        base.OnCreate();

        _swapperActive1 = false;
        _swapperActive2 = false;

        _engine.EventSignalCreated +=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        _engine.EventSignalCreated -=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);
    }


    void HandleEventSignalCreated(GameEngine sender, Signal signal)
    {
        if (signal.to is SwapperTransmitter)
        {
            SwapperTransmitter trans =
                signal.to as SwapperTransmitter;

            // A receiver group other than Wave or Exchange leaves both flags false, so no tooltip
            // appears.
            bool yellow = trans.receiverGroup == ElementGroup.Wave;
            bool white = trans.receiverGroup == ElementGroup.Exchange;

            if((!_swapperActive1 && yellow) ||
                (!_swapperActive2 && white))
            {
                string g1 = trans.receiverGroup == ElementGroup.Wave ? "yellow" : "white";
                // Any group that is not Wave is named "white". For example, receiver Wave and
                // transmitter Exchange give g1 "yellow" and g2 "white".
                string g2 = trans.transmitterGroup == ElementGroup.Wave ? "yellow" : "white";

                string body =
                    string.Format(CopyController.GetCopy("tutorialSwapperBody2"),
                                  g1,
                                  g2);

                _display.IsLocked = true;
                _tooltip.hasHeader = false;
                _tooltip.hasSound = true;

                _tooltip.SetupBody(body);

                tweenShow = true;
                Show();

                if (yellow)
                    _swapperActive1 = true;

                if (white)
                    _swapperActive2 = true;  
            }
        }
    }
}
