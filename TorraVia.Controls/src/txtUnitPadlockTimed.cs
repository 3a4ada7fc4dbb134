using System;

namespace TorraVia.Controls
{
    /// <summary>
    /// txtUnitPadlockTimed extends txtUnitPadlock by using a 
    /// timer. Therefore, value changed event is fired only if the last input was no less than 
    /// 500ms aged.
    /// </summary>
    public class txtUnitPadlockTimed : txtUnitPadlock
    {
        /// <summary>
        /// Polls every 200 ms, so the delayed event fires between TimerInputDelay and about
        /// TimerInputDelay + 200 ms after the last change.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        public delegate void ValueChangedTimed(object sender);
        public event ValueChangedTimed onValueChangedTimed;

        /// <summary>Holds the timestamp of the last input on the textbox. Initialized to 0.</summary>
        private long lastInput = 0;

        /// <summary>Tells whether input has been changed or not since the last input delay has completed.</summary>
        private bool isInputChanged = false;

        /// <summary>
        /// Holds the amount of time in ms between last input on the text box and event fire. After
        /// the last input on the textbox, if amount of time not less than TimerInputDelay elapses,
        /// this event is fired.
        /// </summary>
        private int timerInputDelay = 500;

        /// <summary>
        /// Gets or sets timer delay in ms.
        /// </summary>
        public int TimerInputDelay
        {
            get
            {
                return this.timerInputDelay;
            }
            set
            {
                timerInputDelay = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the txtUnitPadlockTimed class.
        /// </summary>
        public txtUnitPadlockTimed()
        {
            this.timer = new System.Windows.Forms.Timer();
            this.timer.Interval = 200;
            this.timer.Enabled = true;
            this.onValueChanged += txtUnitPadlockTimed_onValueChanged;
            this.timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// Method is called when the timer has new data to present.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Example: with the 500 ms default and input at tick 10 000, the first poll after 10
            // 500 fires once, then isInputChanged is cleared until the next change.
            if (isInputChanged == true && (Environment.TickCount - lastInput) > this.timerInputDelay)
            {
                isInputChanged = false;
                if (onValueChangedTimed != null) { onValueChangedTimed(this); }
            }
        }

        /// <summary>
        /// Method is called when the textbox values have changed.
        /// </summary>
        private void txtUnitPadlockTimed_onValueChanged(object sender)
        {
            // Changes are only recorded while someone listens to the timed event, so a handler
            // added later does not receive earlier edits.
            if (onValueChangedTimed != null)
            {
                isInputChanged = true;
                // Each new change moves the start of the wait, so steady typing holds the event
                // back.
                lastInput = Environment.TickCount;
            }
        }


    }
}
