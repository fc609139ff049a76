// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): a UI graphic that
// draws a line through Points, given in the 0..1 space of its rectangle. Nothing is drawn here;
// the points are kept for whoever reads them.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        public Vector2[] Points = new Vector2[0];
    }
}
