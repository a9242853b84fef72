/// <summary>
/// Shape screen bound to the "ShapeMobile" location name, which it passes to ViewShape and
/// otherwise uses unchanged.
/// </summary>
public class ViewShapeMobile : ViewShape
{
    public const string LOCATION = "ShapeMobile";

    /*****************************************************************************************************/
    // constructor
    public ViewShapeMobile() : base(LOCATION)
    {
    }

    /*****************************************************************************************************/
}
