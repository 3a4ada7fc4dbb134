using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using SharpDX.Direct3D9;
using TorraVia.Utils;

namespace TorraVia.Textures
{
    /// <summary>
    /// Static class that holds common textures needed by the application.
    /// </summary>
    public class TextureManager
    {
		private static TextureManager instance;

		public static TextureManager Instance
		{
			get
			{
				// The instance is created lazily with no locking, so two threads arriving at the
				// same time can each construct one.
				if (instance == null) {
					instance = new TextureManager();
				}
				return instance;
			}
		}

        /// <summary>
        /// Default directory to load attached resources.
        /// </summary>
        private const string DEFAULT_TEXTURE_DIRECTORY = "TorraVia.Textures.TextureFiles.";

        //The main shadow map is actually 4 small textures squeezed onto one big texture.
        public const int shadowMapSplits = 4;

		public bool ShadowsEnabled = false;
		public bool ShadowsAvailable = true;
		public bool UpdateSkyBoxTextureRequired = false;
		public int ShadowQuality = 1;
		public int ShadowMapSize = 1024;

		public bool ShadowMapIs32F = true;
		public bool isUseSSAO = true;


		/// <summary>
		/// The skybox texture - this is displayed when the viewer looks
		/// beyond the horizon of a 3D model in TorraVia.
		/// </summary>
		public Texture DefaultSkyBoxTexture = null;

        /// <summary>
        /// white texture.
        /// </summary>
        public Texture BlankTexture = null;
        /// <summary>
        /// Dash texture.
        /// </summary>
        public Texture DashTexture = null;
        /// <summary>
        /// Wood texture.
        /// </summary>
        public Texture WoodTexture = null;
        /// <summary>
        /// Perspex texture.
        /// </summary>
        public Texture PerspexTexture = null;
        /// <summary>
        /// Foam texture.
        /// </summary>
        public Texture FoamTexture = null;

        /// <summary>
        /// Lens flare texture.
        /// </summary>
        public Texture LensFlareTexture = null;
        /// <summary>
        /// onion texture used for lens flares.
        /// </summary>
        public Texture LensFlareOnionTexture = null;

        /// <summary>
        /// Lens flare texture (burst)
        /// </summary>
        public Texture LensFlareBurstTexture = null;
        /// <summary>
		/// Used for Normal map based texturing.
		/// </summary>
        public Texture RandomNormalMap = null;

		/// <summary>
		/// Used for SSAO.
		/// </summary>
		public Texture SSAOScreenSpacePositionTexture;
		public Surface SSAOScreenSpacePositionSurface = null;
		public Texture SSAOScreenSpaceNormalsTexture;
		public Surface SSAOScreenSpaceNormalsSurface = null;
		public Texture SSAOOcclusionTexture = null;
		public Surface SSAOOcclusionSurface = null;
		public Surface SSAOODepthStencilSurface = null;

		/// <summary>
		/// The model effect to use.
		/// </summary>
		public ModelEffects ModelEffect = ModelEffects.None;
        /// <summary>
		/// Four different 3D model texture modes, along with a custom mode that allows users to 
        /// tweak lighting on 3D models.
        /// </summary>
        public enum ModelEffects
        {
			None,
			Custom,
			Wood, 
			Perspex, 
			Foam,
			GLOBAL_OFF
		}

        /// <summary>
        /// custom colors and brightness settings.
        /// </summary>
		public Color CustomAmbientColour = Color.LightGray;
		public float CustomAmbientBrightness = 1f;
		public Color CustomDiffuseColour = Color.LightGray;
		public float CustomDiffuseBrightness = 0.5f;
		public Color CustomSpecularColour = Color.LightGray;
		public float CustomSpecularBrightness = 0.5f;
		public float CustomMaterialSpecularExponent = 100f;

		/// <summary>
		/// list of loaded road textures.
		/// </summary>
        public ArrayList RoadTextures = null;

