/*
 * Keeps a linear undo history of snapshots, with UndoActionIndex marking the current step. Adding
 * a step drops any redo steps after that index, appends the new one, and trims the oldest by one
 * of three limits.
 */
using System;
using System.Collections;

namespace TorraVia.DataStructures
{
    public class UndoData : CollectionBase
    {
        private const int MAX_UNDO_STEPS = 250;
        public int UndoActionIndex = -1;

        public UndoStep this[int index]
        {
            get
            {
                return ((UndoStep)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }
        public void Add(UndoStep aUndoStep, int MemoryUndoStepsFixed, int MemoryUndoUsageFlexible)
        {
            // Removes every step after UndoActionIndex. Example: Count 5 and index 2 remove steps
            // 4 and 3; the append then gives Count 4 and index 3.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (i > UndoActionIndex && i <= Count - 1)
                {
                    RemoveAt(i);
                }
            }
            List.Add(aUndoStep);

            //delete old undo steps when exceed max number.
            if (MemoryUndoStepsFixed > 0)
            {
                // A fixed limit keeps at most MemoryUndoStepsFixed + 1 steps, removing one per
                // call.
                if (Count > MemoryUndoStepsFixed + 1)
                    Remove(0);
            }
            else if (MemoryUndoUsageFlexible > 0)
            {
                // The memory limit is in megabytes with a 20% margin. Example: 100 gives a
                // threshold of 125,829,120 bytes, above which the two oldest steps are removed.
                if ((GC.GetTotalMemory(false) > MemoryUndoUsageFlexible * 1.20 * 1048576) && (Count > 2))
                {
                    Remove(0);
                    Remove(0);
                }
            }      
            else
            {
                if (Count > MAX_UNDO_STEPS)
                    Remove(0);
            }       
            UndoActionIndex = Count - 1;
        }
        public void Remove(int index)
        {
            // Check to see if there is an item at the supplied index.
            if (index > Count - 1 || index < 0)
            {
                throw new Exception("UndoStep.Remove. Index out of bounds");
            }
            else
            {
                // If the item was found, remove it.
                List.RemoveAt(index);
            }
        }

        public void Reset()
        {
            Clear();
            UndoActionIndex = -1;
        }

    }
}
