/*
 * Each undo step stores its own MainDataStructure, filled from the given data by CopyUndo.
 */
namespace TorraVia.DataStructures
{
    public class UndoStep
    {
        public MainDataStructure mainData;
        public UndoStep(MainDataStructure aMainData)
        {
            mainData = new MainDataStructure();
            TorraVia.DataStructures.MainDataStructure.CopyUndo(aMainData, mainData);
        }

    }
}
