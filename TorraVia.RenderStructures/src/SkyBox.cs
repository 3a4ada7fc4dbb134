/*
 * Builds a textured 24-sided prism with a pyramid cap at each end, large enough to surround the
 * scene, and draws it. The constructor computes all 288 vertices on the CPU, writes them into a
 * managed mesh's vertex buffer and gives it an identity index list, so the mesh is a plain
 * triangle list in vertex order. Render places that mesh at ZeroPoint, binds the shared sky
 * texture and unbinds it afterwards, so the constructor must have run before any draw.
 */
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D9;
using TorraVia.Textures;
using SharpDX.Mathematics.Interop;
using SharpDX;
using Matrix = SharpDX.Matrix;
using Device = SharpDX.Direct3D9.Device;

namespace TorraVia.RenderStructures
{
	
	public class SkyBox
	{

		/// <summary>
		/// Holds 96 triangles, four per side of the prism, and is created once in the constructor.
		/// </summary>
		private CustomMesh SkyBoxMesh;

		public Vector3 ZeroPoint;

		public const float SKYBOX_RADIUS = 38000f;
		public float NorthAzimuth = 90f;
		
		// constants
		private const int NUMBER_OF_CORNERS = 24;
		
		public SkyBox(Device device)
		{
		    // Bottom height of the side walls; zz2 is the top and equals the radius, so the walls
		    // span z from -500 to 38000.
		    float zz = -500;
		    float zz2 = SKYBOX_RADIUS; 
			// 24 segments times 12 vertices (four triangles of three vertices each) gives 288.
			int numberOfVertices = 288;
			CustomVertex.PositionTextured[] SkyBoxVertices = new CustomVertex.PositionTextured[numberOfVertices];
			int a = 0;
			// Each segment maps to a vertical strip of the texture: u runs from i/24 to (i+1)/24,
			// and v is 0.1 at the top edge and 0.9 at the bottom; segment 6, for example, covers u
			// from 0.25 to about 0.29.
			float vertexOneX, vertexOneY, vertexTwoX, vertexTwoY, texTopBand = 0.1f, texBottomBand = 0.9f;
			
			for(int i=0;i<=NUMBER_OF_CORNERS-1;i++)
			{
				// Both corners of segment i lie on the circle of radius 38000 in the x-y plane;
				// for i = 23 the second corner wraps to angle 2π, the same point as corner 0.
				vertexOneX = SKYBOX_RADIUS * (float)Math.Cos(2*Math.PI*i/NUMBER_OF_CORNERS);
				vertexOneY = SKYBOX_RADIUS * (float)Math.Sin(2*Math.PI*i/NUMBER_OF_CORNERS);
				vertexTwoX = SKYBOX_RADIUS * (float)Math.Cos(2*Math.PI*(i+1)/NUMBER_OF_CORNERS);
				vertexTwoY = SKYBOX_RADIUS * (float)Math.Sin(2*Math.PI*(i+1)/NUMBER_OF_CORNERS);
				
				// Two triangles form the side quad between the two corners.
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexOneX, vertexOneY, zz, (float)i/(float)NUMBER_OF_CORNERS, texBottomBand);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexOneX, vertexOneY, zz2, (float)i/(float)NUMBER_OF_CORNERS, texTopBand);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexTwoX, vertexTwoY, zz, (float)(i+1)/(float)(NUMBER_OF_CORNERS), texBottomBand);
				
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexOneX, vertexOneY, zz2, (float)i/(float)NUMBER_OF_CORNERS, texTopBand);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexTwoX, vertexTwoY, zz2, (float)(i+1)/(float)(NUMBER_OF_CORNERS), texTopBand);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexTwoX, vertexTwoY, zz, (float)(i+1)/(float)(NUMBER_OF_CORNERS), texBottomBand);
				
				// The top cap triangle meets an apex on the axis 10 units above the wall top and
				// samples v 0.04, just above the top band.
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(0, 0, zz2+10, (float)i/NUMBER_OF_CORNERS, 0.04f);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexTwoX, vertexTwoY, zz2, (float)(i+1)/(float)(NUMBER_OF_CORNERS), texTopBand);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexOneX, vertexOneY, zz2, (float)i/(float)NUMBER_OF_CORNERS, texTopBand);
				
				// The bottom cap triangle meets an apex 10 units below the wall bottom and samples
				// v 0.94.
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(0, 0, zz-10, (float)i/(float)NUMBER_OF_CORNERS, 0.94f);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexOneX, vertexOneY, zz, (float)i/(float)NUMBER_OF_CORNERS, texBottomBand);
				SkyBoxVertices[a++] = new CustomVertex.PositionTextured(vertexTwoX, vertexTwoY, zz, (float)(i+1)/(float)(NUMBER_OF_CORNERS), texBottomBand);
			}
			
			SkyBoxMesh = new CustomMesh(96, numberOfVertices, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Texture1, device);
			
			// Lock(0, 0) maps the whole buffer, and the stream is disposed before Unlock is
			// called.
			using(DataStream DataStream = SkyBoxMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
			{
				DataStream.WriteRange(SkyBoxVertices);
			}
			SkyBoxMesh.VertexBuffer.Unlock();
			
			// Each vertex gets its own index in order, because no vertex is shared between
			// triangles.
			uint[] IndexData = new uint[numberOfVertices];
			for (uint i = 0; i < IndexData.Length; i++) IndexData[i] = i;	
			SkyBoxMesh.SetIndices(IndexData, device);

		}
				
		/// <summary>
		/// Adds a fixed 76000 to the distance of Position from the origin, so a position of length
		/// 1000 gives 77000.
		/// </summary>
		public static float DistanceToCorners(Vector3 Position)
		{
			return Position.Length() + 76000f;			
		}
		
		public void Render(Device device)
		{
			// Every colour term is light gray, emissive included, so the material's brightness
			// does not depend on scene lights alone.
			Material sphereMaterial = new Material();
			sphereMaterial.Diffuse = Color.LightGray;
			sphereMaterial.Ambient = sphereMaterial.Diffuse;
			sphereMaterial.Specular = sphereMaterial.Diffuse;
			sphereMaterial.Emissive = sphereMaterial.Diffuse;
			device.Material = sphereMaterial;
			device.SetTransform(TransformState.World, Matrix.Translation(ZeroPoint));
			device.SetTexture(0, TextureManager.Instance.DefaultSkyBoxTexture);
			SkyBoxMesh.DrawSubset(0, device);
			// Texture stage 0 is cleared after drawing so that later geometry is not drawn with
			// the sky texture.
			device.SetTexture(0, null);
		}
	}
}
