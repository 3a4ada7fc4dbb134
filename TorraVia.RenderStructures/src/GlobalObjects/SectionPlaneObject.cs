/*
 * Builds a vertical, see-through rectangle that stands between two points and serves as a section
 * plane. Update turns the two base points into a four-corner, two-triangle mesh raised planeHeight
 * units along Z, fills the inherited buffers, then calls SetMaterial to colour it. The short
 * Update overload supplies default red, alpha 128 and emissive lighting. SetMaterial writes into
 * the materials array that Update creates, so Update must run first.
 */
using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.GlobalObjects
{
    public class SectionPlaneObject : RenderObject
    {
        //Section Plane Settings
        float planeHeight = 100;
        System.Drawing.Color defaultPlaneColor = System.Drawing.Color.Red;
        int defaultAlpha = 128;
        public SectionPlaneObject() : base()
        {
        }
        public void Update(Device device, Vector3 SectionFromPosition, Vector3 sectionToPosition)
        {
            Update(device, defaultAlpha, defaultPlaneColor, true, SectionFromPosition, sectionToPosition);
        }
        public void Update(Device device, int alpha, System.Drawing.Color planeColor, bool isEmissive, Vector3 sectionFromPosition, Vector3 sectionToPosition)
        {
            // Equal points would give a zero-width plane, so any existing mesh is released and
            // nothing is rebuilt.
            if (sectionFromPosition == sectionToPosition)
            {
                if (objectMesh != null && !objectMesh.IsDisposed)
                {
                    objectMesh.Dispose();
                }
                return;
            }
            CustomVertex.PositionNormalTextured[] verts = new CustomVertex.PositionNormalTextured[4];
            Vector3 sectionFromPositionAtHeight = new Vector3(sectionFromPosition.X, sectionFromPosition.Y, sectionFromPosition.Z + planeHeight);
            Vector3 sectionToPositionAtHeight = new Vector3(sectionToPosition.X, sectionToPosition.Y, sectionToPosition.Z + planeHeight);

            // Corners run from-bottom, from-top, to-top, to-bottom, so texture U is 1 along the
            // top edge and V is 1 at the from end.
            verts[0] = new CustomVertex.PositionNormalTextured(sectionFromPosition, new Vector3(0, 0, 1f), 0, 1);
            verts[1] = new CustomVertex.PositionNormalTextured(sectionFromPositionAtHeight, new Vector3(0, 0, 1f), 1, 1);
            verts[2] = new CustomVertex.PositionNormalTextured(sectionToPositionAtHeight, new Vector3(0, 0, 1f), 1, 0);
            verts[3] = new CustomVertex.PositionNormalTextured(sectionToPosition, new Vector3(0, 0, 1f), 0, 0);

            objectMesh = new CustomMesh(2, 4, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);

            // Lock offsets and sizes of 0 map the whole vertex buffer.
            using (DataStream data = objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
            {
                data.WriteRange(verts);
            }
            objectMesh.VertexBuffer.Unlock();

            // The two triangles 0-1-2 and 0-2-3 share the 0-2 diagonal and together cover the
            // quad.
            uint[] indexArray = new uint[6];
            indexArray[0] = 0;
            indexArray[1] = 1;
            indexArray[2] = 2;
            indexArray[3] = 0;
            indexArray[4] = 2;
            indexArray[5] = 3;
            objectMesh.SetIndices(indexArray, device);

            materials = new Material[1];

            isShadowCaster = false;
            isShadowed = true;

            nSubsets = 1;

            // Replaces the placeholder +Z normals set above with normals derived from the
            // triangles.
            objectMesh.ComputeNormals();
            SetMaterial(alpha, planeColor, isEmissive);
        }

        public void SetMaterial(int alpha, System.Drawing.Color backgroundColor, bool isEmissive)
        {
            materials[0] = new Material();
            materials[0].Diffuse = (SharpDX.Mathematics.Interop.RawColor4)new SharpDX.Color(backgroundColor.R, backgroundColor.G, backgroundColor.B, alpha);
            // Ambient and specular copy the diffuse colour. Emissive copies it only when
            // requested, so the plane can show its colour without lighting.
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;
            if (isEmissive){ materials[0].Emissive = materials[0].Diffuse; }
        }
    }
}