		/// <summary>
		/// Default ambient, diffuse, specular colors and brightness levels.
		/// </summary>
		public float DefaultAmbientBrightness = 1f;
		public float DefaultDiffuseBrightness = 0.5f;
		public float DefaultSpecularBrightness = 0.5f;
		public float DefaultSpecularExponent = 100f;

        public Texture ShadowMapTextureOld = null;
        public Surface ShadowMapTextureSurfaceOld = null;
        public Surface ShadowMapDepthStencilSurfaceOld = null;

        /// <summary>
        /// The skybox texture bitmap - used to avoid unnecessary re-generation when
        /// the skybox texture needs to be rebuilt.
        /// </summary>
        public Bitmap SkyBoxBitmap = null;

		public Surface MainRenderTargetSurface = null;
		public Surface MainDepthStencilSurface = null;

		/// <summary>
		/// Error string returned during texture loading process - allows the user to
		/// identify the texture that cannot be loaded.
		/// </summary>
		public string ErrorString = "";


        public TextureManager()
        {
            RoadTextures = new ArrayList();
        }

        /// <summary>
		/// Resets (load or reload) all textures required by TorraVia.
        /// </summary>
        /// <param name="device">Direct3D Device to load textures with.</param>
        public void ResetTextures(Device device, PresentParameters presentParams)
        {
            // ErrorString is overwritten before each stage, so if an exception escapes, it names
            // the stage that failed. It is cleared only after every stage succeeds.
            ErrorString = "Error Loading Material Textures";

			// Material and dash loads are not wrapped in try, so a missing resource here aborts
			// the whole reset.
			BlankTexture = LoadEmbeddedTexture("blank.JPG", device);

			ErrorString = "Error Loading Material Textures (Wood)";
			WoodTexture = LoadEmbeddedTexture("wood texture.png", device);

			ErrorString = "Error Loading Material Textures (Perspex)";
			PerspexTexture = LoadEmbeddedTexture("perspex texture.png", device);

			ErrorString = "Error Loading Material Textures (Foam)";
			FoamTexture = LoadEmbeddedTexture("foam texture.png", device);

			DashTexture = LoadEmbeddedTexture("dash.png", device);

			// Lens flare and normal map textures are optional. A failed load leaves the field
			// null, so code that reads them must handle null.
			try {
                LensFlareTexture = LoadEmbeddedTexture("lensflare3.PNG", device);
			} catch {
				LensFlareTexture = null;
			}

			try {
				LensFlareOnionTexture = LoadEmbeddedTexture("large_circle_reallydark.png", device);
			} catch {
				LensFlareOnionTexture = null;
			}

			try {
                LensFlareBurstTexture = LoadEmbeddedTexture("small_burst.png", device);
			} catch {
				LensFlareBurstTexture = null;
			}

			
			try {
                RandomNormalMap = LoadEmbeddedTexture("randomNormalMap.jpg", device);
			} catch {
				RandomNormalMap = null;
			}
			
			

            ErrorString = "Error Loading Road Textures";
			
						
			// The list is cleared before reloading, so a repeated reset does not append
			// duplicates. The old textures are not disposed here.
			RoadTextures.Clear();
			// Each surface is registered with a physical tile size of 0.6 by 0.6. List order
			// follows these calls, so any index-based reference depends on it.
			RoadTextures.Add(LoadEmbeddedTextureEnhanced("Paving1.jpg", device, "Grey Paving", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Paving2.jpg", device, "Light Paving", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Paving3.jpg", device, "Herringbone", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Paving4.jpg", device, "Cobbles", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Asphalt.jpg", device, "Asphalt", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Gravel.jpg", device, "Bound Gravel", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Grass.jpg", device, "Grass", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Sand.jpg", device, "Light Gravel", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Water.jpg", device, "Water", 0.6f, 0.6f));
            RoadTextures.Add(LoadEmbeddedTextureEnhanced("Stones.jpg", device, "Pebbles", 0.6f, 0.6f));
			
            ErrorString = "Error Loading Sky Box";
			
			// An existing bitmap, such as a user's custom sky, is kept across resets, and only a
			// missing one is replaced by the default gradient.
			if (SkyBoxBitmap == null)
				SkyBoxBitmap = SkyBoxTexture.GenerateGradientBitmap(Color.Azure, Color.Blue);

            ErrorString = "Error Loading Default Sky Box";
			DefaultSkyBoxTexture = LoadTextureFromBitmap(SkyBoxBitmap, device);

			ErrorString = "Error Loading Shadow Map Textures";
			Size screenBufferSize = new Size(presentParams.BackBufferWidth, presentParams.BackBufferHeight);
			// The shadow map is built before the main surfaces are read, so those surfaces reflect
			// the device state at this point.
			UpdateShadowMapTexture(device, screenBufferSize);
			ErrorString = "Error Initialising SSAO Textures";
			UpdateSSAOTexture(device, screenBufferSize);
			
            ErrorString = "Error Loading Extended Shadow Map Textures";
			// This stores the current render target and depth-stencil, which are returned while
			// render-target switching is going on.
			MainRenderTargetSurface = device.GetRenderTarget(0);
			MainDepthStencilSurface = device.DepthStencilSurface;
            
            ErrorString = "";
        }


