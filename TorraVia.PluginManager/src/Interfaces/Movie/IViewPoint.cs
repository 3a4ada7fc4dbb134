namespace TorraVia.PluginManager.Interfaces.Movie
{
    /// <summary>
    /// general viewpoint interface that can be used to store the state of the view of the main 3d window
    /// </summary>
    public partial interface IViewPoint
    {
        /// <summary>
        /// clone the ViewPoint
        /// </summary>
        /// <returns></returns>
        IViewPoint Clone();
    }

}
