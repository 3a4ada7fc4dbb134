/*
 * Utils holds DisplayModeInformation, a plain record of one adapter display mode: adapter name,
 * width, height, refresh rate and format text.
 */
namespace TorraVia.D3D
{
    public class Utils
    {
        public struct DisplayModeInformation
        {
            public string AdapterName;
            public int DisplayWidth;
            public int DisplayHeight;
            public int RefreshRate;
            public string DisplayFormat;
        }
    }
}