		/// <summary>
		/// Loads a texture from a bitmap.
		/// </summary>
		/// <param name="bitmap">Bitmap.</param>
		/// <param name="device">The Direct3D Device to load textures</param>
		/// <returns>Texture object.</returns>
		public static Texture LoadTextureFromBitmap(Bitmap bitmap, Device device)
		{
			// The bitmap is round-tripped through BMP bytes in memory, because Texture.FromStream
			// takes an encoded image stream rather than a Bitmap.
			MemoryStream stream = new MemoryStream();
			bitmap.Save(stream, ImageFormat.Bmp);

			// The position is rewound after Save, otherwise FromStream would start reading at the
			// end of the stream.
			stream.Position = 0;
			Texture returnTexture = Texture.FromStream(device, stream);

			stream.Close();

			return returnTexture;
		}


        /// <summary>
        /// Loads an embedded texture.
        /// </summary>
        /// <param name="fileName">File name of texture</param>
        /// <param name="device">device to use to load texture.</param>
        /// <returns>Texture object.</returns>
        private Texture LoadEmbeddedTexture(string fileName, Device device)
        {
            // The resource name is the namespace-style prefix plus the file name, matched exactly,
            // including case and spaces.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream
                (DEFAULT_TEXTURE_DIRECTORY + fileName);

            // If the name matches no resource, GetManifestResourceStream returns null and this
            // call fails. That is what the optional loads above catch.
            Texture returnTexture = Texture.FromStream(device, s);

            s.Close();

            return returnTexture;
        }

		/// <summary>
		/// Loads an embedded texture with enhanced capabilties 9width/height specification,
		/// nicer struct to help build road surfaces, etc...)
		/// </summary>
		/// <param name="FileName"></param>
		/// <param name="device"></param>
		/// <param name="TextureName"></param>
		/// <param name="Width"></param>
		/// <param name="Height"></param>
		/// <returns></returns>
	    private TextureEnhanced LoadEmbeddedTextureEnhanced(string FileName, Device device, string TextureName, float Width, float Height)
	    {
		    TextureEnhanced ReturnTexture = new TextureEnhanced();
			ReturnTexture.Texture = LoadEmbeddedTexture(FileName, device);
		    ReturnTexture.Name = TextureName;
		    ReturnTexture.WidthPhysical = Width;
		    ReturnTexture.HeightPhysical = Height;

		    return ReturnTexture;
	    }
        
