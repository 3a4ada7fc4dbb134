/*
 * Collects text labels for blocks, city items and routes, projects each label's anchor point from
 * world space to viewport pixels, and draws the text there with a Direct3D font. Update rebuilds
 * the position and label lists and, when needed, the font, so it must run before Render. The
 * constructor hooks the font to the device's reset events, so it releases and restores its device
 * resources around a reset.
 */
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.Shaders;
using TorraVia.Utils;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System.Collections.Generic;
using System.Drawing;
namespace TorraVia.RenderStructures.GraphicsObjects
{
    public class LabelsCollectionObject
    {
        /// <summary>
        /// Parallel to labels: entry i is the point where labels[i] is drawn.
        /// </summary>
        List<System.Drawing.Point> positions;
        List<string> labels;
        SharpDX.Direct3D9.Font font;
        /// <summary>
        /// Copy of the font description the Direct3D font was last built from, kept to detect a
        /// change.
        /// </summary>
        System.Drawing.Font lastUsedFont;
        System.Drawing.Color labelsColor = System.Drawing.Color.WhiteSmoke;

        public LabelsCollectionObject(Direct3DDevice direct3DDevice) 
        {
            direct3DDevice.onBeforeDeviceReset += Direct3DDevice_onBeforeDeviceReset;
            direct3DDevice.onAfterDeviceReset += Direct3DDevice_onAfterDeviceReset;
        }

        /// <summary>
        /// Lets the font recreate its device resources after the device has been reset.
        /// </summary>
        private void Direct3DDevice_onAfterDeviceReset()
        {
            if(font != null)
            {
                font.OnResetDevice();
            }
        }

        /// <summary>
        /// Releases the font's device resources before the device resets.
        /// </summary>
        private void Direct3DDevice_onBeforeDeviceReset()
        {
            if (font != null)
            {
                font.OnLostDevice();
            }
        }

        public void Update(MainDataStructure mainData, Device device, System.Drawing.Font labelsFont, System.Drawing.Color labelsColor)
        {
            if (positions == null)
            {
                positions = new List<System.Drawing.Point>();
            }
            if (labels == null)
            {
                labels = new List<string>();
            }

            // The font is built on the first call and rebuilt only when the font description
            // changes, which is compared through Equals.
            if(font == null)
            {
                font = SharpDXUtils.CreateDXFont(device, labelsFont);
                lastUsedFont = (System.Drawing.Font)labelsFont.Clone();
            }

            if (lastUsedFont != null && !lastUsedFont.Equals(labelsFont))
            {
                if (font != null && !font.IsDisposed)
                {
                    font.Dispose();
                }
                font = SharpDXUtils.CreateDXFont(device, labelsFont);
                lastUsedFont = (System.Drawing.Font)labelsFont.Clone();
            }


            this.labelsColor = labelsColor;

            // Both lists are rebuilt from scratch on every call, so labels follow the current
            // camera.
            positions.Clear();
            labels.Clear();

            Vector3 projectedVector;

            Matrix matProjection = ViewPoint.Instance.Projection;
            Matrix matView = ViewPoint.Instance.View;
            // Anchors are already in world coordinates, so only the view and projection transform
            // them.
            Matrix matWorld = Matrix.Identity;

            //get block labels
            foreach (TorraVia.DataStructures.Blocks.BlockData block in mainData.Blocks)
            {
                // An empty label text means the item has no label.
                if (block.statLabelText != "")
                {
                    projectedVector = block.Centroid;
                    // Project gives pixel coordinates within the viewport and a depth in Z, using
                    // the ViewPoint camera rather than the device transforms.
                    projectedVector = Vector3.Project(projectedVector, device.Viewport.X, device.Viewport.Y, device.Viewport.Width, device.Viewport.Height, device.Viewport.MinDepth, device.Viewport.MaxDepth, matWorld * matView * matProjection);
                    // Points whose depth falls outside MinDepth..MaxDepth, such as those behind
                    // the camera, are skipped before either list is written, so both lists stay
                    // the same length.
                    if (projectedVector.Z < device.Viewport.MinDepth || projectedVector.Z > device.Viewport.MaxDepth) continue;
                    positions.Add(new System.Drawing.Point((int)projectedVector.X, (int)projectedVector.Y));
                    labels.Add(block.statLabelText);
                }
            }

            //get city item labels
            foreach (CityItemData cityItem in mainData.CityItems)
            {
                // City items take their text from their block data but their anchor from their own
                // position.
                if (cityItem.CityItemBlockData.statLabelText != "")
                {
                    projectedVector = cityItem.Position;
                    projectedVector = Vector3.Project(projectedVector, device.Viewport.X, device.Viewport.Y, device.Viewport.Width, device.Viewport.Height, device.Viewport.MinDepth, device.Viewport.MaxDepth, matWorld * matView * matProjection);
                    if (projectedVector.Z < device.Viewport.MinDepth || projectedVector.Z > device.Viewport.MaxDepth) continue;
                    positions.Add(new System.Drawing.Point((int)projectedVector.X, (int)projectedVector.Y));
                    labels.Add(cityItem.CityItemBlockData.statLabelText);
                }
            }

            //get route labels
            foreach (TorraVia.DataStructures.Routes.RouteData route in mainData.Routes)
            {
                if (route.statLabelText != "")
                {
                    // Routes are labelled at their midpoint; for example, a route from (0,0,0) to
                    // (10,4,0) is labelled at (5,2,0).
                    projectedVector = Vector3.Add(route.fromPosition, route.toPosition);
                    projectedVector = Vector3.Multiply(projectedVector, 0.5f);
                    projectedVector = Vector3.Project(projectedVector, device.Viewport.X, device.Viewport.Y, device.Viewport.Width, device.Viewport.Height, device.Viewport.MinDepth, device.Viewport.MaxDepth, matWorld * matView * matProjection);
                    if (projectedVector.Z < device.Viewport.MinDepth || projectedVector.Z > device.Viewport.MaxDepth) continue;
                    positions.Add(new System.Drawing.Point((int)projectedVector.X, (int)projectedVector.Y));
                    labels.Add(route.statLabelText);
                }
            }
        }

        public void Render(Device device)
        {
            if (positions != null && labels != null)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    // A 1x1 rectangle with Center, VerticalCenter and NoClip centers the text on
                    // the projected point and lets it spill outside the rectangle.
                    font.DrawText(null, labels[i], new SharpDX.Rectangle(positions[i].X, positions[i].Y, 1, 1), FontDrawFlags.Center | FontDrawFlags.VerticalCenter | FontDrawFlags.NoClip, labelsColor.ToSharpDXColor());
                }
            }
        }
    }
}
