using System.Drawing;

namespace TorraVia.PluginManager.Interfaces.Movie
{
    /// <summary>
    /// Overlay item to be drawn over 3D movie background
    /// </summary>
    public interface IMovieOverlayItem
    {
        /// <summary>
        /// the rectangle that the movie overlay image occupies.
        /// Coords should be in screen space
        /// </summary>
        Rectangle rect { get; set; }

        /// <summary>
        /// the image that represent the movie overlay image
        /// </summary>
        Image image { get; set; }

        /// <summary>
        /// re-create the movie overlay image
        /// </summary>
        void RecreateImage();
    }
}
