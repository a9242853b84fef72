/// <summary>
/// Shape screen bound to the "ShapeWeb" location name, passing it to ViewShape with no other
/// changes.
/// </summary>
public class ViewShapeWeb : ViewShape
{
    public const string LOCATION = "ShapeWeb";

    /*****************************************************************************************************/
    // constructor
    public ViewShapeWeb() : base(LOCATION)
    {
    }

    /*****************************************************************************************************/
}
