namespace TorraVia.D3D
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    /// <summary>
    /// Holds one pressed flag per entry of the Keys enumeration, indexed by key code and all false
    /// at start.
    /// </summary>
    public class KeyboardState : CollectionBase
    {
        private int NKeys;

        public KeyboardState()
        {
            this.NKeys = Enum.GetValues(typeof(Keys)).Length;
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
                // Codes at or above the number of Keys names, such as modifier flag values, are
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
