/*
 * Keeps a typed list of shading types, built either with "Solid" plus one entry per GDI+ hatch
 * style, or with "Solid" alone. Each entry has a 16x16 preview bitmap. Names are the lookup key: a
 * brush is requested by name, and the matching entry builds it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Drawing;


namespace TorraVia.DataStructures.Routes
{
    public class ShadingTypeCollection: System.Collections.CollectionBase 
    {

        public ShadingType this[int i] 
        {
            get { return (ShadingType)List[i]; }
            set { List[i] = value; }
        }


        //Gets the shading from the name. If none exists, null is returned
        public ShadingType GetShadingFromName(string Name)
        {
            // Returns the first entry with an exact, case-sensitive name match.
            foreach (ShadingType aType in this)
            {
                if (aType.Name == Name) return aType;
            }
            return null;
        }

        //Gets the brush from the name.
        public Brush GetBrushFromName(string Name, Color BackColor, double Scale)
        {
            ShadingType aShadingType = GetShadingFromName(Name);
            // An unknown name gives a null brush rather than an exception, so callers must check
            // the result.
            if (aShadingType == null) return null;
            return aShadingType.GetBrush(BackColor, Scale);
        }


        public void Add(ShadingType aShadingType)
        {
            List.Add(aShadingType);
        }


        //Fills in all the default hatch brushes into the list
        public void PopulateWithHatchStyles()
        {
            // Adds to the existing entries without clearing them. Calling it twice doubles every
            // name, and lookups then return the first copy.
            Brush aBrush = new SolidBrush(Color.Black);
            Pen aPen=new Pen(Color.Black,1);

            Bitmap aBmp = new Bitmap(16,16);
            Graphics aGraphics=Graphics.FromImage(aBmp);

            aGraphics.DrawRectangle(aPen,0,0,15,15);
            ShadingType aShadingType=new ShadingType();
            aShadingType.isHatch = true;
            aShadingType.Name = "Solid";
            aShadingType.PreviewBitmap = aBmp;
            List.Add(aShadingType);

            // Each preview is filled at 1,1 and then outlined from 0,0 to 15,15, so the border
            // stays visible over the hatch. Names come from HatchStyle.ToString.
            foreach (HatchStyle aHatchStyle in Enum.GetValues(typeof(HatchStyle)))
            {
                aBmp = new Bitmap(16, 16);
                aGraphics = Graphics.FromImage(aBmp);
                aBrush = new HatchBrush(aHatchStyle, Color.Black, Color.White);
                aGraphics.FillRectangle(aBrush, 1, 1, 15, 15);
                aGraphics.DrawRectangle(aPen, 0, 0, 15, 15);


                aShadingType = new ShadingType();
                aShadingType.isHatch = true;
                aShadingType.Name = aHatchStyle.ToString();
                aShadingType.PreviewBitmap = aBmp;
                aShadingType.aHatchStyle = aHatchStyle;
                List.Add(aShadingType);
            }

            aBrush.Dispose();
            aPen.Dispose();
            aGraphics.Dispose();
        }


        public void PopulateWithSolidHatchStyle()
        {
            // Clears the list first, so only the "Solid" entry remains. Its preview is an outline
            // only, and ShadingType.GetBrush returns a SolidBrush for that name.
            List.Clear();
            Brush aBrush = new SolidBrush(Color.Black);
            Pen aPen = new Pen(Color.Black, 1);

            Bitmap aBmp = new Bitmap(16, 16);
            Graphics aGraphics = Graphics.FromImage(aBmp);

            aGraphics.DrawRectangle(aPen, 0, 0, 15, 15);
            ShadingType aShadingType = new ShadingType();
            aShadingType.isHatch = true;
            aShadingType.Name = "Solid";
            aShadingType.PreviewBitmap = aBmp;
            List.Add(aShadingType);
        }
    }
}
