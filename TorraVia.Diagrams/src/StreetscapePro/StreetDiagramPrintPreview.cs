/*
 * Draws a route's diagram laid out on a printed page, with a background loop doing the drawing.
 * The Draw overloads copy the route (and optionally shadings) plus the page settings under a lock,
 * then raise RedrawRequired; OnPaint only raises the flag. Every 200 ms while the control exists,
 * the loop copies the route's visibility flags onto the diagram under the same lock. It then calls
 * DrawPrintPreview with the control's size, the page settings and the route's fit-to-page and
 * scale values.
 */
using System.Drawing;
using System.Windows.Forms;

using System.Threading;



using TorraVia.DataStructures.Routes;


namespace TorraVia.Diagrams.StreetscapePro
{
    public class StreetDiagramPrintPreview : System.Windows.Forms.Control
        {

        /// <summary>
        /// Its Show flags are overwritten from l_RouteData on every pass, so setting them directly
        /// has no lasting effect.
        /// </summary>
        public StreetDiagram aStreetDiagram;
        Thread DrawThread;
        /// <summary>
        /// Created in the constructor so the loop never sees null; the Draw overloads copy into
        /// this same instance rather than replacing it.
        /// </summary>
        RouteData l_RouteData;
        /// <summary>
        /// Set by Draw and OnPaint and cleared by the loop.
        /// </summary>
        bool RedrawRequired;


        /// <summary>
        /// A default PageSettings is used until a Draw overload supplies another.
        /// </summary>
        public System.Drawing.Printing.PageSettings PageSettings = new System.Drawing.Printing.PageSettings();

        public StreetDiagramPrintPreview()
            {
            aStreetDiagram = new StreetDiagram();


            SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);

            SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

            SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);

            SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, false);

            l_RouteData = new RouteData();

            // The loop runs only while Created is true, so the control is created before the
            // thread starts.
            CreateControl();

            DrawThread = new Thread(new ThreadStart(StartDrawThread));
            DrawThread.Name = "Print Preview Draw Thread";

            DrawThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            DrawThread.Start();

            }

		/// <summary>
		/// This thred loop is not ideal yet in C# it gets around an issue where the debugger can not be started
		/// from the control paint event because the control is not yet fully loaded
		/// </summary>
        private void StartDrawThread()
            {
            while (this.Created)
                {
				if (this.RedrawRequired && this.Created)
                    {
                    // The flag is cleared before the pass, so a request made mid-draw causes
                    // another pass.
                    this.RedrawRequired = false;
                    lock (typeof(RouteData))
                    {
                    aStreetDiagram.ShowCrossSection = l_RouteData.ShowCrossSection;
                    aStreetDiagram.ShowPedestrians = l_RouteData.ShowPedestrians;
                    aStreetDiagram.ShowRuler = l_RouteData.ShowRuler;
                    aStreetDiagram.ShowScale = l_RouteData.ShowScale;
                    aStreetDiagram.ShowTitle = l_RouteData.ShowTitle;
                    aStreetDiagram.ShowTopDown = l_RouteData.ShowTopDown;
                    aStreetDiagram.ShowTrees = l_RouteData.ShowTrees;
                    aStreetDiagram.ShowTreesShaded = l_RouteData.ShowTreesShaded;
                    aStreetDiagram.ShowVehicles = l_RouteData.ShowVehicles;

                    using (Graphics l_Graphics = this.CreateGraphics())
                        {
                        aStreetDiagram.DrawPrintPreview(l_RouteData, l_Graphics, new Size(this.Width, this.Height), PageSettings, l_RouteData.PrintFitToPage, l_RouteData.PrintScale);
                        }
                    }
                    }
                Thread.Sleep(200);
                }
            }

        public void Draw()
            {
            // Re-renders the data already held, for example after PageSettings is replaced
            // directly.
            this.RedrawRequired = true;
            }

        public void Draw(RouteData aRoute, System.Drawing.Printing.PageSettings pgSettings)
            {
            // Copy and page settings are swapped under a lock on the RouteData type. The draw loop
            // reads them under the same lock.
            lock (typeof(RouteData))
                {
				RouteData.Copy(aRoute,l_RouteData);
                this.PageSettings = pgSettings;
                }
            this.RedrawRequired = true;
            }

        /// <summary>
        /// Also replaces the diagram's shadings inside the same lock.
        /// </summary>
        public void Draw(RouteData aRoute, ShadingTypeCollection aShadings, System.Drawing.Printing.PageSettings pgSettings)
            {
            lock (typeof(RouteData))
                {
                RouteData.Copy(aRoute, l_RouteData);
                aStreetDiagram.Shadings = aShadings;
                PageSettings = pgSettings;
                }
            this.RedrawRequired = true;
            }

        protected override void OnPaint(PaintEventArgs pe)
            {
            // base.OnPaint is not called, so Paint event handlers attached to this control are not
            // raised.
            this.RedrawRequired = true;
            }
        }


}
