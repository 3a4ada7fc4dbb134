namespace TorraVia.D3D
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    /// <summary>
    /// Holds one pressed flag per key code of the Keys enumeration, indexed by key code and all false
    /// at start.
    /// </summary>
    public class KeyboardState : CollectionBase
    {
        private int NKeys;

        public KeyboardState()
        {
            this.NKeys = 0;
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
            {
                if (((key & ~Keys.KeyCode) == Keys.None) && (key != Keys.KeyCode) && ((int)key >= this.NKeys))
                {
                    this.NKeys = (int)key + 1;
                }
            }
            for (int i = 0; i <= (this.NKeys - 1); i++)
            {
                this.List.Add(false);
            }
        }

        public bool this[int i]
        {
            get
            {
                return (bool)this.List[i];
            }
            set
            {
                this.List[i] = value;
            }
        }

        public bool this[Keys k]
        {
            get
            {
                return (bool)this.List[(int)k];
            }
            set
            {
                // Codes beyond the highest key code, such as modifier flag values, are
                // ignored on write.
                if (((int)k >= 0) && ((int)k <= (this.NKeys - 1)))
                {
                    this.List[(int)k] = value;
                }
            }
        }

        public enum MovementType
        {
            Left,
            LeftTurn,
            Forward,
            Back,
            Right,
            RightTurn,
            Up,
            Down,
            None,
        }
    }
}
