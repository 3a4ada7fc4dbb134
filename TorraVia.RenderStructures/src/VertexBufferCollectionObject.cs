/*
 * Keeps a typed list of vertex buffers, each holding position-only line vertices, and draws them
 * as line lists under one shared world transform. Buffer i takes its line count from
 * NumberOfLines[i] and its colour from LineColors[i] when that entry exists, or from LineColor
 * otherwise. ClearAll releases the buffers but leaves the entries in the list, and Render skips
 * null or disposed entries.
 */
using SharpDX.Direct3D;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using SharpDX;
using Matrix = SharpDX.Matrix;
using Device = SharpDX.Direct3D9.Device;
using System.Collections;

namespace TorraVia.RenderStructures
{
	public class VertexBufferCollectionObject : CollectionBase
	{						
		public int[] NumberOfLines;
		public Color LineColor;
		public Color[] LineColors;
		public bool isEmissive;
		public bool isVisible = true;
		public float Yaw;
		public float Roll;
		public float Pitch;
		public float Scale = 1.0f;
		
		public Vector3 Position = new Vector3(0,0,0);
		
		public VertexBuffer this[int i]
		{
			get { return (VertexBuffer) List[i]; }
			set { List[i] = value; }
		}
		
		public void Add(VertexBuffer aVertexBuffer)
		{
			List.Add(aVertexBuffer);
		}
		
		public void ClearAll()
		{
			// Entries are disposed but not removed, so Count stays the same afterwards.
			for (int i = 0; i <= Count - 1; i++)
			{
				if (this[i] != null)
				{
					if(!this[i].IsDisposed) this[i].Dispose();
				}
			}
		}
		
		public void Render(Device device, Effect effect)
		{		
			if (isVisible == false || Count == 0) return;
			// The world matrix is rotation, then uniform scale, then translation to Position, and
			// it is applied to every buffer in the collection.
			Matrix matrix = Matrix.RotationYawPitchRoll(Roll,Pitch,Yaw);
			matrix = Matrix.Multiply(matrix, Matrix.Scaling(Scale, Scale, Scale));
			matrix = Matrix.Multiply(matrix, Matrix.Translation(Position));
			device.SetTransform(TransformState.World, matrix);

			for (int i = 0; i < Count; i++)
			{
				Material lineMaterial = new Material();
				var LineColor = LineColors != null && i< LineColors.Length ? LineColors[i] : this.LineColor;  
				lineMaterial.Diffuse = LineColor;
				// Red, green and blue are divided by 100 and alpha is left unchanged, so a
				// component of 0.5 becomes 0.005.
				lineMaterial.Diffuse.R /= 100;
				lineMaterial.Diffuse.G /= 100;
				lineMaterial.Diffuse.B /= 100;
				lineMaterial.Ambient = lineMaterial.Diffuse;
				if (isEmissive) { lineMaterial.Emissive = lineMaterial.Diffuse; }
				device.Material = lineMaterial;
				device.VertexFormat = VertexFormat.Position;
				// When NumberOfLines is null, nothing is drawn, though the material is still set
				// for each entry.
				if (this[i] != null && NumberOfLines != null)
				{
					if(!this[i].IsDisposed){
						device.SetStreamSource(0, this[i], 0, CustomVertex.PositionOnly.StrideSize);
						device.DrawPrimitives(PrimitiveType.LineList, 0, NumberOfLines[i]);
					}				
				}
			}
		}
	}
}