	    /// <summary>
	    /// Updates/reloads the shadow map texture based on the current shadow quality level.
	    /// </summary>
	    /// <param name="device">Direct3D Device to load textures</param>
	    public void UpdateShadowMapTexture(Device device, Size screenBufferSize)
	    {
		    if (ShadowsEnabled)
		    {
			    ShadowsAvailable = true;
			    // Each pass tries a 32-bit float target first, then falls back to X8R8G8B8 at the
			    // same size, and only then lowers the quality. Example: quality 3 tries 2048, then
			    // 1024, then 512.
			    while (ShadowQuality >= 1)
                {
                    ShadowMapSize = ShadowMapSizeFromShadowQuality(ShadowQuality);
					try
	                {
	                    ShadowMapTextureOld = new Texture(device, ShadowMapSize, ShadowMapSize, 1, Usage.RenderTarget,
	                                                   Format.R32F,
	                                                   Pool.Default);
                        ShadowMapTextureSurfaceOld = ShadowMapTextureOld.GetSurfaceLevel(0);
			            ShadowMapDepthStencilSurfaceOld = Surface.CreateDepthStencil(device, ShadowMapSize, ShadowMapSize,
	                                                              Format.D24S8, MultisampleType.None, 0, true);
						// Record the format that actually succeeded, because other code branches
						// on ShadowMapIs32F.
						ShadowMapIs32F = true;

			            break;
	                }
	                catch (Exception)
	                {
						ShadowMapTextureSurfaceOld.SafeDispose();
						ShadowMapTextureOld.SafeDispose();
						ShadowMapDepthStencilSurfaceOld.SafeDispose();
						try
						{
		                    ShadowMapTextureOld = new Texture(device, ShadowMapSize, ShadowMapSize, 1, Usage.RenderTarget, Format.X8R8G8B8,
		                                                   Pool.Default);
		                    ShadowMapTextureSurfaceOld = ShadowMapTextureOld.GetSurfaceLevel(0);
				            ShadowMapDepthStencilSurfaceOld = Surface.CreateDepthStencil(device, ShadowMapSize, ShadowMapSize,
		                                                              Format.D24S8, MultisampleType.None, 0, true);
							ShadowMapIs32F = false;
				            break;
						}
						catch
						{
		                    // When quality 1 also fails in both formats, shadows are marked
		                    // unavailable. The loop then ends with quality 0, and the clamp below
		                    // restores it to 1.
		                    ShadowMapTextureSurfaceOld.SafeDispose();
		                    ShadowMapTextureOld.SafeDispose();
		                    ShadowMapDepthStencilSurfaceOld.SafeDispose();
		                    if (ShadowQuality == 1)
		                    {
								ShadowsAvailable = false;
		                    }
						}
	                }
                    ShadowQuality--; // reduce setting and retry.
			    }
		    }
		    else
		    {
				ShadowMapTextureSurfaceOld.SafeDispose();
				ShadowMapTextureOld.SafeDispose();
				ShadowMapDepthStencilSurfaceOld.SafeDispose();
		    }

		    // The quality never stays below 1, so later calls always retry from at least the
		    // lowest level.
		    ShadowQuality = Math.Max(ShadowQuality, 1);
	    }

		
		/// <summary>
		/// We'll set SSAO up to use it's own rendertarget for 
		/// position, normals etc.
		/// </summary>
		public void UpdateSSAOTexture(Device device, Size screenBufferSize)
		{
			if (!isUseSSAO)
				return;

			// All three SSAO targets match the back buffer size and use 16-bit float RGBA. They
			// must be rebuilt whenever that size changes.
			SSAOScreenSpacePositionTexture = new Texture(device, screenBufferSize.Width, screenBufferSize.Height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			SSAOScreenSpacePositionSurface = SSAOScreenSpacePositionTexture.GetSurfaceLevel(0);

			SSAOScreenSpaceNormalsTexture = new Texture(device, screenBufferSize.Width, screenBufferSize.Height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			SSAOScreenSpaceNormalsSurface = SSAOScreenSpaceNormalsTexture.GetSurfaceLevel(0);

			SSAOOcclusionTexture = new Texture(device, screenBufferSize.Width, screenBufferSize.Height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			SSAOOcclusionSurface = SSAOOcclusionTexture.GetSurfaceLevel(0);

			// The depth-stencil matches the SSAO target size, so it can be bound together with
			// those targets.
			SSAOODepthStencilSurface = Surface.CreateDepthStencil(device, screenBufferSize.Width, screenBufferSize.Height, Format.D24S8, MultisampleType.None, 0, true);
		}

        /// <summary>
        /// Updates the sky box texture, reloading and refreshing as appropriate.
        /// </summary>
        /// <param name="isGradient">If true, generates a gradient skybox defined from bottomColor to topColor</param>
        /// <param name="DrawCompass">Not used.</param>
        /// <param name="bottomColor">Colour of bottom of sky (horizon)</param>
        /// <param name="topColor">Colour of top of sky (zenith)</param>
        /// <param name="FileBitmap">Bitmap to use to generate skybox texture</param>
        public void UpdateSkyBoxTexture(Device device, bool isGradient, bool DrawCompass, Color bottomColor, Color topColor, Bitmap FileBitmap) 
        {
			if (device == null)
				return;

            // A picture sky without a bitmap is ignored, which leaves the current sky texture in
            // place.
            if (!isGradient && FileBitmap == null)
                return;

            if(isGradient)
                SkyBoxBitmap = SkyBoxTexture.GenerateGradientBitmap(bottomColor, topColor);
            else
				SkyBoxBitmap = Images.ResizeToMaxTextureSize(FileBitmap, device);

            // The old texture is released before it is replaced, because this method may run many
            // times during a session.
            DefaultSkyBoxTexture.SafeDispose<Texture>();
            DefaultSkyBoxTexture = LoadTextureFromBitmap(SkyBoxBitmap, device);

		}


        /// <summary>
		/// Adds fade ends to input bitmap, used to produce sky box textures that
		/// attenuate better at input bitmap edges
		/// </summary>
		private Bitmap FadedBitmapEnds(int TopFade, int BottomFade)
		{
			// The output is TopFade plus BottomFade rows taller than the source. Both fade sizes
			// must be above 0, since they are used as divisors below.
			Bitmap ReturnBitmap = new Bitmap(SkyBoxBitmap.Width, SkyBoxBitmap.Height + TopFade + BottomFade);

			Color Bottom, Top, Temporary;

			double RedBottom = 0;
			double RedTop = 0;
			double GreenBottom = 0;
			double GreenTop = 0;
			double BlueBottom = 0;
			double BlueTop = 0;
			double Factor;

			// The first and last rows are averaged across their width to get one top colour and
			// one bottom colour for the fades.
			for (int k = 0; k <= SkyBoxBitmap.Width - 1; k++)
			{
				Temporary = SkyBoxBitmap.GetPixel(k, SkyBoxBitmap.Height - 1);

				RedBottom += Temporary.R;
				GreenBottom += Temporary.G;
				BlueBottom += Temporary.B;

				Temporary = SkyBoxBitmap.GetPixel(k, 0);
				RedTop += Temporary.R;
				GreenTop += Temporary.G;
				BlueTop += Temporary.B;
			}

			Bottom = Color.FromArgb((int)(RedBottom / SkyBoxBitmap.Width), (int)(GreenBottom / SkyBoxBitmap.Width), (int)(BlueBottom / SkyBoxBitmap.Width));
			Top = Color.FromArgb((int)(RedTop / SkyBoxBitmap.Width), (int)(GreenTop / SkyBoxBitmap.Width), (int)(BlueTop / SkyBoxBitmap.Width));

			for (int k = 0; k <= SkyBoxBitmap.Width - 1; k++)
			{
				for (int j = 0; j <= SkyBoxBitmap.Height + TopFade + BottomFade - 1; j++)
				{
					if (j < TopFade)
					{
						// The factor reaches 1 at the halfway point of the band and is clamped
						// after that. Example: with TopFade = 10, rows 5 to 9 are already the
						// source's edge colour.
						Factor = 2.0 * j / TopFade;
						ReturnBitmap.SetPixel(k, j, SkyBoxTexture.InterpolateColor(Top, SkyBoxBitmap.GetPixel(k, 0), Factor));
					}
					else if (j >= SkyBoxBitmap.Height + TopFade)
					{
						// Rows start at the source's last row and move toward the averaged bottom
						// colour, reaching it halfway through the band.
						Factor = 2.0 * (j - SkyBoxBitmap.Height - TopFade) / BottomFade;
						ReturnBitmap.SetPixel(k, j, SkyBoxTexture.InterpolateColor(SkyBoxBitmap.GetPixel(k, SkyBoxBitmap.Height - 1), Bottom, Factor));
					}
					else
					{
						ReturnBitmap.SetPixel(k, j, SkyBoxBitmap.GetPixel(k, j - TopFade));
					}
				}
			}

			return ReturnBitmap;
		}

        /// <summary>
        /// Used for shadows.
        /// Current alllocated ShadowQuality levels are constant.
        /// </summary>
        /// <param name="ShadowDetailLevel">0,1 or more</param>
        /// <returns></returns>
        private int ShadowMapSizeFromShadowQuality(int ShadowDetailLevel)
        {
            // Levels map to 1 or below giving 512, 2 giving 1024, and 3 or above giving 2048, so
            // out-of-range values still produce a valid size.
            if (ShadowDetailLevel <= 1) 
                return 512;

            if (ShadowDetailLevel >= 3) 
                return 2048;

            return 1024;
        }

		/// <summary>
		/// Releases all textures when application shuts down.
		/// </summary>
		public void ReleaseAllTextures()
		{
			// Road textures are disposed through their wrapper. The list itself is kept, so a
			// later reset can refill it.
			for (int i = 0; i < RoadTextures.Count; i ++)
			{
				((TextureEnhanced)RoadTextures[i]).Texture.SafeDispose<Texture>();
			}

            DefaultSkyBoxTexture.SafeDispose();

			BlankTexture.SafeDispose<Texture>();
			DashTexture.SafeDispose<Texture>();
			WoodTexture.SafeDispose<Texture>();
			PerspexTexture.SafeDispose<Texture>();
			FoamTexture.SafeDispose<Texture>();
			LensFlareTexture.SafeDispose<Texture>();
			LensFlareOnionTexture.SafeDispose<Texture>();
			LensFlareBurstTexture.SafeDispose<Texture>();
			RandomNormalMap.SafeDispose<Texture>();

			ShadowMapTextureOld.SafeDispose<Texture>();
			ShadowMapTextureSurfaceOld.SafeDispose();
			ShadowMapDepthStencilSurfaceOld.SafeDispose();

			SSAOScreenSpacePositionTexture.SafeDispose();
			SSAOScreenSpacePositionSurface.SafeDispose();
			SSAOScreenSpaceNormalsTexture.SafeDispose();
			SSAOScreenSpaceNormalsSurface.SafeDispose();
			SSAOOcclusionTexture.SafeDispose();
			SSAOOcclusionSurface.SafeDispose();
			SSAOODepthStencilSurface.SafeDispose();
			MainDepthStencilSurface.SafeDispose();
			MainRenderTargetSurface.SafeDispose();
		}

	}

	/// <summary>
	/// Texture with meaningful name also has a declared size in 3d space
	/// to assist with texturing 3d surfaces in a more logical and reusable fashion.
	/// </summary>
	public class TextureEnhanced
	{
		public Texture Texture;
		public float WidthPhysical;
		public float HeightPhysical;
		public string Name;
	}
}
