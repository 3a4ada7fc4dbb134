/*
 * Declares camera viewpoints as an identified, named position and look-at point in three float
 * coordinates, the kinds of movie transition, and overlay items that pair a rectangle with an
 * image rebuilt on request.
 */
using System.Drawing;


namespace TorraVia.PluginManager.Interfaces.Movie
{
    #region Viewpoints
    public partial interface IViewPoint
    {
        long ID { get; }
        string Name { get; set; }
        float PositionX { get; set; }
        float PositionY { get; set; }
        float PositionZ { get; set; }
        float LookAtX { get; set; }
        float LookAtY { get; set; }
        float LookAtZ { get; set; }
    }
    #endregion

    #region Movie Transitions

    public enum MovieTransitions
    {
        Linear,
        ConstantAcceleration
    }
    #endregion

    public interface IMovieOverlayItem
    {
        Rectangle rect { get; set; }
        Image image { get; set; }
        void RecreateImage();
    }
}
